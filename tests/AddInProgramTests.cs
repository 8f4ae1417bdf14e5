/*
 * Exercises the add-in's own commands through the shared AddInHost. Each test queues "answer"
 * steps ahead of the "click" that raises the dialog they answer, runs them with host.Run, and
 * checks the returned transcript of dialogs and answers, the database sheet, the settings or the
 * files written. Static helpers read the database worksheet, list the templates dialog and call
 * the Office 2003 toolbar callback by reflection, with Host.Invoke running work on the add-in's UI
 * thread. Tests that replace static state (settings, panes, toolbar buttons, the Excel version)
 * put it back in finally blocks, because later tests in the "AddIn" collection run against that
 * same state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ValsaRia.Components;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using ValsaRia.Example;
using ValsaRia.Globalization;
using ValsaRia.Properties;
using ValsaRia.Service;
using Xunit;
using static AddInHost;

/// <summary>
/// The program's own features: the Basic version's limit, About and Register, Settings, Manual and
/// licence, templates, the web note's toolbar, and the Office 2003 toolbar and panes.
/// </summary>
[Collection("AddIn")]
public class AddInProgramTests
{
    readonly AddInHost host;

    public AddInProgramTests(AddInHost host)
    {
        this.host = host;
    }

    /// <summary>
    /// The viewer's first TabControl is the one that carries the note tabs' context menu.
    /// </summary>
    static TabControl Tabs() => Host.All(NotesViewer.x).OfType<TabControl>().First();

    /// <summary>
    /// Reads the raw Value2 on the UI thread, so an empty cell comes back as null, which the limit
    /// test uses to show that a row stayed free.
    /// </summary>
    static object Db(int row, int column) =>
        Host.Invoke(() => ((Range)((Worksheet)Host.Excel.ActiveWorkbook.Worksheets[Notes.DatabaseWorksheetName]).Cells[row, column]).Value2);

    static string Temp(string name, string text)
    {
        // Eight hex digits of a new Guid keep repeated runs apart, and the name is appended as a
        // suffix: passing ".rtf" gives the extension, and the name without it becomes the imported
        // template's base name.
        string path = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N").Substring(0, 8) + name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void FifteenNotesFitAndTheSixteenthLeadsToAbout()
    {
        // The notes limit applies only while the add-in is not activated, so this precondition has
        // to hold.
        Assert.True(Settings.Default.NotActivated);
        host.NewBook(false);
        Assert.DoesNotContain(Lang.NotesLimit, host.Run(Enumerable.Repeat("click AddNote", 15).ToArray()));

        // Both answers are queued before the sixteenth click: Yes answers the limit prompt, and OK
        // closes the About dialog that the Yes opens.
        string refused = host.Run("answer Yes", "answer OK", "click AddNote");
        // The limit prompt has an empty title and Yes/No buttons, and About follows straight after
        // the answer, so the Yes answer is what leads to About.
        Assert.Contains("dialog \"\": " + Lang.NotesLimit + " [Yes] [No]\nanswered Yes\ndialog \"" + Lang.About + "\"", refused);

        // Rows 2 to 16 below the header hold notes 1 to 15; row 17 stays free.
        Assert.Equal(Enumerable.Range(1, 15).Select(i => i.ToString()).Concat(new string[] { null }), Enumerable.Range(2, 16).Select(r => Db(r, (int)DBColumn.ID)?.ToString()));
        // The active cell's comment lists each note ID behind a '|', giving "|1|2|…|15" after
        // fifteen notes.
        Assert.Equal(string.Concat(Enumerable.Range(1, 15).Select(i => "|" + i)), Host.Invoke(() => Notes.ActiveBook.ActiveCellComment));
        host.Unload();
    }

    [Fact]
    public void AboutAndRegisterShowTheBasicEditionAndRefuseAnyKey()
    {
        // The first answer tries a key in About; the two OKs close the bad-key message and then
        // About itself.
        string about = host.Run("answer Activate ABCD-1234-5678", "answer OK", "answer OK", "click About");
        Assert.Contains("dialog \"" + Lang.About + "\" | " + Notes.AppName + " | " + Lang.BasicVersion + " | " + Lang.NonActivatedVersion
                        + " <" + Lang.HomePageUrl + "> <" + Lang.GetLicenseUrl + "> <" + Path.GetFileNameWithoutExtension(Lang.LicenseFile)
                        + "> | " + Lang.RemindToActivate, about);
        Assert.Contains("answered Activate ABCD-1234-5678\ndialog \"" + Notes.AppName + "\": " + Lang.BadKey + " [OK]", about);
        Assert.True(Settings.Default.NotActivated);

        string register = host.Run("answer OK", "click Register");
        Assert.Contains(Lang.BasicVersion + " | " + Lang.NonActivatedVersion, register);
        Assert.Contains(Lang.RemindToActivate, register);
    }

    [Fact]
    public void SettingsStoreTheWordToolbarOptionAndShowItNextTime()
    {
        // The stored option is kept so that the finally block can restore it whatever the test
        // changes.
        bool before = WebNote.WordToolbarDisplayed();
        // Answering with the checkbox's label toggles it, and the following OK saves the dialog.
        string option = "answer \"" + Lang.DisplayWordToolBar + "\"";
        try
        {
            // The transcript shows the checkbox as it was before the toggle.
            Assert.Contains((before ? "[x] " : "[ ] ") + Lang.DisplayWordToolBar, host.Run(option, "answer OK", "click Settings"));
            // Reload re-reads the persisted settings, so the next check proves that the value was
            // stored and not only held in memory.
            Host.Invoke(() => { Settings.Default.Reload(); return 0; });
            Assert.Equal(!before, WebNote.WordToolbarDisplayed());

            // Shown as stored; Cancel keeps it.
            Assert.Contains((before ? "[ ] " : "[x] ") + Lang.DisplayWordToolBar, host.Run(option, "answer Cancel", "click Settings"));
            Assert.Equal(!before, Settings.Default.WordToolbarDisplayed);
        }
        finally
        {
            Host.Invoke(() => { WebNote.WordToolbarDisplayed(before); return 0; });
        }
    }

    [Fact]
    public void ManualAndLicenceAreTheHelpFilesWhereSetupInstalledTheAddIn()
    {
        // Mono 6.8 finds xdg-open for a file it cannot run but never starts it (its ret stays
        // false), so Process.Start throws and the add-in's catch hides it: the files started
        // must be there.
        Assert.Equal("clicked Manual\n", host.Run("click Manual"));
        // The transcript holds only the click, with no error dialog, so the test then checks that
        // both files exist under the install path.
        Assert.True(File.Exists(Notes.InstallPath + "\\" + Lang.ManualFile), Lang.ManualFile);
        Assert.True(File.Exists(Notes.InstallPath + "\\" + Lang.LicenseFile), Lang.LicenseFile);
    }

    /// <summary>
    /// Reads on the UI thread the item texts of the templates dialog's first ListView; the dialog
    /// must already be open.
    /// </summary>
    static string[] Listed() =>
        Host.Invoke(() => Host.All(Templates.dialog).OfType<ListView>().First().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());

    [Fact]
    public void TemplatesDialogImportsRenamesAndDeletesTemplates()
    {
        string source = Temp(".rtf", @"{\rtf1 Minutes}"), name = Path.GetFileNameWithoutExtension(source);
        // Maps a template name to its .rtf path in the templates directory, the extension the
        // imported file keeps.
        Func<string, string> template = n => Path.Combine(Templates.Directory.FullName, n + ".rtf");
        try
        {
            // The same file is imported twice and the dialog is left open, with Cancel sent only
            // in the finally block; the check below expects the two copies to appear as the base
            // name plus 2 and plus 3.
            host.Run("answer Import", "answer Open " + source, "answer Import", "answer Open " + source, "click AddNoteFromTemplate");
            // A subset check, because the templates directory may already hold other templates.
            Assert.Subset(new HashSet<string>(Listed()), new HashSet<string> { name + "2", name + "3" });
            Assert.Equal(@"{\rtf1 Minutes}", File.ReadAllText(template(name + "3")));

            // The label edited in the list renames the file, keeping the extension; Edit starts the new path.
            string started = Host.Invoke(() =>
            {
                ListView list = Host.All(Templates.dialog).OfType<ListView>().First();
                ListViewItem item = list.Items.Cast<ListViewItem>().First(i => i.Text == name + "2");
                // The protected OnAfterLabelEdit is called by reflection to act as a finished
                // label edit, which raises AfterLabelEdit and so renames the file; the item's Tag
                // then holds the path that Edit starts.
                typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                                .Invoke(list, new object[] { new LabelEditEventArgs(item.Index, name + "-minutes") });
                return (string)item.Tag;
            });
            Assert.True(File.Exists(started));
            Assert.True(File.Exists(template(name + "-minutes")));
            Assert.False(File.Exists(template(name + "2")));

            // The first answer selects and deletes the template by name, and Yes confirms the
            // delete prompt.
            Assert.Contains("dialog \"" + Notes.AppName + "\": " + Lang.DeleteTemplate, host.Run("answer Delete " + name + "3", "answer Yes"));
            Assert.False(File.Exists(template(name + "3")));
            Assert.DoesNotContain(name + "3", Listed());
        }
        finally
        {
            // Closes the templates dialog that the test left open, even if an assertion failed.
            host.Run("answer Cancel");
            File.Delete(source);
            // The second copy was renamed and the third deleted by the test, so only the renamed
            // file and the source remain to remove.
            File.Delete(template(name + "-minutes"));
        }
    }

    [Fact]
    public void TextNoteSavedAsTemplateFromTheTabMenu()
    {
        host.NewBook(false);
        host.Run("click AddNote");
        // Snapshot of the directory, so that the new template is found as the one file that was
        // not there before.
        string[] before = Directory.GetFiles(Templates.Directory.FullName);
        // OK is queued ahead of the Export click below, which runs on the UI thread outside any
        // host.Run.
        host.Run("answer OK");
        bool offered = Host.Invoke(() =>
        {
            ContextMenuStrip menu = Tabs().ContextMenuStrip;
            // The menu is shown first so that its opening logic decides whether Export is offered
            // for this note; Available is read then, the menu closed, and the item clicked
            // directly.
            menu.Show(Tabs(), Point.Empty);
            ToolStripItem item = menu.Items.Cast<ToolStripItem>().First(i => i.Text == Lang.Export);
            bool available = item.Available;
            menu.Close();
            item.PerformClick();
            return available;
        });
        Assert.True(offered);
        Assert.Contains("dialog \"" + Notes.AppName + "\": " + Lang.TemplateAdded, host.Run("answer"));

        // Single fails unless exactly one file was added by the export.
        string added = Directory.GetFiles(Templates.Directory.FullName).Except(before).Single();
        File.Delete(added);
        // A text note is saved as Unnamed followed by digits with the .doc extension.
        Assert.Matches("^" + Lang.Unnamed + @"\d+\.doc$", Path.GetFileName(added));
        host.Unload();
    }

    [Fact]
    public void WebToolbarKeepsTheTypedAddressAndWithoutAnArchiveLeavesTheWebNote()
    {
        host.NewBook(false);
        host.Run("click CaptureWebPage");
        int id = Host.Invoke(() => NotesViewer.x.SelectedNoteID);

        // Mono has no CDO class to build the archive: the note stays a web page, the cursor normal.
        // An address typed into the box keeps its case.
        string typed = Host.Invoke(() =>
        {
            ToolStrip bar = Host.All(NotesViewer.x.SelectedNote).OfType<ToolStrip>().First();
            // The first ToolStrip in the selected note is its web toolbar.
            bar.Items.Cast<ToolStripItem>().First(i => i.Text == "Save as web archive").PerformClick();
            TextBox address = bar.Items.OfType<ToolStripTextBox>().First().TextBox;
            // Each character is sent as a WM_CHAR message through WndProc, so the text arrives
            // through the same message path as typing and any key handling that changed its case
            // would show.
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in "Example.org/Page?Id=A")
                wndProc.Invoke(address, new object[] { Message.Create(address.Handle, 0x102 /* WM_CHAR */, (IntPtr)c, IntPtr.Zero) });
            return address.Text;
        });
        Assert.Equal("Example.org/Page?Id=A", typed);
        // The note's Type column still reads Web after the archive button.
        Assert.Equal(NoteType.Web, Host.Invoke(() => Notes.ActiveBook.dbSelect(id, DBColumn.Type).ToNoteType()));
        Assert.Equal(XlMousePointer.xlDefault, Host.Excel.Cursor);
        host.Unload();
    }

    /// <summary>A toolbar button (Office 2003) as Create makes it: the Menu entry's number as its Parameter.</summary>
    static CommandBarButton Button(string id) => new CommandBarButton { Parameter = NotesCommandBar.FindEntry(id).Number.ToString() };

    /// <summary>
    /// A control made once on the UI thread and reused, so that each Click can post to that thread.
    /// </summary>
    static Control ui;

    /// <summary>Clicks it through the toolbar's callback, posted as a click is, and returns what it printed.</summary>
    string Click(CommandBarButton button)
    {
        MethodInfo callback = typeof(NotesCommandBar).GetMethod("CommandBar_Callback", BindingFlags.NonPublic | BindingFlags.Static);
        // Reading Handle forces the window handle to exist, which BeginInvoke needs.
        ui = ui ?? Host.Invoke(() => { Control c = new Control(); c.Handle.ToInt64(); return c; });
        // Posting the callback makes it run later on the UI thread, as a real click does, so
        // host.Run("") can answer its dialogs and return what it printed; false is passed as the
        // callback's second argument.
        ui.BeginInvoke((MethodInvoker)(() => callback.Invoke(null, new object[] { button, false })));
        return host.Run("");
    }

    [Fact]
    public void ToolbarRoutesEachButtonByItsParameter()
    {
        host.NewBook(false);
        // Registering this button as FixPaneButton2003 lets the callback find and flip this very
        // instance.
        CommandBarButton pin = Button("FixPaneVisibility");
        Host.Invoke(() => NotesCommandBar.FixPaneButton2003 = pin);
        try
        {
            // The first SearchNotes click shows the 2007 search pane and the second hides it
            // again.
            Click(Button("SearchNotes"));
            Assert.True(Host.Invoke(() => CTPFactory.SearchPane2007.Visible));
            Click(Button("SearchNotes"));
            Assert.False(Host.Invoke(() => CTPFactory.SearchPane2007.Visible));

            // Each row gives the Menu entry's id, the answer that closes its dialog, and the text
            // the transcript must contain.
            foreach (var click in new[] { new[] { "Settings", "Cancel", "dialog \"" + Notes.AppName + " - " + Lang.Settings + "\"" },
                                          new[] { "AddNoteFromTemplate", "Cancel", "dialog \"Templates\"" },
                                          new[] { "DeleteNote", "No", "dialog \"" + Notes.AppName + "\": " + Lang.DeletingPrompt },
                                          new[] { "Register", "OK", "dialog \"" + Lang.About + "\"" } })
            {
                host.Run("answer " + click[1]);
                Assert.Contains(click[2], Click(Button(click[0])));
            }

            // The pin flips its own button only; an unknown Parameter does nothing.
            Click(pin);
            Assert.Equal(MsoButtonState.msoButtonDown, pin.State);
            // No Menu entry has the number 99, so the callback prints nothing.
            Assert.Equal(string.Empty, Click(new CommandBarButton { Parameter = "99" }));
        }
        finally
        {
            // Clears the static button, so later tests do not flip this test's instance.
            Host.Invoke(() => NotesCommandBar.FixPaneButton2003 = null);
            host.Run("answer");
        }
    }

    [Fact]
    public void ToolbarPaneButtonFlipsAndSwitchesTheExternalPane()
    {
        host.NewBook(false);
        string link = Temp(".txt", "linked");
        // A link note is attached first, so the viewer's list has an entry to check once the
        // external pane shows.
        host.Run("answer Open " + link, "click AttachLink");
        // Saves the static state that the Office 2003 set-up below replaces.
        var saved = Host.Invoke(() => Tuple.Create(Notes.xlVersion, NotesViewer.x, NotesSearcher.x, Settings.Default.ViewerPaneVisibility));
        CommandBarButton pane = Button("PaneManagement");
        try
        {
            // Office 2003's start-up builds the external panes, hidden, notes right and search left.
            Host.Invoke(() =>
            {
                CTPFactory.InitializeForOffice2003();
                Notes.xlVersion = ExcelVersion.MicrosoftExcel2003;
                NotesCommandBar.NotesPaneButton2003 = pane;
                // Host.Invoke takes a function, so the lambda returns its last assignment.
                return NotesCommandBar.FixPaneButton2003 = Button("FixPaneVisibility");
            });
            // The notes pane is docked to the working area's right edge and the search pane to the
            // left edge at 0.
            Assert.Equal(Tuple.Create(false, false, Screen.PrimaryScreen.WorkingArea.Width, 0), Host.Invoke(() => Tuple.Create(
                CTPFactory.NotesPane2003.Visible, CTPFactory.SearchPane2003.Visible, CTPFactory.NotesPane2003.Right, CTPFactory.SearchPane2003.Left)));

            Click(pane);
            Assert.Equal(MsoButtonState.msoButtonDown, pane.State);
            Assert.True(Host.Invoke(() => CTPFactory.NotesPane2003.Visible));
            // The external pane holds the viewer, whose list shows the linked file's name.
            Assert.Equal(Path.GetFileName(link), Host.Invoke(() => Host.All(NotesViewer.x).OfType<ListView>().First().Items[0].Text));

            Click(pane);
            Assert.Equal(MsoButtonState.msoButtonUp, pane.State);
            Assert.False(Host.Invoke(() => CTPFactory.NotesPane2003.Visible));
        }
        finally
        {
            Host.Invoke(() =>
            {
                // Disposes both 2003 panes and restores every saved static, so the 2007 panes and
                // viewer are in use again for later tests.
                CTPFactory.NotesPane2003?.Dispose();
                CTPFactory.SearchPane2003?.Dispose();
                CTPFactory.NotesPane2003 = CTPFactory.SearchPane2003 = null;
                NotesCommandBar.NotesPaneButton2003 = NotesCommandBar.FixPaneButton2003 = null;
                Notes.xlVersion = saved.Item1;
                NotesViewer.x = saved.Item2;
                NotesSearcher.x = saved.Item3;
                return Settings.Default.ViewerPaneVisibility = saved.Item4;
            });
            File.Delete(link);
        }
    }
}
