/*
 * Covers moving notes between the workbook and the outside: from comments and cell values, out to
 * files and Word, a folder listing written into cells, and the database sheet's chunked layout
 * these rest on. Most tests drive host.Run scripts and then read the cell comments, where each
 * note ID follows a '|', and the note files those IDs name. The chunk tests call the Notes
 * database methods directly inside one Host.Invoke. Content is split into 5120-character chunks
 * from column H, 193 of them on a note's row, and the rest goes to inserted rows whose column A
 * holds text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using ValsaRia.Components;
using ValsaRia.Core;
using ValsaRia.Example;
using Xunit;
using static AddInHost;
using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Notes to and from comments, cells, files and Word, the directory index, and the database's
/// chunked layout these rest on.
/// </summary>
[Collection("AddIn")]
public class AddInTransferTests
{
    readonly AddInHost host;

    public AddInTransferTests(AddInHost host)
    {
        this.host = host;
    }

    /// <summary>
    /// Returns an Excel Range, so it has to be used inside Host.Invoke.
    /// </summary>
    static Range Cell(string address) => ((Worksheet)Host.Excel.ActiveSheet).get_Range(address);

    /// <summary>The text of the note a cell's comment references last, from its file in AppDirectory.</summary>
    static string LastNoteText(string address)
    {
        // Takes the last ID in the comment, so "|7|12" gives 12, and reads the file named in that
        // note's ExtractionName column.
        int id = Comment(address).Split('|').Last().ToInteger();
        return Host.Invoke(() => File.ReadAllText(Path.Combine(Notes.AppDirectory, Notes.ActiveBook.dbSelect(id, DBColumn.ExtractionName))));
    }

    [Fact]
    public void FromCommentsTurnsCommentTextIntoNotesKeepingReferences()
    {
        host.NewBook(false);
        Host.Invoke(() => Cell("A1").AddComment("Red and green"));
        // A2 already references note 7, so the conversion must use only the text before the '|'
        // and keep 7 ahead of the new ID; A3 has no comment and must get none.
        Host.Invoke(() => Cell("A2").AddComment("Only yellow|7"));
        host.Run("select A1:A3", "click FromComments");

        Assert.Matches(@"^\|\d+$", Comment("A1"));
        Assert.Matches(@"^\|7\|\d+$", Comment("A2"));
        Assert.Null(Comment("A3"));
        Assert.Equal("Red and green", LastNoteText("A1"));
        Assert.Equal("Only yellow", LastNoteText("A2"));
    }

    [Fact]
    public void FromCellsTurnsEachValueIntoANoteOfItsCell()
    {
        host.NewBook(false);
        // Only the cells with values become notes, and the cells keep their values.
        host.Run("type B1 Hello cell", "type C2 42", "select B1:C2", "click FromCells");

        Assert.Equal("Hello cell", LastNoteText("B1"));
        Assert.Equal("42", LastNoteText("C2"));
        Assert.Null(Comment("C1"));
        Assert.Null(Comment("B2"));
        Assert.Equal("Hello cell", Host.Invoke(() => Cell("B1").Value2));
    }

    [Fact]
    public void ToFilesWritesEachNoteOfTheSelectionAsAFile()
    {
        host.NewBook(false);
        string folder = Folder(), source = Path.Combine(Folder(), "att.bin");
        File.WriteAllText(source, "attached bytes");
        // A1 becomes a text note and B2 an attached file; both go out to the folder that the OK
        // answer names.
        host.Run("type A1 Text of A1", "select A1", "click FromCells",
                 "select B2", "answer Open " + source, "click AttachFile",
                 "select A1:B2", "answer OK " + folder, "click ToFiles", "answer");

        string text = Comment("A1"), file = Comment("B2");
        // Files are named by cell and note ID: the text note as A1_<id>.doc and the attachment as
        // B2_<id>, the ID being the comment with its '|' trimmed.
        Assert.Equal("Text of A1", File.ReadAllText(Path.Combine(folder, "A1_" + text.Trim('|') + ".doc")));
        Assert.Equal("attached bytes", File.ReadAllText(Path.Combine(folder, "B2_" + file.Trim('|'))));

        // Packed, the note is written over the longer file now there, which then ends where it does.
        File.WriteAllText(Path.Combine(folder, "B2_" + file.Trim('|')), "older and longer bytes");
        string book = Path.Combine(Folder(), "book.xlsx");
        // Saving and reopening packs the attachment, so this second export writes the packed
        // content over the longer file.
        host.Run("save " + book, "close", "open " + book, "select A1:B2", "answer OK " + folder, "click ToFiles", "answer");
        Assert.Equal("attached bytes", File.ReadAllText(Path.Combine(folder, "B2_" + file.Trim('|'))));
    }

    [Fact]
    public void ToWordPutsCaptionsAndTextNotesIntoANewDocument()
    {
        host.NewBook(false);
        host.Run("type A1 First", "select A1", "click FromCells", "type A1 Caption one", "type A2 no notes",
                 "select A1:A2", "click ToWord");

        Word.DocumentClass doc = Host.Invoke(() => Word.DocumentClass.OpenDocuments.Last());
        // A1 has both a caption and a note, and A2 has no notes, so it adds nothing.
        Assert.Equal("\r\nCaption one\r\nFirst\r", doc.Content.Text);
        // The "word" step prints each document's text with \r escaped.
        Assert.Contains("document " + doc.FullName + ": \\r\\nCaption one\\r\\nFirst\\r", host.Run("word"));
    }

    [Fact]
    public void DirectoryIndexWritesTheFolderTreeFromTheActiveCell()
    {
        host.NewBook(false);
        string root = Folder(), sub = Path.Combine(root, "sub"), big = Path.Combine(sub, "big.bin");
        Directory.CreateDirectory(sub);
        // 1572864 bytes is 1.5 × 1048576, so the size column must read "1.5 MB".
        File.WriteAllBytes(big, new byte[1572864]);
        DateTime date = new DateTime(2021, 3, 5);
        File.SetLastWriteTime(big, date);
        // The listing starts at the active cell: the root in brackets on B2, the subfolder below
        // it, then the file with its hyperlink, date in C and size in D.
        host.Run("select B2", "answer OK " + root, "click Directory", "answer");

        Assert.Equal("[" + Path.GetFileName(root) + "]", Host.Invoke(() => Cell("B2").Value2));
        Assert.Equal("[sub]", Host.Invoke(() => Cell("B3").Value2));
        Assert.Equal("big.bin", Host.Invoke(() => Cell("B4").Value2));
        Assert.Equal(big, Host.Invoke(() => Cell("B4").Hyperlinks.Items.Single().Address));
        Assert.Equal(date.ToString("dd MMM yyyy"), Host.Invoke(() => Cell("C4").Value2));
        Assert.Equal("1.5 MB", Host.Invoke(() => Cell("D4").Value2));
    }

    /// <summary>Column A of the database sheet, rows 2..4: IDs, or "chunk" for a continuation row.</summary>
    static string[] ColumnA(Worksheet db) => Enumerable.Range(2, 3).Select(r =>
    {
        object v = ((Range)db.Cells[r, 1]).Value2;
        // A continuation row's column A holds chunk text, a string, while an ID is numeric, so the
        // type alone tells the two apart.
        return v is string ? "chunk" : v.TryToString();
    }).ToArray();

    [Fact]
    public void DataContentIsChunkedFromColumnHOntoInsertedRowsAndReadBackWhole()
    {
        host.NewBook(false);
        Host.Invoke(() =>
        {
            Notes notes = Notes.ActiveBook;
            // Note b gets its own content, so its row must survive whatever happens to a's rows.
            int a = notes.dbInsert(NoteType.Link), b = notes.dbInsert(NoteType.Link);
            notes.dbUpdate(b, DBColumn.DataContent, "next");
            Worksheet db = (Worksheet)notes.ExcelWorkbook.Worksheets[Notes.DatabaseWorksheetName];

            // 12000 characters: 5120, 5120 and 1760 in H, I, J, the second kept as text, not a formula.
            string text = new string('x', 5120) + "=" + new string('x', 6879);
            notes.dbUpdate(a, DBColumn.DataContent, text);
            // DataLength stores the number of chunks, 3 here, not the character count.
            Assert.Equal("3", notes.dbSelect(a, DBColumn.DataLength));
            Assert.Equal(new[] { 5120, 5120, 1760, 0 }, Enumerable.Range((int)DBColumn.DataContent, 4).Select(c => ((Range)db.Cells[2, c]).Value2.TryToString().Length));
            Assert.Equal(text, notes.dbSelect(a, DBColumn.DataContent));

            // Exactly the 193 chunks of the first row: the next note's row stays whole.
            text = new string('y', 193 * 5120);
            notes.dbUpdate(a, DBColumn.DataContent, text);
            Assert.Equal(new[] { a.ToString(), b.ToString(), "" }, ColumnA(db));
            Assert.Equal(text, notes.dbSelect(a, DBColumn.DataContent));

            // One more character: chunk 194 goes to column A of an inserted row.
            text += "z";
            notes.dbUpdate(a, DBColumn.DataContent, text);
            // Row 3 is inserted for a's overflow, which pushes b down to row 4.
            Assert.Equal(new[] { a.ToString(), "chunk", b.ToString() }, ColumnA(db));
            Assert.Equal("z", ((Range)db.Cells[3, 1]).Value2);
            Assert.Equal(text, notes.dbSelect(a, DBColumn.DataContent));

            // Short again: the inserted row is removed.
            notes.dbUpdate(a, DBColumn.DataContent, "short");
            // Shrinking removes the inserted row, so b is back on row 3 with its content intact.
            Assert.Equal(new[] { a.ToString(), b.ToString(), "" }, ColumnA(db));
            Assert.Equal("short", notes.dbSelect(a, DBColumn.DataContent));
            Assert.Equal("next", notes.dbSelect(b, DBColumn.DataContent));
            return 0;
        });
    }

    [Fact]
    public void LargeAttachmentIsPackedOnCloseOntoInsertedRowsUnpackedIdenticallyAndDeletedWithThem()
    {
        host.NewBook(false);
        string folder = Folder(), large = Path.Combine(folder, "large.txt"), small = Path.Combine(folder, "small.txt");
        // 195 chunks of 5120: 193 on the note's row, 2 on one inserted row; the second one reads as
        // a formula and the small file as a number, unless they are kept as text.
        StringBuilder sb = new StringBuilder();
        // Builds at least 194 × 5120 + 7 = 993287 characters: 193 full chunks on the note's row,
        // then 5120 and 7 on the inserted row.
        for (int i = 0; sb.Length < 194 * 5120 + 7; i++) sb.Append("line ").Append(i).Append("\r\n");
        sb[5120] = '=';
        // ToString cuts the overshoot of the last appended line, so the length is exact.
        File.WriteAllText(large, sb.ToString(0, 194 * 5120 + 7));
        File.WriteAllText(small, "0042");
        string book = Path.Combine(folder, "book.xlsx");
        host.Run("select A1", "answer Open " + large, "click AttachFile", "select A2", "answer Open " + small, "click AttachFile",
                 "save " + book, "close", "open " + book);

        int a = Comment("A1").Trim('|').ToInteger(), b = Comment("A2").Trim('|').ToInteger();
        Worksheet db = Host.Invoke(() => (Worksheet)Notes.ActiveBook.ExcelWorkbook.Worksheets[Notes.DatabaseWorksheetName]);
        // The packed attachment needs one inserted row, between a's row and b's.
        Assert.Equal(new[] { a.ToString(), "chunk", b.ToString() }, Host.Invoke(() => ColumnA(db)));
        // Row 4 is b's row, now marked packed in the PackedState column.
        Assert.Equal("packed", Host.Invoke(() => ((Range)db.Cells[4, (int)DBColumn.PackedState]).Value2));

        // Unpacking a's content to a file must give the same bytes as the original.
        string unpacked = Host.Invoke(() => Notes.ActiveBook.dbSelectContentToFile(a, DataEncoded.RawBinary));
        Assert.Equal(File.ReadAllBytes(large), File.ReadAllBytes(unpacked));

        // Deleting the notes of A1:B1 removes the note's row and its inserted row.
        host.Run("select A1:B1", "answer Yes", "click DeleteNote", "answer");
        // Both of a's rows go, so b moves up to row 2 and its small file still reads as "0042".
        Assert.Equal(new[] { b.ToString(), "", "" }, Host.Invoke(() => ColumnA(db)));
        unpacked = Host.Invoke(() => Notes.ActiveBook.dbSelectContentToFile(b, DataEncoded.RawBinary));
        Assert.Equal("0042", File.ReadAllText(unpacked));
    }
}
