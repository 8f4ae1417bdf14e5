using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ValsaRia.Core;
using ValsaRia.Globalization;

namespace ValsaRia.Components
{
    /// <summary>
    /// The search pane: finds the text notes of the active workbook that contain the typed text and
    /// goes to the one the user picks. Office creates it by its ProgId, so it stays COM-visible.
    /// </summary>
    [ComVisible(true)]
    [ProgId("ValsaRia.Components.NotesSearcher")]
    public partial class NotesSearcher : UserControl
    {
        /// <summary>
        /// The pane's single instance, set by CTPFactory when it creates the pane.
        /// </summary>
        internal static NotesSearcher x;

        /// <summary>
        /// The text of the last search, whose length is the length highlighted at a result.
        /// </summary>
        private string searched = string.Empty;

        public NotesSearcher()
        {
            InitializeComponent();

            xFind.Text = Lang.Search;
        }

        /// <summary>
        /// Texts of 3 characters or fewer are refused. Each note that holds the text is listed
        /// with its cell address and name; notes without a match are left out.
        /// </summary>
        private void Search(object sender, EventArgs e)
        {
            string text = xText.Text;
            if (text.Length <= 3)
            {
                MessageBox.Show(Lang.TypeMore3, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            searched = text;
            xResults.Items.Clear();

            try
            {
                Notes.Application._wait(true);
                Notes book = Notes.ActiveBook;

                foreach (SearchResult result in book.SearchFor(text))
                {
                    if (result.PositionsInNote.Count == 0) continue;

                    string name = book.dbSelect(result.NoteID, DBColumn.NoteName);
                    ListViewItem item = new ListViewItem(new[] { result.CellAddress, name == string.Empty ? Lang.Unnamed : name });
                    item.Tag = result;
                    xResults.Items.Add(item);
                }
            }
            catch
            {
            }
            finally
            {
                Notes.Application._wait(false);
            }
        }

        private void xText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                Search(sender, e);
            }
        }

        /// <summary>
        /// Goes to the chosen result's cell and note, at its first match.
        /// </summary>
        private void xResults_ItemActivate(object sender, EventArgs e)
        {
            if (xResults.SelectedItems.Count == 0) return;

            SearchResult result = (SearchResult) xResults.SelectedItems[0].Tag;
            Notes.ActiveBook.Goto(result.NoteID, result.PositionsInNote[0], searched.Length);
        }
    }
}
