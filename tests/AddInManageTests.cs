/*
 * Tests of managing notes that drive the shared add-in host through command lines and then check
 * the cell comments, the rows of the workbook's database sheet (read with Db) and the extracted
 * files. Each test first calls NewBook, because the add-in's pane, pin and clipboard state carries
 * over from earlier tests. Temp and OldBook build input files, each in a fresh folder. Note IDs
 * start at 1 in every new workbook, and note n's database row is row n + 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ValsaRia.Components;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using ValsaRia.Example;
using ValsaRia.Globalization;
using Xunit;
using static AddInHost;

/// <summary>
/// Copy and paste, search and go to, delete, rename, packing on close, and converting the old
/// "dbSheet"; then the next ID, the packed state and the old format's rows these rest on.
/// </summary>
[Collection("AddIn")]
public class AddInManageTests
{
    /// <summary>
    /// The one fixture xUnit gives every test in collection "AddIn". Its add-in state outlives each
    /// test.
    /// </summary>
    readonly AddInHost host;

    public AddInManageTests(AddInHost host)
    {
        this.host = host;
    }

    /// <summary>A path of that name in a folder of its own, written when text is given.</summary>
    static string Temp(string name, string text = null)
    {
        // Folder makes a new directory on every call, so tests that use the same name, such as
        // "old.xlsx", never share a file.
        string path = Path.Combine(Folder(), name);
        // With no text, nothing is written, and the path is only a target for a later "save".
        if (text != null) File.WriteAllText(path, text);
        return path;
    }

    /// <summary>A workbook file of the Excel stand-in with the old layout: Sheet1's cells and comments, then "dbSheet" (very hidden).</summary>
    static string OldBook(string sheet1, string dbSheet) =>
        Temp("old.xlsx", "excel-stand-in 1\nactive 1\nsheet -1 Sheet1\n" + sheet1 + "sheet 2 dbSheet\n" + dbSheet);

    /// <summary>
    /// FromCells turns A1 and B1 into notes 1 and 2. Pasting the A1:B1 block at A3 lands on A3:B3
    /// as new notes 3 and 4, which copy the values and contents.
    /// </summary>
    [Fact]
    public void CopyNotesPastesValuesAndNotesUnderNewIdsWithinAndBetweenWorkbooks()
    {
        host.NewBook(false);
        host.Run("type A1 apple pie", "type B1 banana", "select A1:B1", "click FromCells",
                 "select A1:B1", "click CopyNotes", "select A3", "click PasteNotes");

        Assert.Equal(new[] { "|1", "|2", "|3", "|4" }, new[] { "A1", "B1", "A3", "B3" }.Select(Comment));
        Assert.Equal("banana", Host.Invoke(() => ((Worksheet)Host.Excel.ActiveSheet).get_Range("B3").Value2));
        Assert.Equal(new[] { "apple pie", "banana", "apple pie", "banana" }, new[] { 1, 2, 3, 4 }.Select(id => Db(id, DBColumn.DataContent)));
        // The copy gets its own extracted file rather than sharing the original's.
        Assert.NotEqual(Db(1, DBColumn.ExtractionName), Db(3, DBColumn.ExtractionName));

        // The copied notes survive into a second workbook, where the IDs start again at 1.
        host.Run("new", "select C2", "click PasteNotes");
        Assert.Equal(new[] { "|1", "|2" }, new[] { "C2", "D2" }.Select(Comment));
        Assert.Equal(new[] { "apple pie", "banana" }, new[] { 1, 2 }.Select(id => Db(id, DBColumn.DataContent)));
    }

    [Fact]
    public void SearchListsTheTextNotesHoldingTheTextAndGoesToTheChosenOne()
    {
        host.NewBook(false);
        // Notes 1 to 3 in A1, B4, C6; A2's web notes 4 to 10 come first in a search for "|1".
        host.Run("type A1 kiwi tart", "type B4 kiwi jam", "type C6 plum", "select A1:C6", "click FromCells", "select A2");
        host.Run(Enumerable.Repeat("click CaptureWebPage", 7).ToArray());
        // The search pane may still be shown from an earlier test. Closing it first makes the next
        // click open it.
        if (Host.Invoke(() => CTPFactory.SearchPane2007.Visible)) host.Run("click SearchNotes");

        Assert.Contains("search pane: shown", host.Run("select E9", "click SearchNotes", "pane"));
        // A three-letter term such as "kiw" is refused with the TypeMore3 message, which is
        // answered from the queue. The four-letter "kiwi" runs the search.
        Assert.Contains(Lang.TypeMore3, host.Run("answer OK", "search kiw", "answer"));
        string found = host.Run("search kiwi");
        // Only A1 and B4 hold "kiwi". Notes made by FromCells have no name, so they are listed as
        // "unnamed".
        Assert.Equal(new[] { "result Sheet1\\A1 \"unnamed\"", "result Sheet1\\B4 \"unnamed\"" }, found.Split('\n').Where(l => l.Contains("result")).Select(l => l.Trim()));

        // NewBook(false) left the notes pane toggled off. Turning it on here lets choosing a
        // result show the pane.
        host.Run("click PaneManagement");
        Assert.Contains("chose Sheet1\\A1, active cell A1", host.Run("choose Sheet1\\A1"));
        Assert.Equal(1, Host.Invoke(() => NotesViewer.x.SelectedNoteID));
        Assert.True(Host.Invoke(() => CTPFactory.NotesPane2007.Visible));
        // This closes the search pane again so later tests start without it.
        host.Run("click SearchNotes");
    }

    [Fact]
    public void DeleteNoteRemovesTheSelectedNoteOrEveryNoteOfARange()
    {
        host.NewBook(true);
        // A1 gets notes 1 to 10, A3 gets 11, and B4 gets 12 and 13.
        host.Run(Enumerable.Repeat("click CaptureWebPage", 10).ToArray());
        host.Run("select A3", "click CaptureWebPage", "select B4", "click CaptureWebPage", "click CaptureWebPage", "select A1");
        Host.Invoke(() => NotesViewer.x.SelectedNoteID = 1);

        // "answer Yes" confirms the delete prompt. With a single cell selected, only the note
        // chosen in the viewer goes.
        string pane = host.Run("answer Yes", "click DeleteNote", "pane");
        Assert.Equal("|2|3|4|5|6|7|8|9|10", Comment("A1"));
        // A deleted note's ID cell reads empty, while note 10 keeps its row.
        Assert.Equal(new[] { "", "10" }, new[] { 1, 10 }.Select(id => Db(id, DBColumn.ID)));
        Assert.DoesNotContain("tab 1 ", pane);
        Assert.Contains("tab 10 ", pane);

        // With several cells selected, every note in them is deleted: 11, 12 and 13. Note 9 on A1
        // is untouched.
        host.Run("select A3:B4", "answer Yes", "click DeleteNote");
        Assert.Null(Comment("A3"));
        Assert.Null(Comment("B4"));
        Assert.Equal(new[] { "", "", "", "9" }, new[] { 11, 12, 13, 9 }.Select(id => Db(id, DBColumn.ID)));
    }

    [Fact]
    public void DeleteAttachmentRemovesTheSelectedOneAndItsFile()
    {
        host.NewBook(false);
        // Both files go on A1 as notes 1 and 2. The second, attached last, is the selected
        // attachment.
        host.Run("answer Open " + Temp("a.txt", "a"), "click AttachFile", "answer Open " + Temp("b.txt", "b"), "click AttachFile");
        string first = Extracted(1), second = Extracted(2);
        // This proves the file existed, so the later check shows that deleting removed it.
        Assert.True(File.Exists(second));

        string pane = host.Run("answer Yes", "click DeleteAttachment", "pane");
        Assert.Equal("|1", Comment("A1"));
        Assert.Equal("", Db(2, DBColumn.ID));
        Assert.False(File.Exists(second));
        Assert.True(File.Exists(first));
        Assert.Contains("attachment 1 ", pane);
        Assert.DoesNotContain("attachment 2 ", pane);
    }

    [Fact]
    public void RenameNoteRenamesTheSelectedTabOrAttachment()
    {
        host.NewBook(false);
        // The rename box opens with the current name: empty for a web note, the file name for an
        // attachment. The queued "OK ..." answer supplies the new name.
        Assert.Contains("box \"\"", host.Run("click CaptureWebPage", "answer OK Lunch menu", "click RenameNote"));
        Assert.Contains("box \"plan.txt\"", host.Run("answer Open " + Temp("plan.txt", "p"), "click AttachFile", "answer OK Plan B.txt", "click RenameNote"));

        Assert.Equal(new[] { "Lunch menu", "Plan B.txt" }, new[] { 1, 2 }.Select(id => Db(id, DBColumn.NoteName)));
        string pane = host.Run("pane");
        Assert.Contains("tab 1 \"Lunch menu\"", pane);
        Assert.Contains("attachment 2 \"Plan B.txt\"", pane);
    }

    [Fact]
    public void NotesArePackedIntoTheWorkbookOnCloseAndOpenAgainFromIt()
    {
        host.NewBook(false);
        string book = Temp("packed.xlsx");
        host.Run("type A1 remember the milk", "click FromCells");
        string file = Extracted(1);
        Assert.Equal("remember the milk", File.ReadAllText(file));

        // Closing packs the note, removing the extracted file and writing its text into the saved
        // workbook under note 1's row 2.
        host.Run("save " + book, "close");
        Assert.False(File.Exists(file));
        Assert.Contains("cell 2 8 s remember the milk\n", File.ReadAllText(book));

        // Reopening and showing A1's note unpacks it again to the same path.
        host.Run("open " + book, "select A1", "click PaneManagement");
        Assert.Equal(1, Host.Invoke(() => NotesViewer.x.SelectedNoteID));
        Assert.Equal("remember the milk", File.ReadAllText(file));
        Assert.Equal("unpacked", Db(1, DBColumn.PackedState));
    }

    [Fact]
    public void OldDbSheetRowsBecomeNotesUnderTheirRowNumbers()
    {
        // Each old row n becomes note n. Column 1 is the old type name, column 2 the name, column
        // 3 a link's path, and columns 4 onward the content pieces that are joined, as the check
        // on note 2 shows.
        string book = OldBook("cell 1 1 s see the link\ncomment 1 1 |1\ncell 2 1 s old text\ncomment 2 1 |2\n",
                              "cell 1 1 s lnk\ncell 1 2 s readme.txt\ncell 1 3 s docs/readme.txt\n" +
                              "cell 2 1 s rtf\ncell 2 2 s Old memo\ncell 2 4 s first chunk;\ncell 2 5 s second chunk\n");
        host.NewBook(false);
        // Opening a workbook with a "dbSheet" shows the OldVersionDetected message, answered by
        // the queued OK.
        Assert.Contains("dialog \"" + Notes.AppName + "\": " + Lang.OldVersionDetected + " [OK]", host.Run("answer OK", "open " + book));

        Assert.Equal("Link Text", string.Join(" ", new[] { 1, 2 }.Select(id => Db(id, DBColumn.Type).ToNoteType())));
        Assert.Equal(new[] { "readme.txt", "Old memo" }, new[] { 1, 2 }.Select(id => Db(id, DBColumn.NoteName)));
        Assert.Equal("docs/readme.txt", Db(1, DBColumn.DataContent));
        Assert.Equal("first chunk;second chunk", Db(2, DBColumn.DataContent));
        // A converted text note stays packed: its content is in the workbook, not in an extracted
        // file.
        Assert.Equal("packed", Db(2, DBColumn.PackedState));
        Assert.Equal(new[] { "|1", "|2" }, new[] { "A1", "A2" }.Select(Comment));

        // The old sheet is left visible, empty and renamed.
        Worksheet old = Host.Invoke(() => (Worksheet)Host.Excel.ActiveWorkbook.Worksheets[Lang.Empty]);
        Assert.Equal(XlSheetVisibility.xlSheetVisible, Host.Invoke(() => old.Visible));
        // Cell (2, 4), which held "first chunk;", is emptied.
        Assert.Null(Host.Invoke(() => ((Range)old.Cells[2, 4]).Value2));
        Assert.DoesNotContain("dbSheet", Host.Invoke(() => Host.Excel.ActiveWorkbook.Worksheets.Cast<Worksheet>().Select(w => w.Name).ToList()));
    }

    [Fact]
    public void NextIdIsOneMoreThanTheHighestFromB1OrElseC1()
    {
        host.NewBook(false);
        host.Run("click CaptureWebPage", "click CaptureWebPage", "click CaptureWebPage");
        Host.Invoke(() => NotesViewer.x.SelectedNoteID = 2);
        // Note 2 is deleted, yet the next note gets 4 rather than 2, one more than the highest ID,
        // 3.
        host.Run("answer Yes", "click DeleteNote", "click CaptureWebPage");
        Assert.Equal("|1|3|4", Comment("A1"));

        // B1's formula is the one in error here (the other language's name): C1 gives the highest ID.
        Host.Invoke(() =>
        {
            Worksheet db = (Worksheet)Host.Excel.ActiveWorkbook.Worksheets[Notes.DatabaseWorksheetName];
            ((Range)db.Cells[1, 2]).FormulaR1C1 = "=МАКС(C[-1])";
            // The assignment's value is returned only because Host.Invoke needs a result. With the
            // highest ID at 4, C1 gives 4 and the next note is 5.
            return ((Range)db.Cells[1, 3]).FormulaR1C1 = "=MAX(C[-2])";
        });
        host.Run("click CaptureWebPage");
        Assert.Equal("|1|3|4|5", Comment("A1"));
    }

    [Fact]
    public void APackedNoteWhoseExtractedFileExistsIsTakenAsUnpacked()
    {
        host.NewBook(false);
        string book = Temp("left.xlsx");
        host.Run("type A1 old text", "click FromCells");
        string file = Extracted(1);
        host.Run("save " + book, "close");
        // Closing removed the packed file. Writing it again leaves a file behind at the path the
        // note extracts to.
        File.WriteAllText(file, "edited text");

        // Shown, the note keeps the file left behind and its row says so; closing packs that file.
        host.Run("open " + book, "select A1", "click PaneManagement");
        Assert.Equal("edited text", File.ReadAllText(file));
        // This reads note 1's row on the database sheet directly, after the note was shown.
        Assert.Equal("unpacked", Host.Invoke(() => ((Range)((Worksheet)Host.Excel.ActiveWorkbook.Worksheets[Notes.DatabaseWorksheetName]).Cells[2, DBColumn.PackedState]).Value2));
        // On close, the left-behind file is packed, so after reopening its text is the note's
        // content and the file is gone.
        host.Run("save", "answer OK", "close", "answer", "open " + book);
        Assert.False(File.Exists(file));
        Assert.Equal("edited text", Db(1, DBColumn.DataContent));
    }

    [Fact]
    public void OldRowsOfEachTypeAreConvertedAndUnknownOnesSkipped()
    {
        // Rows 1 to 5 use the type names mht, web, gone, file and doc. A1 refers only to notes 1,
        // 2, 4 and 5.
        string book = OldBook("cell 1 1 s notes\ncomment 1 1 |1|2|4|5\n",
                              "cell 1 1 s mht\ncell 1 2 s Saved page\ncell 1 4 s <html>page</html>\n" +
                              "cell 2 1 s web\ncell 2 2 s Site\ncell 2 3 s http://example.com/\n" +
                              "cell 3 1 s gone\ncell 3 2 s Unknown\n" +
                              "cell 4 1 s file\ncell 4 2 s data.csv\ncell 4 4 s a,b\n" +
                              "cell 5 1 s doc\ncell 5 4 s doc body\n");
        host.NewBook(false);
        host.Run("answer OK", "open " + book, "answer");

        // The unknown "gone" row becomes a None note with an empty name and content. The "doc" row
        // becomes a File note.
        Assert.Equal("WebArchive WebLink None File File", string.Join(" ", Enumerable.Range(1, 5).Select(id => Db(id, DBColumn.Type).ToNoteType())));
        // The doc row has no name of its own and is given "Word Document.doc".
        Assert.Equal(new[] { "Saved page", "Site", "", "data.csv", "Word Document.doc" }, Enumerable.Range(1, 5).Select(id => Db(id, DBColumn.NoteName)));
        Assert.Equal(new[] { "<html>page</html>", "http://example.com/", "", "a,b", "doc body" }, Enumerable.Range(1, 5).Select(id => Db(id, DBColumn.DataContent)));
        // A web link keeps an empty packed state, while the archive and the files are packed.
        Assert.Equal(new[] { "packed", "", "packed" }, new[] { 1, 2, 4 }.Select(id => Db(id, DBColumn.PackedState)));

        // A note added afterwards follows the highest old row.
        host.Run("select A1", "click CaptureWebPage");
        // Old row 5 is the highest, so the new note gets ID 6.
        Assert.Equal("|1|2|4|5|6", Comment("A1"));
    }
}
