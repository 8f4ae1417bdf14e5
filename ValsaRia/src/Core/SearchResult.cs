/*
 * Holds one note's search hits: its ID and the match positions, with the note's cell address
 * looked up in the active workbook on each read.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace ValsaRia.Core
{
    struct SearchResult
    {
        public int NoteID;
        public List<int> PositionsInNote;

        public SearchResult(int NoteID)
        {
            this.NoteID = NoteID;
            // Only this constructor creates the list; a default-constructed SearchResult has a
            // null PositionsInNote.
            this.PositionsInNote = new List<int>();
        }

        #region Proprties

        public string CellAddress
        {
            get { return Extensions.getAddress(Notes.ActiveBook.FindCellWithNote(NoteID)); }
        }

        #endregion
    }
}
