using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ValsaRia.Components;
using ValsaRia.Core;
using ValsaRia.Example;
using ValsaRia.Service;
using Xunit;
using static AddInHost;

/// <summary>
/// The notes pane and its pin, adding text notes, web pages, files and links, and opening an
/// attachment; then the "|id" references in cell comments they all rest on.
/// </summary>
[Collection("AddIn")]
public class AddInNotesTests
{
    readonly AddInHost host;

    public AddInNotesTests(AddInHost host)
    {
        this.host = host;
    }

    static ListView Attachments() => Host.All(NotesViewer.x).OfType<ListView>().First();

    static string Write(string folder, string name, string text)
    {
        string path = Path.Combine(folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void PaneFollowsTheSelectedCellAndThePinKeepsIt()
    {
        host.NewBook(true);
        Assert.Contains("notes pane: hidden", host.Run("click CaptureWebPage", "select B2", "pane"));
        string pane = host.Run("select A1", "pane");
        Assert.Contains("notes pane: shown, width 300, title \"Sheet1\\A1\"", pane);
        Assert.Contains("  tab 1 ", pane);

        // Pinned, the pane keeps A1's note on a cell without notes; unpinned, it follows again.
        pane = host.Run("click FixPaneVisibility", "select B2", "pane");
        Assert.Contains("notes pane: shown, width 300, title \"Sheet1\\A1\"", pane);
        Assert.Contains("  tab 1 ", pane);
        Assert.Contains("notes pane: hidden", host.Run("click FixPaneVisibility", "pane"));

        // The toggle off hides it even on a cell with notes; on again shows that cell's notes.
        Assert.Contains("notes pane: hidden", host.Run("click PaneManagement", "select A1", "pane"));
        Assert.Contains("  tab 1 ", host.Run("click PaneManagement", "pane"));
    }

    [Fact]
    public void TextNotesAreAddedEmptyFromFilesAndFromATemplate()
    {
        host.NewBook(true);
        string folder = Folder();
        string template = Host.Invoke(() => Write(Templates.Directory.FullName, "Memo " + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt", "memo text"));
        try
        {
            host.Run("click AddNote", "click Add Text Note");
            // Word opens each kind and saves it as the note's document; the extension's case does not matter.
            foreach (var file in new[] { "a.txt|plain text", "b.rtf|{\\rtf1 rich}", "c.doc|doc text", "d.DOCX|docx text" })
                host.Run("answer Open " + Write(folder, file.Split('|')[0], file.Split('|')[1]), "click FromFiles");
            string chosen = host.Run("answer OK " + Path.GetFileNameWithoutExtension(template), "click AddNoteFromTemplate");
            Assert.Contains("dialog \"Templates\"", chosen);

            Assert.Equal("|1|2|3|4|5|6|7", Comment("A1"));
            var ids = Enumerable.Range(1, 7);
            Assert.All(ids, id => Assert.Equal(((int)NoteType.Text).ToString(), Db(id, DBColumn.Type)));
            Assert.All(ids, id => Assert.Equal(Notes.UNPACKED, Db(id, DBColumn.PackedState)));
            Assert.Equal(new[] { "", "", "plain text", "{\\rtf1 rich}", "doc text", "docx text", "memo text" }, ids.Select(id => File.ReadAllText(Extracted(id))));
            string pane = host.Run("pane");
            Assert.Contains("  tab 7 ", pane);
            Assert.Equal(7, pane.Split('\n').Count(l => l.StartsWith("  tab ")));
        }
        finally
        {
            File.Delete(template);
        }
    }

    [Fact]
    public void WebPagesAreAddedFromTheRibbonAndTheCellMenu()
    {
        host.NewBook(true);
        string pane = host.Run("click CaptureWebPage", "select B1", "click Add Web Page", "pane");

        Assert.Equal(new[] { "|1", "|2" }, new[] { "A1", "B1" }.Select(Comment));
        Assert.All(new[] { 1, 2 }, id => Assert.Equal(((int)NoteType.Web).ToString(), Db(id, DBColumn.Type)));
        Assert.Contains("notes pane: shown, width 300, title \"Sheet1\\B1\"", pane);
        Assert.Contains("  tab 2 ", pane);
    }

    [Fact]
    public void AttachFileCopiesItIntoTheAppDirectory()
    {
        host.NewBook(true);
        string file = Write(Folder(), "report.txt", "attached bytes");
        string pane = host.Run("answer Open " + file, "click AttachFile", "pane");
        File.Delete(file);

        Assert.Equal("|1", Comment("A1"));
        Assert.Equal(((int)NoteType.File).ToString(), Db(1, DBColumn.Type));
        Assert.Equal("report.txt", Db(1, DBColumn.NoteName));
        Assert.Equal(Notes.UNPACKED, Db(1, DBColumn.PackedState));
        Assert.Equal(".txt", Path.GetExtension(Extracted(1)));
        Assert.Equal("attached bytes", File.ReadAllText(Extracted(1)));
        Assert.Contains("  attachment 1 \"report.txt\" (selected)", pane);
    }

    [Fact]
    public void AttachLinkIsRelativeToASavedWorkbookElseAbsolute()
    {
        host.NewBook(true);
        string folder = Folder(), target = Write(folder, "sub dir/target.txt", "linked");
        host.Run("answer Open " + target, "click AttachLink");
        host.Run("save " + Path.Combine(folder, "book.xlsx"), "select B1");
        string pane = host.Run("answer Open " + target, "click AttachLink", "pane");

        Assert.Equal(new[] { "|1", "|2" }, new[] { "A1", "B1" }.Select(Comment));
        Assert.Equal(((int)NoteType.Link).ToString(), Db(2, DBColumn.Type));
        Assert.Equal(target, new Uri(Db(1, DBColumn.DataContent)).LocalPath);
        Assert.Equal("sub%20dir/target.txt", Db(2, DBColumn.DataContent));
        Assert.Equal("target.txt", Db(2, DBColumn.NoteName));
        Assert.Contains("  attachment 2 \"target.txt\" (selected)", pane);
    }

    /// <summary>
    /// Mono 6.8's shell execute starts an executable file itself, but never runs xdg-open for any
    /// other (its handler branch ends on the first try's failure: "Access denied"). So the
    /// attachments are scripts that log the path they were started as.
    /// </summary>
    static string Script(string folder, string name, string log)
    {
        string path = Write(folder, name, "#!/bin/sh\necho \"$0\" >> '" + log + "'\n");
        Process.Start(new ProcessStartInfo("chmod", "755 '" + path + "'") { UseShellExecute = false }).WaitForExit();
        return path;
    }

    /// <summary>Double-clicks the attachment, posted as a click is: an error's message box is printed and answered, not waited on.</summary>
    string DoubleClick(int id)
    {
        host.Run("answer OK");
        MethodInfo onDoubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
        NotesViewer.x.BeginInvoke((MethodInvoker)(() =>
        {
            foreach (ListViewItem item in Attachments().Items) item.Selected = (int)item.Tag == id;
            onDoubleClick.Invoke(Attachments(), new object[] { EventArgs.Empty });
        }));
        return host.Run("");
    }

    static string Started(string log, int lines)
    {
        for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < lines); i++) Thread.Sleep(100);
        return File.Exists(log) ? File.ReadAllLines(log).Last() : null;
    }

    [Fact]
    public void OpeningAnAttachmentStartsTheUnpackedFileOrTheLinkedOne()
    {
        host.NewBook(true);
        string folder = Folder(), moved = Folder(), log = Path.Combine(folder, "started.log");
        host.Run("save " + Path.Combine(folder, "book.xlsx"));
        host.Run("answer Open " + Script(folder, "run.sh", log), "click AttachFile");
        Assert.DoesNotContain("dialog \"", DoubleClick(1));
        Assert.Equal(Extracted(1), Started(log, 1));

        // The link is stored relative, so it is resolved against where the workbook is now.
        host.Run("select B1", "answer Open " + Script(folder, "sub dir/open.sh", log), "click AttachLink");
        string there = Script(moved, "sub dir/open.sh", log);
        host.Run("save " + Path.Combine(moved, "book.xlsx"));
        Assert.DoesNotContain("dialog \"", DoubleClick(2));
        Assert.Equal(there, Started(log, 2));
        host.Run("answer");
    }

    [Fact]
    public void CommentReferencesAreFoundAndReplacedAmongOtherText()
    {
        host.NewBook(false);
        Host.Invoke(() =>
        {
            Worksheet ws = (Worksheet)Host.Excel.ActiveSheet;
            ws.get_Range("A1").AddComment("Call Anna\n|3|12\nsee row 5");
            ws.get_Range("A2").AddComment("Memo |4");
            ws.get_Range("A3").AddComment("|5");
            return 0;
        });
        Func<string, string> get = a => { host.Run("select " + a); return Host.Invoke(() => Notes.ActiveBook.ActiveCellComment); };
        Action<string, string> set = (a, v) => { host.Run("select " + a); Host.Invoke(() => Notes.ActiveBook.ActiveCellComment = v); };

        Assert.Equal(new[] { "|3|12", "|4", "|5", "" }, new[] { "A1", "A2", "A3", "A4" }.Select(get));

        // Only the run is replaced, where it stands; the user's text stays as it was.
        set("A1", get("A1") + "|20");
        Assert.Equal("Call Anna\n|3|12|20\nsee row 5", Comment("A1"));
        set("A1", "|12");
        Assert.Equal("Call Anna\n|12\nsee row 5", Comment("A1"));

        // The last reference gone: the other text stays, a comment of references only is deleted.
        set("A2", "");
        Assert.Equal("Memo", Comment("A2"));
        set("A3", "");
        Assert.Null(Comment("A3"));
        set("A4", "");
        Assert.Null(Comment("A4"));
        set("A4", "|6");
        Assert.Equal("|6", Comment("A4"));
    }
}
