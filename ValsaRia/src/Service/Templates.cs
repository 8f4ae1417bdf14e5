/*
 * Keeps a folder of document templates under the application directory and presents them in one
 * shared dialog. The static constructor creates the folder if it is missing. Each time the form
 * loads, the list is rebuilt from the files with an allowed extension, using icons taken from the
 * shell association of a temporary empty file. Selecting an item renders an RTF preview into a
 * picture box. Links import, open, delete and rename template files on disk, and each item's Tag
 * holds the file's full path.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValsaRia.Components;
using ValsaRia.Core;

namespace ValsaRia.Service
{
    public partial class Templates : Form
    {
        /// <summary>
        /// All static members share this one instance, so NewTemplateFromFile refreshes the same
        /// list the dialog shows.
        /// </summary>
        internal static Templates dialog = new Templates();
        internal static DirectoryInfo Directory = new DirectoryInfo(Notes.AppDirectory + "\\Templates");

        /// <summary>
        /// Returns the selected template's full path only when the dialog closes with OK and
        /// exactly one item is selected; otherwise it returns null.
        /// </summary>
        internal static string ShowDialogChooseTemplate()
        {
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (dialog.LV.SelectedItems.Count == 1)
                {
                    return dialog.LV.SelectedItems[0].Tag.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Extensions are compared after lowercasing, so "Report.DOCX" is listed.
        /// </summary>
        static string[] permittedExt = { ".docx", ".doc", ".rtf", ".txt" };

        static Templates()
        {
            if (!Directory.Exists)
            {
                Directory.Create();
            }
        }

        public Templates()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            RefreshTemplatesList();
            base.OnLoad(e);
        }

        private void RefreshTemplatesList()
        {

            FileInfo[] flists = Directory.GetFiles();

            LV.Items.Clear();

            foreach (FileInfo f in flists)
            {
                string ext = f.Extension.ToLower();

                if (permittedExt.Contains(ext))
                {
                    // Icons are cached in IL by extension key. The first time an extension is
                    // seen, an empty file named IconFile plus that extension is created, its
                    // associated icon is extracted, and the file is deleted.
                    if (!IL.Images.ContainsKey(ext))
                    {
                        string ifname = NotesViewer.IconFile + ext;
                        File.Create(ifname).Close();
                        IL.Images.Add(ext, System.Drawing.Icon.ExtractAssociatedIcon(ifname));
                        File.Delete(ifname);
                    }

                    // The display text is the name without its extension, and the image key is the
                    // extension that was cached above.
                    ListViewItem Item = new ListViewItem(Path.GetFileNameWithoutExtension(f.FullName), ext);
                    Item.Tag = f.FullName;
                    LV.Items.Add(Item);
                }
            }
        }

        private void LV_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The previous preview is released; each path below replaces or clears it.
            if (pictureBox1.BackgroundImage != null)
                pictureBox1.BackgroundImage.Dispose();

            if (LV.SelectedItems.Count == 0)
            {
                pictureBox1.BackgroundImage = null;
                return;
            }

            try
            {
                string FilePath = LV.SelectedItems[0].Tag.ToString();
                // The preview is read as RTF.
                textControl1.LoadFile(FilePath, RichTextBoxStreamType.RichText);
                // The control is drawn at its full size into a new bitmap that the picture box
                // keeps, which is why the previous background is disposed first.
                Bitmap bm = new Bitmap(textControl1.Width, textControl1.Height);
                textControl1.DrawToBitmap(bm, textControl1.ClientRectangle);
                pictureBox1.BackgroundImage = bm;

                // Clearing after the capture leaves the hidden control empty until the next
                // selection.
                textControl1.Clear();
            }
            catch
            {
                // A file that fails to load shows no preview.
                pictureBox1.BackgroundImage = null;
            }
        }

        /// <summary>
        /// Copies src into the templates folder under a new name and returns the new path. The
        /// counter starts at 2 and rises until no file with that name exists: importing
        /// "Letter.docx" into an empty folder gives "Letter2.docx", and a second import gives
        /// "Letter3.docx". A name that is empty after trimming becomes "New Template". The source
        /// extension is kept, so a file whose extension is not in permittedExt is copied but not
        /// listed.
        /// </summary>
        internal static string NewTemplateFromFile(string src)
        {
            string ext = Path.GetExtension(src).ToLower();
            String flName = Path.GetFileNameWithoutExtension(src).Trim();
            if (flName.Equals(String.Empty))
                flName = "New Template";

            string spath;
            int i = 2;
            do
            {
                spath = Path.Combine(Directory.FullName, flName + i++ + ext);
            }
            while (File.Exists(spath));

            File.Copy(src, spath,true);

            dialog.RefreshTemplatesList();

            return spath;
        }

       

        /// <summary>
        /// Any failure while choosing or copying the file shows a localized error box.
        /// </summary>
        private void ImportTemplate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    NewTemplateFromFile(openFileDialog1.FileName);
                }
            }
            catch
            {
                MessageBox.Show(Globalization.Lang.TemplateError, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void EditTemplate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (LV.SelectedItems.Count == 0)
            {
                return;
            }
            try
            {
                string FilePath = LV.SelectedItems[0].Tag.ToString();
                // Opens the template with the shell's default application for its type, and
                // failures are ignored.
                Process.Start(FilePath);
            }
            catch
            {

            }
        }

        private void DeleteTemplate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (LV.SelectedItems.Count == 0)
            {
                return;
            }
            try
            {

                string FilePath = LV.SelectedItems[0].Tag.ToString();

                // The file is deleted only after the user confirms. The list item is removed after
                // the file, so if the delete throws, the item stays.
                if (MessageBox.Show(Globalization.Lang.DeleteTemplate, Notes.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    File.Delete(FilePath);
                    LV.SelectedItems[0].Remove();
                }
            }
            catch
            {

            }
        }



        /// <summary>
        /// A null Label means the edit ended with no change. Otherwise the file is renamed within
        /// its folder and keeps its extension: "Letter2.docx" edited to "Memo" becomes "Memo.docx",
        /// and the Tag is updated. If the move fails, the edit is cancelled and the old label
        /// stays.
        /// </summary>
        private void LV_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            try
            {
                if (e.Label == null)
                    return;

                string oldPath = LV.Items[e.Item].Tag.ToString();
                string newPath = Path.GetDirectoryName(oldPath)+"\\"+e.Label+Path.GetExtension(oldPath);

                File.Move(oldPath, newPath);
                LV.Items[e.Item].Tag = newPath;
            }
            catch
            {
                e.CancelEdit = true;
            }
        }
    }
}
