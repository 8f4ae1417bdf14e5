using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using ValsaRia.Globalization;
using ValsaRia.Service;

namespace ValsaRia.Components
{
    /// <summary>
    /// The notes pane of the selected cell: the title shows the cell address, text and web notes
    /// are tabs, attached files and links are listed below with their file type's icon. Office
    /// creates it by its ProgId, so it stays COM-visible.
    /// </summary>
    [ComVisible(true)]
    [ProgId("ValsaRia.Components.NotesViewer")]
    public partial class NotesViewer : UserControl
    {
        /// <summary>
        /// The pane's single instance, set by CTPFactory when it creates the pane.
        /// </summary>
        internal static NotesViewer x;

        /// <summary>
        /// Prefix of the empty temporary file, named with an extension appended, whose associated
        /// icon stands for that file type.
        /// </summary>
        public static string IconFile = Path.Combine(Path.GetTempPath(), "ValsaRiaIcon");

        // Whether the attachment list, not the tabs, was used last: rename then acts on it.
        private bool attachmentsActive;

        public NotesViewer()
        {
            InitializeComponent();

            xRename.Text = xRenameAttachment.Text = Lang.RenameNote;
            xSaveTemplate.Text = Lang.Export;
            UpdateAttachmentsVisibility();
        }

        #region Properties

        internal NoteItem SelectedNote
        {
            get { return xTabs.SelectedTab as NoteItem; }
        }

        /// <summary>
        /// -1 for none. Setting it selects and loads that note's tab, if it has one.
        /// </summary>
        internal int SelectedNoteID
        {
            get { return SelectedNote == null ? -1 : SelectedNote.NoteID; }
            set
            {
                NoteItem note = FindNote(value);
                if (note == null) return;

                xTabs.SelectedTab = note;
                note.Load();
            }
        }

        internal int SelectedAttachmentID
        {
            get { return xAttachments.SelectedItems.Count == 0 ? -1 : (int) xAttachments.SelectedItems[0].Tag; }
        }

        #endregion

        #region Opening

        /// <summary>
        /// Shows the cell's notes and shows the pane.
        /// </summary>
        internal void OpenNotes(string[] ids)
        {
            foreach (string id in ids)
                OpenNote(id.ToInteger(), false);

            ShowPane(true);
        }

        /// <summary>
        /// Adds a text or web note as a tab, a file or link as an attachment, once. With select it
        /// becomes the selected one and the pane shows; a tab loads when it is the selected one.
        /// </summary>
        internal void OpenNote(int NoteID, bool select)
        {
            Notes book = Notes.ActiveBook;
            string name = book.dbSelect(NoteID, DBColumn.NoteName);
            if (name == string.Empty) name = Lang.Unnamed;

            if (xTabs.TabCount == 0 && xAttachments.Items.Count == 0)
            {
                try { xTitle.Text = Notes.ActiveCell.getAddress(); }
                catch { }
            }

            switch (book.dbSelect(NoteID, DBColumn.Type).ToNoteType())
            {
                case NoteType.Text:
                case NoteType.Web:
                case NoteType.WebLink:
                case NoteType.WebArchive:
                    NoteItem note = FindNote(NoteID);
                    if (note == null)
                    {
                        note = WebNote.FreeControl();
                        note.NoteID = NoteID;
                        note.Text = name;
                        xTabs.TabPages.Add(note);
                    }
                    if (select)
                    {
                        xTabs.SelectedTab = note;
                        attachmentsActive = false;
                    }
                    if (xTabs.SelectedTab == note) note.Load();
                    break;

                case NoteType.File:
                case NoteType.Link:
                    ListViewItem item = xAttachments.Items.Cast<ListViewItem>().FirstOrDefault(i => (int) i.Tag == NoteID);
                    if (item == null)
                    {
                        item = xAttachments.Items.Add(new ListViewItem(name, IconKey(name)) { Tag = NoteID });
                        UpdateAttachmentsVisibility();
                    }
                    if (select)
                    {
                        xAttachments.SelectedItems.Clear();
                        item.Selected = attachmentsActive = true;
                    }
                    break;

                default:
                    return;
            }

            if (select) ShowPane(true);
        }

        private NoteItem FindNote(int NoteID)
        {
            return xTabs.TabPages.OfType<NoteItem>().FirstOrDefault(n => n.NoteID == NoteID);
        }

        /// <summary>
        /// The image key of a file name: its extension, whose icon is taken once from an empty
        /// temporary file of that type.
        /// </summary>
        private string IconKey(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();
            if (xIcons.Images.ContainsKey(ext)) return ext;

            string iconFile = IconFile + ext;
            try
            {
                File.Create(iconFile).Close();
                xIcons.Images.Add(ext, Icon.ExtractAssociatedIcon(iconFile));
                File.Delete(iconFile);
            }
            catch
            {
            }
            return ext;
        }

        private void xTabs_Selected(object sender, TabControlEventArgs e)
        {
            NoteItem note = e.TabPage as NoteItem;
            if (note != null && note.IsBusy) note.Load();
        }

        /// <summary>
        /// Opens an attachment with its program: a file once unpacked; a link, stored relative to
        /// a saved workbook, from the workbook's folder.
        /// </summary>
        private void xAttachments_DoubleClick(object sender, EventArgs e)
        {
            int id = SelectedAttachmentID;
            if (id == -1) return;

            try
            {
                Notes book = Notes.ActiveBook;
                if (book.dbSelect(id, DBColumn.Type).ToNoteType() == NoteType.File)
                {
                    Process.Start(book.dbSelectContentToFile(id, DataEncoded.RawBinary));
                    return;
                }

                // The stored relative path is escaped; it is unescaped so that .NET and Mono
                // resolve it alike.
                string link = book.dbSelect(id, DBColumn.DataContent);
                string workbook = book.ExcelWorkbook.FullName;
                Uri target = string.IsNullOrEmpty(Path.GetDirectoryName(workbook))
                                 ? new Uri(link)
                                 : new Uri(new Uri(workbook), Uri.UnescapeDataString(link));

                Process.Start(target.IsFile ? target.LocalPath : target.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void xAttachments_Enter(object sender, EventArgs e)
        {
            attachmentsActive = true;
        }

        private void xTabs_Enter(object sender, EventArgs e)
        {
            attachmentsActive = false;
        }

        #endregion

        #region Closing

        internal void UnloadAllAndHide()
        {
            UnloadAllAndNotHide();
            ShowPane(false);
        }

        /// <summary>
        /// Unloads every note, so each saves its content, and empties the pane.
        /// </summary>
        internal void UnloadAllAndNotHide()
        {
            foreach (NoteItem note in xTabs.TabPages.OfType<NoteItem>().ToList())
            {
                try { note.Unload(); }
                catch { }
            }

            xTabs.TabPages.Clear();
            xAttachments.Items.Clear();
            xTitle.Text = string.Empty;
            UpdateAttachmentsVisibility();
        }

        /// <summary>
        /// Takes the selected tab or attachment out after its note was deleted; an emptied pane
        /// hides.
        /// </summary>
        internal void RemoveNoteControl(bool IsNoteAttachment)
        {
            if (IsNoteAttachment)
            {
                if (xAttachments.SelectedItems.Count > 0) xAttachments.SelectedItems[0].Remove();
                UpdateAttachmentsVisibility();
            }
            else if (SelectedNote != null)
            {
                NoteItem note = SelectedNote;
                try { note.Unload(); }
                catch { }
                xTabs.TabPages.Remove(note);
            }

            if (xTabs.TabCount == 0 && xAttachments.Items.Count == 0)
                UnloadAllAndHide();
        }

        /// <summary>
        /// Shows or hides the notes pane of the running Office version, once it exists.
        /// </summary>
        private static void ShowPane(bool visible)
        {
            if (Notes.xlVersion == ExcelVersion.MicrosoftExcel2003)
            {
                if (CTPFactory.NotesPane2003 != null) CTPFactory.NotesPane2003.Visible = visible;
            }
            else if (CTPFactory.NotesPane2007 != null)
            {
                CTPFactory.NotesPane2007.Visible = visible;
            }
        }

        private void UpdateAttachmentsVisibility()
        {
            xSplitter.Visible = xAttachments.Visible = xAttachments.Items.Count > 0;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Asks a new name for the selected note, or for the selected attachment when the list was
        /// used last (or its menu was), and stores it.
        /// </summary>
        internal void RenameNote(object sender, EventArgs e)
        {
            bool attachment = sender == xRenameAttachment ||
                              sender != xRename && (attachmentsActive || SelectedNote == null) && SelectedAttachmentID != -1;
            int id = attachment ? SelectedAttachmentID : SelectedNoteID;
            if (id == -1) return;

            string name = AskName(Notes.ActiveBook.dbSelect(id, DBColumn.NoteName));
            if (string.IsNullOrEmpty(name)) return;

            Notes.ActiveBook.dbUpdate(id, DBColumn.NoteName, name);

            if (!attachment)
            {
                SelectedNote.Text = name;
                return;
            }
            ListViewItem item = xAttachments.SelectedItems[0];
            item.Text = name;
            item.ImageKey = IconKey(name);
        }

        /// <summary>
        /// A small dialog asking for a note name; null when cancelled.
        /// </summary>
        private static string AskName(string name)
        {
            using (Form dialog = new Form())
            {
                TextBox box = new TextBox { Text = name, Location = new Point(12, 30), Width = 260 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 62) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 62) };

                dialog.Controls.AddRange(new Control[] { new Label { Text = Lang.EnternoteName, AutoSize = true, Location = new Point(9, 9) }, box, ok, cancel });
                dialog.Text = Notes.AppName;
                dialog.ClientSize = new Size(284, 97);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.MinimizeBox = dialog.MaximizeBox = dialog.ShowInTaskbar = false;
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;

                return dialog.ShowDialog() == DialogResult.OK ? box.Text.Trim() : null;
            }
        }

        /// <summary>
        /// Saves the selected text note's file as a new template named after the note.
        /// </summary>
        private void SaveAsTemplate(object sender, EventArgs e)
        {
            NoteItem note = SelectedNote;
            if (!IsTextNote(note)) return;

            string copy = null;
            try
            {
                string source = note.FilePath;
                if (!File.Exists(source))
                    source = Notes.ActiveBook.dbSelectContentToFile(note.NoteID, DataEncoded.UTF8);

                copy = Path.Combine(Path.GetTempPath(), note.Text.RemoveSpecCharacters() + Path.GetExtension(source));
                File.Copy(source, copy, true);
                Templates.NewTemplateFromFile(copy);

                MessageBox.Show(Lang.TemplateAdded, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch
            {
                MessageBox.Show(Lang.TemplateError, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                try { if (copy != null) File.Delete(copy); }
                catch { }
            }
        }

        private static bool IsTextNote(NoteItem note)
        {
            return note != null && Notes.ActiveBook.dbSelect(note.NoteID, DBColumn.Type).ToNoteType() == NoteType.Text;
        }

        // The tab menu needs a note; saving as a template is offered for text notes only.
        private void xTabsMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = SelectedNote == null;
            xSaveTemplate.Visible = IsTextNote(SelectedNote);
        }

        private void xAttachmentsMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = SelectedAttachmentID == -1;
        }

        #endregion
    }
}
