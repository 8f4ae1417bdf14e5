namespace ValsaRia.Core
{
    /// <summary>
    /// Kind of a note, stored as a byte in column B of the database worksheet.
    /// </summary>
    internal enum NoteType : byte
    {
        None = 0,
        Text = 1,
        Web = 2,
        WebLink = 3,
        WebArchive = 4,
        Link = 5,
        File = 6
    }

    /// <summary>
    /// Column numbers of the database worksheet, used as Cells[row, column]. A note's row holds
    /// its ID in A, its type in B, and so on; its content starts in H.
    /// </summary>
    internal enum DBColumn
    {
        ID = 1,
        Type = 2,
        NoteName = 3,
        PackedState = 4,
        ExtractionName = 5,
        OleIndex = 6,
        DataLength = 7,
        DataContent = 8
    }

    /// <summary>
    /// How note content is encoded in, or read back from, the database cells.
    /// </summary>
    internal enum DataEncoded
    {
        UTF8,
        InBase64,
        RawBinary
    }

    /// <summary>
    /// The host's version: 2003 (11.0) has a command bar and external panes, later versions a
    /// ribbon and custom task panes. It lives in ValsaRia.Core because Notes uses it without
    /// importing ValsaRia.Core.Office.
    /// </summary>
    internal enum ExcelVersion
    {
        MicrosoftExcel2003,
        MicrosoftExcel2007andHigher
    }
}
