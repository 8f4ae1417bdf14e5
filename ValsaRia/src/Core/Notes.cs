/*
 * Keeps notes (text documents, web pages, links and attached files) for Excel cells in a very
 * hidden database sheet inside each workbook, and ties each cell to its notes through a run of
 * "|ID" references in the cell's Excel comment. The static AddIn_ commands return early while
 * Excel is in edit mode and otherwise act on ActiveBook, the instance bound to the active
 * workbook. Each note is one database row with its ID in column A; its content is split into text
 * chunks along that row and, when long, into rows inserted beneath it. While in use, a note is
 * unpacked to a file in AppDirectory, and PackAllTheNotes stores these files back into cells, as
 * BeforeClose does. The static Application, hooked list, dialogs and dbSheet field are shared by
 * every instance; ConvertToNewerVersion moves notes from the older "dbSheet" layout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using ValsaRia.Components;
using ValsaRia.Globalization;
using ValsaRia.Properties;
using ValsaRia.Service;
using Word = Microsoft.Office.Interop.Word;

namespace ValsaRia.Core
{
    internal partial class Notes
    {
        /// <summary>
        /// Name of the very hidden sheet that holds the note database; DatabaseWorksheet looks the
        /// sheet up by this name, or creates it and also writes the name into its cell A1 as a
        /// header.
        /// </summary>
        internal const string DatabaseWorksheetName = "valsaRia3dbSheet";

        /// <summary>
        /// Separator between note IDs in a cell's reference run: splitting "|3|17" with
        /// RemoveEmptyEntries gives "3" and "17".
        /// </summary>
        internal static char[] splitter = new char[] { '|' };

        internal static string AppName;
        /// <summary>
        /// Folder where notes are unpacked to files while in use; each file name comes from the
        /// note's ExtractionName column, so the notes of every workbook share this one folder.
        /// </summary>
        internal static string AppDirectory;
        internal static FolderBrowserDialog FolderBrowserDialog;
        /// <summary>
        /// One dialog instance shared by every command that browses for a file, so whatever Filter
        /// the previous command set stays until the next one changes it.
        /// </summary>
        internal static OpenFileDialog OpenFileDialog;
        /// <summary>
        /// Chooses between the Excel 2003 command bar controls and the ribbon state of later
        /// versions in SheetSelectionChange and AddIn_SearchPane.
        /// </summary>
        internal static ExcelVersion xlVersion;
        /// <summary>
        /// The Excel instance that every static and instance method works against; workbook
        /// lookups, selection and the active cell all come from it.
        /// </summary>
        internal static Microsoft.Office.Interop.Excel.Application Application;
        /// <summary>
        /// Folder read from the registry in the static constructor; the manual and licence files
        /// are opened from it.
        /// </summary>
        internal static string InstallPath;

        /// <summary>
        /// Cached by DatabaseWorksheet on first access, so each instance looks the sheet up, or
        /// creates it, only once.
        /// </summary>
        private Worksheet m_DatabaseWorksheet;

        /// <summary>
        /// Win32 call that sends one synthetic key event to whichever window has focus;
        /// WorkBookCancelEdit uses it to press and release Ctrl+Enter.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void keybd_event(
            byte bVk,       //虚拟键值
            byte bScan,     // 一般为0
            uint dwFlags,   //这里是整数类型 0 为按下，2为释放
            int dwExtraInfo //这里是整数类型 一般情况下设成为 0
            );

        /// <summary>
        /// Win32 call that moves keyboard focus to a window handle; SheetSelectionChange passes
        /// Excel's Hwnd to give focus back after hiding the viewer.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetFocus(int hwnd);

        /// <summary>
        /// Boxed values for COM interop calls, which take optional arguments by ref as object:
        /// Type.Missing leaves an argument at its default, and F passes false to Quit so Word does
        /// not save on quitting.
        /// </summary>
        private static object NO = Type.Missing;
        private static object ZERO = 0;
        private static object T = true;
        private static object F = false;

        #region Static members

        
        internal const string MERGED = "merged.rtf";
        /// <summary>
        /// Values of the PackedState column: UNPACKED means the note's current content is a file in
        /// AppDirectory, PACKED means it lives in the database cells.
        /// </summary>
        internal const string UNPACKED = "unpacked";
        internal const string PACKED = "packed";
        
        private const int maxSearchResultsPerSingleNote = 10;
        private const int maxSearchResultsPerOneSearching = 300;

        /// <summary>
        /// A content chunk is at most 5120 characters of text, or 5120 bytes when a file is stored
        /// as RawBinary; textDataLengthPerSingleCell (32000) is the byte size of a chunk for
        /// InBase64.
        /// </summary>
        private const int binaryDataLengthPerSingleCell = 256 * 20;
        private const int textDataLengthPerSingleCell = 256 * 125;
        /// <summary>
        /// Columns per database row: content wraps to column 1 of the next row after column 200,
        /// which is GR, the last column dbRelayoutForData clears.
        /// </summary>
        private const int dataRowLength = 200;

        #endregion

        #region Private Fields

        /// <summary>
        /// Instances already bound to workbooks; ActiveBook and FindBookByName search it by
        /// workbook equality and call HookBook for a workbook not yet in it.
        /// </summary>
        private static List<Notes> hooked = new List<Notes>();

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before any static member is used, so AppDirectory, the dialogs and InstallPath
        /// are ready for every command.
        /// </summary>
        static Notes()
        {           
            AppName = "ValsaRia 8.0";
            // Example: the per-user roaming ApplicationData folder combined with "ValsaRia 8.0"
            // gives the folder that holds all unpacked note files.
            AppDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);

            FolderBrowserDialog = new FolderBrowserDialog();
            FolderBrowserDialog.ShowNewFolderButton = true;

            OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.Title = AppName;

            string keyName = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Excel\Addins\ValsaRiaAddIn";
            // Registry.GetValue returns the given default, string.Empty, when the value is absent
            // but null when the key itself is absent; the manual and licence paths are built from
            // the result either way.
            InstallPath = (string)Registry.GetValue(keyName, "InstallPath", string.Empty);
        }

        private Notes(Workbook workBook)
        {
            // Only binds the workbook; the database sheet is looked up or created lazily by
            // DatabaseWorksheet on first access.
            ExcelWorkbook = workBook;
        }

        #endregion

        #region Static Methods

        internal static void Deinitialize()
        {
            try
            {
                // Saves user settings such as the viewer pane visibility; a failure is ignored so
                // shutdown carries on.
                Settings.Default.Save();
            }
            catch
            {
            }
        }


        private static void Application_WorkbookOpen(Workbook Wb)
        {
            // Binds each workbook to an instance through HookBook as soon as Excel reports it
            // opened.
            HookBook(Wb);
        }

        private static void contextMenu_AddWebPage_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Context menu handler that runs the same edit-mode check and command as the
            // ribbon-level AddIn_AddWebPage; Ctrl and CancelDefault are not used.
            AddIn_AddWebPage();
        }

        private static void contextMenu_AddTextNote_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Context menu handler for AddIn_AddTextNote; the button and CancelDefault arguments
            // are not used.
            AddIn_AddTextNote();
        }

        static bool IsBookOldVersion(Workbook wb)
        {
            try
            {
                // Detects the older layout by a sheet named "dbSheet"; on success that sheet is
                // also left in the static dbSheet field, and a lookup that throws counts as not
                // old.
                return (dbSheet = wb.Sheets["dbSheet"] as Worksheet) != null;
            }
            catch
            {
                return false;
            }
        }

        static void ConvertToNewerVersion(Notes active)
        {
            // Copies every note row of the old "dbSheet" into the current database, keeping each
            // old row number as the note's ID so existing "|n" cell references still resolve;
            // afterwards the old sheet is emptied, shown and renamed. Screen updating is off for
            // the run and turned back on in finally, even when no old sheet is found.
            Application.ScreenUpdating = false;
            dbSheet = null;
            Worksheet ws = null;
            try
            {
                ws = active.ExcelWorkbook.ActiveSheet as Worksheet;
                dbSheet = active.ExcelWorkbook.Sheets["dbSheet"] as Worksheet;

                Application._wait(true);

                if (dbSheet == null)
                    return;

                Range c1 = dbSheet.get_Range("A:A", NO);
                // The first empty cell of column A after A1 ends the old rows: with rows 1 to 40
                // filled, row_count is 41.
                Range c2 = c1.Find(string.Empty, NO, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
                int row_count = c2.Row;
                int i = 0;

                // The post-increment makes the first pass use row 1, and each later pass the next
                // row.
                while (i++ <= row_count)
                {
                    try
                    {
                        string s = dbSheet.get_Range("A" + i, NO).Value2.TryToString();

                        // Note type obtaining
                        NoteType type = NoteType.None;

                        // Maps the old type tags to note types; a row with any other tag, an empty
                        // one included, is skipped by the default branch.
                        switch (s)
                        {
                            case "rtf":
                                type = NoteType.Text;
                                break;
                            case "mht":
                                type = NoteType.WebArchive;
                                break;
                            case "web":
                                type = NoteType.WebLink;
                                break;
                            case "lnk":
                                type = NoteType.Link;
                                break;
                            case "file":
                            case "doc":
                                type = NoteType.File;
                                break;
                            default:
                                continue;
                        }

                        if (type == NoteType.None) continue;

                        // Setup new database row
                        active.dbUpdate(active.dbInsert(type), DBColumn.ID, i.ToString());

                        // Note name migration
                        string name = dbSheet.get_Range("B" + i, NO).Value2.TryToString();

                        // Appending DOC extension while types mixed
                        if (s == "doc")
                            name = (name == "" ? "Word Document.doc" : name + ".doc");

                        // The row made above had its new ID overwritten by i, the old row number,
                        // so from here on the note is addressed as i; a "doc" row's name has
                        // gained ".doc", or is "Word Document.doc" when it was empty.
                        active.dbUpdate(i, DBColumn.NoteName, name);

                        // Links keep only their target text from column C; every other type has
                        // content chunks from column D onward, copied as they are and marked
                        // PACKED so they are unpacked from cells on first use.
                        if (type == NoteType.WebLink || type == NoteType.Link)
                        {
                            active.dbUpdate(i, DBColumn.DataContent, dbSheet.get_Range("C" + i, NO).Value2.TryToString());
                        }
                        else
                        {
                            // getOldData is lazy and dbUpdateContent enumerates it twice, once to
                            // count and once to write, so the old cells are read twice.
                            active.dbUpdateContent(i, getOldData(i, dbSheet));
                            active.dbUpdate(i, DBColumn.PackedState, PACKED);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
                Application.ScreenUpdating = true;
                // Runs even when the loop stops part way: the old sheet is made visible, the sheet
                // that was active is selected again, the old data cleared and the sheet renamed,
                // so IsBookOldVersion no longer finds a "dbSheet".
                if (dbSheet != null)
                {
                    dbSheet.Visible = XlSheetVisibility.xlSheetVisible;
                    ws.Select(NO);
                    dbSheet.get_Range("A1:IV1000", NO).Clear();       // Empty db data clean
                    dbSheet.Name = Lang.Empty;                        // Rename empty entire db sheet
                }
            }
        }

        static private IEnumerable<string> getOldData(int noteID, Worksheet dbSheet)
        {
            // Yields the old row's chunks from column D (4) rightward, stopping at the first empty
            // cell: with D, E and F filled and G empty it yields three strings.
            int column = 4;
            while ((dbSheet.Cells[noteID, column] as Range).Value2 != null)
            {
                yield return (dbSheet.Cells[noteID, column++] as Range).Value2.ToString();
            }
        }

        /// <summary>
        /// PostMessage(ae.Hwnd,0x102,13,0)。 或者 keybd_event API
        /// </summary>
        private static void WorkBookCancelEdit()
        {
            // Presses Ctrl (0x11) then Enter (0x0D) and releases them in reverse order; flag 0x1
            // marks an extended key and 0x2 a key release.
            keybd_event(0x11, 0x1d, 0x1, 0); //按Ctrl键
            keybd_event(0x0d, 0x1c, 0x1, 0); /*按回车键*/
            keybd_event(0x0d, 0x1c, 0x2 /*KEYEVENTF_KEYUP*/ | 0x1, 0); //释放按键
            keybd_event(0x11, 0x1d, 0x2 | 0x1, 0); //释放Ctrl键
        }

        /// <summary>
        /// Adds the in notes pane visibility switch.
        /// </summary>
        internal static void AddIn_NotesPaneVisibilitySwitch()
        {
            // SheetSelectionChange reads the toggle's new state itself, stores it in settings and
            // shows or hides the viewer to match; both arguments are ignored there.
            SheetSelectionChange(null, null);
        }

        internal static void AddIn_AddTextNote()
        {
            // Like every command below that changes notes, this does nothing while
            // Application.IsEditMode() reports true, then acts on the active workbook's instance.
            if (Application.IsEditMode()) return;

            ActiveBook.AddTextNote(string.Empty, false);
        }

        internal static void AddIn_AddTextNoteFromTemplate()
        {
            if (Application.IsEditMode()) return;

            string path = ValsaRia.Service.Templates.ShowDialogChooseTemplate();
            // A null path means the template dialog was cancelled; otherwise the chosen template
            // file becomes the new note's starting content.
            if (path == null) return;

            ActiveBook.AddTextNote(path, true);
        }

        internal static void AddIn_AddWebPage()
        {
            if (Application.IsEditMode()) return;

            ActiveBook.AddWebPage();
        }


        internal static void AddIn_AttachFile()
        {
            if (Application.IsEditMode()) return;

            // Any file type may be attached; AddFileNote copies the chosen file into AppDirectory,
            // while AddIn_AttachLink below stores only a path to it.
            OpenFileDialog.Filter = "*.*|*.*";

            if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                ActiveBook.AddFileNote(OpenFileDialog.FileName);
        }

        internal static void AddIn_AttachLink()
        {
            if (Application.IsEditMode()) return;

            OpenFileDialog.Filter = "*.*|*.*";
            if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                ActiveBook.AddLinkNote(OpenFileDialog.FileName);
        }

        internal static void AddIn_FromComments()
        {
            // Turns the free text of the selected cells' Excel comments into text notes.
            if (Application.IsEditMode()) return;

            ActiveBook.AddTextNoteFromComments();
        }

        internal static void AddIn_ToComments()
        {
            // Prepends the text of the note selected in the viewer to the active cell's comment.
            if (Application.IsEditMode()) return;

            ActiveBook.AddCommentFromTextNote();
        }

        internal static void AddIn_FromCells()
        {
            // Makes a text note from each non-empty value in the selection.
            if (Application.IsEditMode()) return;

            ActiveBook.AddTextNoteFromCellContents();
        }

        internal static void AddIn_ToCells()
        {
            // Writes the selected text note's text into the active cell.
            if (Application.IsEditMode()) return;

            ActiveBook.AddCellContentFromTextNote();
        }

        internal static void AddIn_FromFiles()
        {
            if (Application.IsEditMode()) return;

            // Only these four Word-readable extensions are offered; AddTextNote converts the
            // chosen file to a Word document under the note's extraction name.
            OpenFileDialog.Filter = "(*.docx; *.doc; *.txt; *.rtf)|*.docx;*.doc;*.txt;*.rtf";
            if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                ActiveBook.AddTextNote(OpenFileDialog.FileName, true);
        }

        internal static void AddIn_ToFiles()
        {
            if (Application.IsEditMode()) return;

            // Writes the notes of every selected cell into the chosen folder.
            if (FolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                ActiveBook.ExportAsFiles(FolderBrowserDialog.SelectedPath);
        }

        internal static void AddIn_SearchPane()
        {
            if (Application.IsEditMode()) return;

            // Excel 2003 uses the command bar pane object and later versions the task pane one;
            // each call flips the pane's current visibility.
            if (xlVersion == ExcelVersion.MicrosoftExcel2003)
                CTPFactory.SearchPane2003.Visible = !CTPFactory.SearchPane2003.Visible;
            else
                CTPFactory.SearchPane2007.Visible = !CTPFactory.SearchPane2007.Visible;
        }


        internal static void AddIn_DeleteNote()
        {
            if (Application.IsEditMode()) return;

            // Both delete commands ask first; the flag passed to DeleteNote picks the viewer's
            // selected note here and its selected attachment in AddIn_DeleteAttachment.
            if (MessageBox.Show(Lang.DeletingPrompt, AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                ActiveBook.DeleteNote(false);
        }

        internal static void AddIn_DeleteAttachment()
        {
            if (Application.IsEditMode()) return;

            if (MessageBox.Show(Lang.DeletingPrompt, AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                ActiveBook.DeleteNote(true);
        }


        /// <summary>
        /// Adds the in rename note.
        /// </summary>
        internal static void AddIn_RenameNote()
        {
            if (Application.IsEditMode()) return;

            // The viewer's rename handler is called directly, with no sender or event arguments.
            NotesViewer.x.RenameNote(null, null);
        }

        /// <summary>
        /// Copy and Paste
        /// </summary>
        internal static void AddIn_CopyNotes()
        {
            if (Application.IsEditMode()) return;

            // Copy records only cell values and note IDs; Paste copies the note content from the
            // source workbook later.
            ActiveBook.Copy();
        }

        /// <summary>
        /// Adds the in paste notes.
        /// </summary>
        internal static void AddIn_PasteNotes()
        {
            if (Application.IsEditMode()) return;

            ActiveBook.Paste();
        }

        internal static void AddIn_ExportToWord()
        {
            if (Application.IsEditMode()) return;

            // Gathers the text notes of the selected cells into one new Word document.
            ActiveBook.MergeToMicrosoftWord();
        }

        /// <summary>
        /// Adds the in directory index.
        /// </summary>
        internal static void AddIn_DirectoryIndex()
        {
            if (Application.IsEditMode()) return;

            // Lists the chosen folder tree into the active sheet from the active cell downward.
            if (FolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                ActiveBook.DirectoryTree(FolderBrowserDialog.SelectedPath);
        }

        /// <summary>
        /// Adds the in launch settings.
        /// </summary>
        internal static void AddIn_LaunchSettings()
        {
            GlobalSettings.x.ShowDialog();
        }

        /// <summary>
        /// Adds the in launch manual.
        /// </summary>
        internal static void AddIn_LaunchManual()
        {
            try
            {
                string fileName = InstallPath + "\\" + Lang.ManualFile;
                // Process.Start opens the file with its associated program; any failure, such as a
                // missing file, is swallowed.
                Process.Start(fileName);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Adds the in launch about dialog.
        /// </summary>
        internal static void AddIn_LaunchAboutDialog()
        {
            About.x.ShowDialog();
        }

        internal static void AddIn_LaunchLicense()
        {
            try
            {
                Process.Start(InstallPath + "\\" + Lang.LicenseFile);
            }
            catch
            {

            }
        }

        #endregion

        #region Non-Static Methods

        internal Workbook ExcelWorkbook;

        #region Misc Methods

        private static void SheetSelectionChange(object Sh, Range Target)
        {
            // Refreshes the notes viewer for the active cell; Sh and Target are ignored, so the
            // method serves both as a selection handler and as a plain refresh called with nulls.
            // The pane button's state is written to settings on every call.
            bool visibility = Settings.Default.ViewerPaneVisibility = (xlVersion == ExcelVersion.MicrosoftExcel2007andHigher ?
                NotesRibbon.NotesPaneButtonPressed :
                (NotesCommandBar.NotesPaneButton2003.State == Microsoft.Office.Core.MsoButtonState.msoButtonDown));

            bool isFixed = (xlVersion == ExcelVersion.MicrosoftExcel2007andHigher ?
                NotesRibbon.FixedButtonPressed :
                (NotesCommandBar.FixPaneButton2003.State == Microsoft.Office.Core.MsoButtonState.msoButtonDown));

            if (visibility)
            {
                // A fixed pane keeps showing its current notes while the selection moves.
                if (isFixed) return;

                string comment = ActiveBook.ActiveCellComment;

                // A cell without references empties and hides the viewer, and focus goes back to
                // Excel's main window.
                if (comment == string.Empty)
                {
                    NotesViewer.x.UnloadAllAndHide();
                    SetFocus(Application.Hwnd);
                    return;
                }

                NotesViewer.x.UnloadAllAndNotHide();
                // Example: the run "|3|17" opens notes 3 and 17, and the pane is titled with the
                // cell address.
                NotesViewer.x.OpenNotes(comment.Split(splitter, StringSplitOptions.RemoveEmptyEntries));
                NotesViewer.x.xTitle.Text = ActiveCell.getAddress();
            }
            else
            {
                NotesViewer.x.UnloadAllAndHide();
            }
        }

        static void BeforeClose(ref bool Cancel)
        {
            Notes active = ActiveBook;
            Workbook wb = active.ExcelWorkbook;

            // Saved is read before packing because packing writes cells and marks the workbook
            // changed. A workbook that had no unsaved changes is saved again so the packed content
            // is stored; one with changes is left to Excel's own save handling. Cancel is not
            // used.
            bool savedValue = wb.Saved;

            // The viewer is emptied before the unpacked files are read back into cells.
            NotesViewer.x.UnloadAllAndHide();            
            active.PackAllTheNotes();

            if (savedValue) wb.Save();
        }

        #endregion

        #region Properties

        internal static Notes ActiveBook
        {
            get
            {
                // Matches the active workbook against hooked by object equality and hooks it when
                // no instance exists yet.
                Workbook wb = Application.ActiveWorkbook;
                var notes = hooked.Find((x) => object.Equals(wb, x.ExcelWorkbook));
                return notes ?? HookBook(wb);
            }
        }

        internal static Notes FindBookByName(string BookName)
        {
            try
            {
                // An unknown name makes Workbooks[] throw, which gives null.
                Workbook wb = Application.Workbooks[BookName];
                var notes = hooked.Find((x) => object.Equals(wb, x.ExcelWorkbook));
                return notes ?? HookBook(wb);
            }
            catch
            {
                return null;
            }
        }

        internal Range FindCellWithNote(int NoteID)
        {
            // Searches each sheet of the active workbook, which need not be this instance's, and
            // returns the first cell whose references hold the ID; any failure gives null.
            try
            {
                Workbook wb = ActiveBook.ExcelWorkbook;
                foreach (Worksheet ws in wb.Worksheets)
                {
                    Range r = FindCellWithNote(ws, NoteID);
                    if (r != null) return r;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The sheet's cell whose note references hold the ID, or null. Find's "|1" also matches
        /// "|12", so the matches are looked at in turn until the search comes round.
        /// </summary>
        Range FindCellWithNote(Worksheet ws, int NoteID)
        {
            Range first = ws.Cells.Find("|" + NoteID, NO, XlFindLookIn.xlComments, XlLookAt.xlPart, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false), r = first;
            while (r != null && !getCellComment(r).Split(splitter).Contains(NoteID.ToString()))
            {
                r = ws.Cells.Find("|" + NoteID, r, XlFindLookIn.xlComments, XlLookAt.xlPart, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
                // Coming back to the first match's address means no cell has the exact ID; without
                // this check Find would cycle over the same partial matches. Example: only "|12"
                // exists and the ID is 1, so the search wraps and yields null.
                if (r.get_Address() == first.get_Address()) r = null;
            }
            return r;
        }


        internal static Range ActiveCell
        {
            get { return Application.ActiveCell; }
        }

        internal string getCellComment(Range cell)
        {
            // Returns only the first run of "|digits" groups in the cell's comment, so free text
            // around it is ignored: "Budget |3|17 ok" gives "|3|17". No comment, no run or any COM
            // error gives an empty string.
            try
            {
                Microsoft.Office.Interop.Excel.Comment activeCellComment = cell.Comment;
                if (activeCellComment == null)
                {
                    return string.Empty;
                }


                string comText = activeCellComment.Text(NO, NO, NO);
                Regex regex = new Regex("([|][\\d]+)+", RegexOptions.Multiline);
                Match match = regex.Match(comText);
                if (match.Success)
                    return match.Value;
            }
            catch
            {
            }

            return string.Empty;
        }

        void setCellComment(Range cell, string value) 
        {
            // Replaces the first reference run in the cell's comment with value, keeping the rest
            // of the text, and appends value when there is no run: "Budget |3" with "|3|9" becomes
            // "Budget |3|9". An empty value on a cell with no comment adds nothing.
            Microsoft.Office.Interop.Excel.Comment activeCellComment = cell.Comment;

            if (activeCellComment == null)
            {
                if (value != string.Empty)
                    cell.AddComment(value);
            }
            else
            {
                string comText = activeCellComment.Text(NO, NO, NO);
                Regex regex = new Regex("([|][\\d]+)+");
                Match match = regex.Match(comText);
                if (match.Success)
                {
                    // Trim removes whitespace left around the taken-out run, so a comment that
                    // held only references becomes empty and is deleted below.
                    comText = comText.Remove(match.Index, match.Length).Insert(match.Index, value).Trim();
                }
                else
                    comText += value;

                if (comText == string.Empty)
                    activeCellComment.Delete();
                else
                    activeCellComment.Text(comText, NO, NO);
            }
        }

        internal string ActiveCellComment
        {
            // Reading gives just the reference run, so ActiveCellComment += "|" + id turns "|3"
            // into "|3|9" and the setter puts that in place of the old run.
            get { return getCellComment(ActiveCell); }
            set { setCellComment(ActiveCell, value); }
        }


        #endregion

        #region Database Stuff

        Worksheet DatabaseWorksheet
        {
            get
            {
                // Finds the database sheet by name, or builds it when the lookup throws: A1 gets
                // the sheet name, and B1 and C1 get formulas over column A (C[-1] from B and C[-2]
                // from C) whose results FreeID reads. The finally sets the sheet very hidden,
                // which the Excel UI cannot undo, whichever path filled the cache.
                if (m_DatabaseWorksheet == null)
                {
                    try
                    {
                        m_DatabaseWorksheet = ExcelWorkbook.Worksheets[DatabaseWorksheetName] as Worksheet;
                    }
                    catch
                    {
                        Application.ScreenUpdating = false;
                        m_DatabaseWorksheet = ExcelWorkbook.Sheets.Add(NO, NO, NO, XlSheetType.xlWorksheet) as Worksheet;
                        m_DatabaseWorksheet.Name = DatabaseWorksheetName;

                        Range r = m_DatabaseWorksheet.Cells[1, 1] as Range;
                        r.FormulaR1C1 = DatabaseWorksheetName;

                        r = m_DatabaseWorksheet.Cells[1, 2] as Range;
                        r.FormulaR1C1 = "=MAX(C[-1])";

                        r = m_DatabaseWorksheet.Cells[1, 3] as Range;
                        r.FormulaR1C1 = "=МАКС(C[-2])";
                    }
                    finally
                    {
                        Application.ScreenUpdating = true;
                        m_DatabaseWorksheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                    }
                }

                return m_DatabaseWorksheet;
            }
        }

        int FreeRow
        {
            get
            {
                // Gives the first empty cell of column A after the header; note rows and written
                // continuation rows, which carry a chunk in column 1, are passed over. Example:
                // header plus notes in rows 2 to 4 gives row 5.
                Range c1 = DatabaseWorksheet.get_Range("A:A", NO);
                Range c2 = c1.Find(string.Empty, NO, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
                int row_number = c2.Row;

                // While not activated, a free row beyond 16 (15 notes below the header row) blocks
                // the insert, and -1 is returned so that dbInsert fails.
                if (Settings.Default.NotActivated && row_number > 16)
                {
                    if (MessageBox.Show(Lang.NotesLimit, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        About.x.ShowDialog();

                    return -1;
                }

                return row_number;
            }
        }

        int FreeID
        {
            get
            {
                Range c1 = DatabaseWorksheet.Cells[1, 2] as Range;
                Range c2 = DatabaseWorksheet.Cells[1, 3] as Range;

                // The next ID is the maximum of column A plus one: IDs 3, 9 and 4 give 10. B1's
                // result is used when non-negative, otherwise C1's; deleting the note with the top
                // ID lets that ID be handed out again.
                int id1 = c1.Value2.ToInteger();
                int id2 = c2.Value2.ToInteger();
                
                int id = (id1 >= 0 ? id1 : id2);

                return id + 1;
            }
        }

        /// <summary>
        /// Shared across every instance: migration keeps the old sheet here, and content reads
        /// point it at the calling instance's database sheet before walking chunks.
        /// </summary>
        internal static Worksheet dbSheet;

        int GetRowByID(int NoteID)
        {
            try
            {
                // Whole-cell match on column A, so ID 1 does not match 12; when Find returns null
                // the Row access throws and the result is -1, which makes later Cells[-1, …] calls
                // throw into their callers' catch blocks.
                Range c1 = DatabaseWorksheet.get_Range("A:A", NO);
                Range c2 = c1.Find(NoteID.ToString(), NO, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);

                return c2.Row;
            }
            catch
            {
                return -1;
            }
        }

        internal int dbInsert(NoteType type)
        {
            // Claims the free row by writing the new ID and type there; -1 from FreeRow, as when
            // the unactivated limit is reached, means nothing was written, and callers stop on it.
            int row = FreeRow; int id = FreeID;

            if (id < 0 || row < 0) return -1;

            ((DatabaseWorksheet.Cells[row, DBColumn.ID] as Range)).Value2 = id;
            ((DatabaseWorksheet.Cells[row, DBColumn.Type] as Range)).Value2 = (byte)type;

            return id;
        }

        internal string dbSelect(int NoteID, DBColumn column)
        {
            // Reads one column of the note's row; any failure, an unknown ID included, gives an
            // empty string.
            try
            {
                switch (column)
                {
                    case DBColumn.ID:
                    case DBColumn.Type:
                    case DBColumn.NoteName:
                    case DBColumn.OleIndex:
                        return ((DatabaseWorksheet.Cells[GetRowByID(NoteID), column] as Range)).Value2.TryToString();

                    case DBColumn.PackedState:
                        var d = ((DatabaseWorksheet.Cells[GetRowByID(NoteID), column] as Range)).Value2.TryToString();
                        string fileName = Path.Combine(AppDirectory, dbSelect(NoteID, DBColumn.ExtractionName));
                        // The file in AppDirectory takes precedence: a note stored as packed whose
                        // extracted file exists is switched to UNPACKED, so the edits in that file
                        // are what PackAllTheNotes stores next.
                        if (d == PACKED && File.Exists(fileName))
                        {
                            dbUpdate(NoteID, DBColumn.PackedState, d = UNPACKED);
                        }
                        return d;

                    case DBColumn.DataLength:
                        int length = ((DatabaseWorksheet.Cells[GetRowByID(NoteID), column] as Range)).Value2.ToInteger();
                        return length.ToString();

                    case DBColumn.ExtractionName:
                        var s = ((DatabaseWorksheet.Cells[GetRowByID(NoteID), column] as Range)).Value2;

                        // A stored name is kept only when it is a plain file name, so Path.Combine
                        // with AppDirectory yields a file directly inside that folder; otherwise a
                        // new name is made.
                        if (s != null && !IsPlainFileName(s.ToString()))
                            s = null;

                        if (s == null)
                        {
                            // New names are a GUID plus an extension by type: a text note gets
                            // ".doc", the web kinds ".mht", a File note its NoteName's extension,
                            // and other types none. The name is stored, so later calls return the
                            // same one.
                            var t = dbSelect(NoteID, DBColumn.Type).ToNoteType();
                            s = Guid.NewGuid().ToString();

                            switch (t)
                            {
                                case NoteType.Text:
                                    s = (string)s + ".doc";
                                    break;
                                case NoteType.Web:
                                case NoteType.WebLink:
                                case NoteType.WebArchive:
                                    s = (string)s + ".mht";
                                    break;
                                case NoteType.File:
                                    s = (string)s + Path.GetExtension(dbSelect(NoteID, DBColumn.NoteName));
                                    break;
                            }

                            dbUpdate(NoteID, DBColumn.ExtractionName, s);
                        }

                        return s.ToString();

                    case DBColumn.DataContent:
                    default:
                        StringBuilder sb = new StringBuilder();
                        // Joins DataLength chunks starting at the DataContent column and wrapping
                        // to column 1 of the next row after column 200. Excel drops the leading
                        // apostrophe written with each chunk, so each cell gives back exactly its
                        // chunk.
                        int displayLength = dbSelect(NoteID, DBColumn.DataLength).ToInteger();
                        int column1 = (int)DBColumn.DataContent;
                        int row = GetRowByID(NoteID);
                        dbSheet = DatabaseWorksheet;

                        while (displayLength > 0)
                        {
                            sb.Append((dbSheet.Cells[row, column1++] as Range).Value2.ToString());
                            if (column1 > dataRowLength)
                            {
                                column1 = 1;
                                row++;
                            }
                            displayLength--;
                        }

                        return sb.ToString();
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        private static bool IsPlainFileName(string name)
        {
            // Rejects empty names, names with characters invalid in a file name (path separators
            // and the drive colon among them), and the "." and ".." entries.
            return name.Length > 0
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "."
                && name != "..";
        }

        IEnumerable<string> dbSelectContent(int NoteID)
        {
            // Lazy form of the DataContent read, one chunk per item; nothing is read until
            // enumeration, and each enumeration walks the cells again.
            int displayLength = dbSelect(NoteID, DBColumn.DataLength).ToInteger();
            int column = (int)DBColumn.DataContent;
            int row = GetRowByID(NoteID);
            dbSheet = DatabaseWorksheet;

            while (displayLength > 0)
            {
                yield return ((dbSheet.Cells[row, column++] as Range).Value2).ToString();
                if (column > dataRowLength)
                {
                    column = 1;
                    row++;
                }
                displayLength--;
            }
        }

        internal void dbSelectContentToFile(int NoteID, string DestinationFilePath, DataEncoded Base64Encode)
        {
            // Writes a note's content to DestinationFilePath. A packed note is rebuilt from its
            // cells, decoding each chunk from Base64 or through Encoding.Default as asked; an
            // unpacked note is copied from its file in AppDirectory. Errors in the packed path
            // show a message box, while a failing copy throws to the caller.
            string state = dbSelect(NoteID, DBColumn.PackedState);

            if (state == PACKED)
            {
                try
                {
                    if (Base64Encode == DataEncoded.InBase64)
                    {
                        bool rtf = DestinationFilePath.EndsWith("rtf", StringComparison.InvariantCultureIgnoreCase);

                        bool firstAreRtfHeader = false;
                        int index = 0;
                        using (FileStream fs = new FileStream(DestinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (BinaryWriter bw = new BinaryWriter(fs, Encoding.Default))
                            {
                                foreach (var x in dbSelectContent(NoteID))                                
                                {
                                    // An RTF target whose first chunk begins with "{\rtf" holds
                                    // plain RTF text rather than Base64, so decoding stops and the
                                    // file is written again below with the chunks as text.
                                    if (rtf && index == 0 && x.StartsWith("{\\rtf", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        firstAreRtfHeader = true;
                                        break;
                                    }
                                    bw.Write(Convert.FromBase64String(x));
                                    index++;
                                }
                                bw.Close();
                            }
                        }

                        if (rtf)
                        {
                            if (firstAreRtfHeader)
                            {
                                using (FileStream fs = new FileStream(DestinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    using (StreamWriter sw = new StreamWriter(fs))
                                    {
                                        foreach (var x in dbSelectContent(NoteID))
                                        {
                                            sw.Write(x);
                                        }
                                        sw.Close();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The chunks were read through Encoding.Default, so they go back through it
                        // to give the stored bytes.
                        using (FileStream fs = new FileStream(DestinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (BinaryWriter bw = new BinaryWriter(fs, Encoding.Default))
                            {
                                foreach (var x in dbSelectContent(NoteID))
                                {
                                    bw.Write(Encoding.Default.GetBytes(x));
                                }
                                bw.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                string internalName = Path.Combine(AppDirectory, dbSelect(NoteID, DBColumn.ExtractionName));
                // When the destination is the note's own extracted file there is nothing to copy.
                if (internalName != DestinationFilePath)
                    File.Copy(internalName, DestinationFilePath, true);
            }
        }

        internal string dbSelectContentToFile(int NoteID, DataEncoded Base64Encode)
        {
            // Unpacks a note to its file in AppDirectory, marks it UNPACKED and returns that path;
            // for a note already unpacked the copy is skipped since both paths are the same.
            string destinationPath = Path.Combine(AppDirectory, dbSelect(NoteID, DBColumn.ExtractionName));
            dbSelectContentToFile(NoteID, destinationPath, Base64Encode);
            dbUpdate(NoteID, DBColumn.PackedState, UNPACKED);
            return destinationPath;
        }

        internal void dbUpdate(int NoteID, DBColumn column, object value)
        {
            // Simple columns are written into the note's row. DataContent text is split into
            // 5120-character chunks: DataLength becomes the chunk count, rows are laid out, and
            // full chunks then a last partial chunk are written. Example: 12000 characters give 3
            // chunks, two full and one of 1760.
            switch (column)
            {
                case DBColumn.ID:
                case DBColumn.Type:
                case DBColumn.NoteName:
                case DBColumn.PackedState:
                case DBColumn.ExtractionName:
                case DBColumn.OleIndex:
                case DBColumn.DataLength:
                    ((DatabaseWorksheet.Cells[GetRowByID(NoteID), column] as Range)).Value2 = value;
                    break;

                case DBColumn.DataContent:
                    string content = value.ToString();
                    // Ceiling division: 10240 characters give exactly 2 chunks and no partial one,
                    // and an empty text gives 0, so nothing is written.
                    int newDataLength = (int)Math.Ceiling((content.Length) / (double)binaryDataLengthPerSingleCell);

                    int startRow = dbRelayoutForData(NoteID, newDataLength);
                    int startColumn = (int)DBColumn.DataContent;

                    Worksheet dbSheet = DatabaseWorksheet;

                    int fullChunks = content.Length / binaryDataLengthPerSingleCell;
                    int startIndex = 0;
                    int chunk = 0;
                    // Each chunk goes in after a ' so that Excel keeps it as text, not as a number
                    // or a formula.
                    while (chunk < fullChunks)
                    {
                        ((dbSheet.Cells[startRow, startColumn++] as Range)).Value2 =
                            "'" + content.Substring(startIndex, binaryDataLengthPerSingleCell);
                        if (startColumn > dataRowLength)
                        {
                            startColumn = 1;
                            startRow++;
                        }
                        chunk++;
                        startIndex += binaryDataLengthPerSingleCell;
                    }

                    // A whole last chunk leaves no rest: writing "" could empty the next note's ID.
                    if (startIndex < content.Length)
                        ((dbSheet.Cells[startRow, startColumn] as Range)).Value2 =
                            "'" + content.Substring(startIndex);
                    break;
            }
        }


        internal void dbUpdateContent(int NoteID, IEnumerable<string> Value)
        {
            // Stores chunks that are already in cell form, as when copying from another note or
            // from the old layout. Value is enumerated twice, by Count() and by foreach, so a lazy
            // source such as dbSelectContent is read twice.
            int startRow = dbRelayoutForData(NoteID, Value.Count());
            int startColumn = (int)DBColumn.DataContent;
            Worksheet ws = DatabaseWorksheet;

            foreach (var x in Value)
            {
                ((ws.Cells[startRow, startColumn++] as Range)).Value2 = "'" + x;
                if (startColumn > dataRowLength)
                {
                    startColumn = 1;
                    startRow++;
                }
            }
        }

        internal void dbUpdateContent(int NoteID, string FilePath, DataEncoded Base64Encode)
        {
            // Reads the file in chunkSize blocks and writes one cell per block, Base64 text for
            // InBase64 or the bytes mapped through Encoding.Default for RawBinary. Example: a
            // 12000-byte file as RawBinary gives ceil(12000 / 5120) = 3 cells. Errors are
            // swallowed, leaving what was written so far.
            try
            {
                FileInfo fi = new FileInfo(FilePath);
                // chunkSize is in bytes: 5120 for RawBinary and 32000 for InBase64. Note that
                // RawBinary text is written through Encoding.Default, not Base64.
                int chunkSize = Base64Encode == DataEncoded.RawBinary ? binaryDataLengthPerSingleCell : textDataLengthPerSingleCell;
                int newDataLength = (int)Math.Ceiling(fi.Length / (double)chunkSize);
                int startRow = dbRelayoutForData(NoteID, newDataLength);

                using (FileStream fs = fi.OpenRead())
                {
                    Worksheet ws = DatabaseWorksheet;
                    byte[] t = new byte[chunkSize];
                    int currentColumn = (int)DBColumn.DataContent;
                    int l;

                    // The last read may be short; only its l bytes are converted.
                    while ((l = fs.Read(t, 0, chunkSize)) > 0)
                    {
                        ((ws.Cells[startRow, currentColumn++] as Range)).Value2 = "'" +
                            (Base64Encode == DataEncoded.InBase64 ?
                            Convert.ToBase64String(t, 0, l) :
                            Encoding.Default.GetString(t, 0, l));

                        if (currentColumn > dataRowLength)
                        {
                            currentColumn = 1;
                            startRow++;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        void dbDelete(int NoteID)
        {
            // Removes the extracted file when the note is unpacked, then deletes the note's row
            // together with its continuation rows; the state, name and length are read first
            // because each read needs the row.
            if (dbSelect(NoteID, DBColumn.PackedState) == UNPACKED)
            {
                string tempFile = Path.Combine(AppDirectory, dbSelect(NoteID, DBColumn.ExtractionName));
                try
                {
                    File.Delete(tempFile);
                }
                catch
                {
                }
            }

            int row = GetRowByID(NoteID);
            int length = dbSelect(NoteID, DBColumn.DataLength).ToInteger();
            // Example: 500 chunks use 1 + ceil(307 / 200) = 3 rows; 193 chunks or fewer give a
            // value in (-1, 0], whose ceiling is 0, so only the note's own row goes.
            int extraRows = (int)Math.Ceiling((length - 193) / (double)dataRowLength);

            ((DatabaseWorksheet.Rows[(row) + ":" + (row + extraRows), NO] as Range)).Delete(NO);
        }

        int dbRelayoutForData(int NoteID, int NewDataLength)
        {
            // Prepares the note's row for NewDataLength chunks and returns the row to write from.
            // The first row holds 193 chunks, columns H (8) to GR (200); each 200 more need a
            // continuation row inserted beneath, pushing later notes down. Old chunks are cleared
            // and old continuation rows deleted first, using the stored DataLength.
            int startRow = GetRowByID(NoteID);
            object firstCell = "H" + startRow;
            object lastCell = "GR" + startRow;

            DatabaseWorksheet.get_Range(firstCell, lastCell).Clear();
            int length = dbSelect(NoteID, DBColumn.DataLength).ToInteger();
            if (length > 193)
            {
                // Example: 500 old chunks occupy ceil(307 / 200) = 2 continuation rows, which are
                // deleted here.
                int rows = (int)Math.Ceiling((length - 193) / (double)dataRowLength);
                ((DatabaseWorksheet.Rows[(startRow + 1) + ":" + (startRow + rows), NO]
                    as Range)).Delete(NO);
            }
            // The new length is stored before rows are inserted; the next dbRelayoutForData or
            // dbDelete relies on it to know how many rows to remove.
            dbUpdate(NoteID, DBColumn.DataLength, NewDataLength.ToString());
            if (NewDataLength > 193)
            {
                // Example: 250 new chunks need ceil(57 / 200) = 1 inserted row.
                int rows = (int)Math.Ceiling((NewDataLength - 193) / (double)dataRowLength);
                ((DatabaseWorksheet.Rows[(startRow + 1) + ":" + (startRow + rows), NO] as Range))
                    .Insert(XlDirection.xlDown, NO);
            }

            return startRow;
        }

        private IEnumerable<int> UnpackedNotes
        {
            get
            {
                // Lazily yields the ID of each row whose column D holds UNPACKED, following Find
                // from match to match until it wraps to a row at or above the first; each Find
                // runs only after the caller has handled the previous ID.
                Range c1 = DatabaseWorksheet.get_Range("D:D", NO);
                Range c2 = c1.Find(UNPACKED, NO, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
                if (c2 == null) yield break;

                int firstRow = c2.Row;

                do
                {
                    yield return (DatabaseWorksheet.Cells[c2.Row, DBColumn.ID] as Range).Value2.ToInteger();

                    c2 = c1.Find(UNPACKED, c2, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
                }
                while (c2 != null && c2.Row > firstRow);
            }
        }

        bool HasUnpackedNotes()
        {
            // One Find on column D; lets PackAllTheNotes skip its loop when nothing is unpacked.
            Range c1 = DatabaseWorksheet.get_Range("D:D", NO);
            Range c2 = c1.Find(UNPACKED, NO, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
            return c2 != null;
        }

        internal void PackAllTheNotes()
        {
            try
            {
                // Stores each unpacked note's file back into cells as RawBinary, marks it PACKED
                // and deletes the file, in that order: a file left behind would make dbSelect
                // report the note UNPACKED again. A note that fails is skipped and the others
                // continue.
                Application._wait(true);

                if (!HasUnpackedNotes()) return;

                foreach (int entry in UnpackedNotes)
                {
                    try
                    {
                        string n = dbSelect(entry, DBColumn.ExtractionName);
                        string fName = Path.Combine(AppDirectory, n);

                        dbUpdateContent(entry, fName, DataEncoded.RawBinary);
                        dbUpdate(entry, DBColumn.PackedState, PACKED);

                        File.Delete(fName);
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                Application._wait(false);
            }
        }

        internal IEnumerable<SearchResult> SearchFor(string searchString)
        {
            // Yields one SearchResult for every text note in database order; a note whose Word
            // text contains searchString, compared case-sensitively, gets position 1, the others
            // no positions. Each note is unpacked if needed and opened read-only in a new Word
            // instance, which is quit with a half-second pause before the next.
            Range c1 = DatabaseWorksheet.get_Range("B:B", NO);
            Range c2 = c1.Find(NoteType.Text, NO, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
            if (c2 == null) yield break;

            int firstRow = c2.Row;

            do
            {
                int from = (DatabaseWorksheet.Cells[c2.Row, DBColumn.ID] as Range).Value2.ToInteger();

                SearchResult current = new SearchResult(from);

                Word.ApplicationClass ac = new Word.ApplicationClass();
                string noteText = "";

                try
                {
                    // A packed note is unpacked first so Word has a file to open.
                    if (dbSelect(from, DBColumn.PackedState) == PACKED)
                        dbSelectContentToFile(from, DataEncoded.RawBinary);

                    object fileName = Path.Combine(AppDirectory, dbSelect(from, DBColumn.ExtractionName));
                    object readOnly = true;
                    Word.Document wd = ac.Documents.Open(ref fileName, ref NO, ref readOnly, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO);
                    noteText = wd.Content.Text;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                finally
                {
                    if (ac != null)
                        try
                        {
                            ac.Quit(ref F, ref NO, ref NO);
                            System.Threading.Thread.Sleep(500);
                        }
                        catch
                        {
                        }
                    ac = null;
                }

                if (noteText.Contains(searchString))
                    current.PositionsInNote.Add(1);

                yield return current;

                c2 = c1.Find(NoteType.Text, c2, XlFindLookIn.xlFormulas, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, NO, false);
            }
            while (c2.Row > firstRow);
        }

        #endregion
        #region Miscellaneous

        internal void Goto(int NoteID, int Position, int Length)
        {
            try
            {
                foreach (Worksheet ws in ActiveBook.ExcelWorkbook.Worksheets)
                {
                    Range r = FindCellWithNote(ws, NoteID);
                    if (r != null)
                    {
                        r.Worksheet.Activate();
                        r.Activate();

                        // When another note was selected, SheetSelectionChange reloads the viewer
                        // for the newly active cell before this note is selected in it.
                        if (NotesViewer.x.SelectedNoteID != NoteID) SheetSelectionChange(null, null);
                        NotesViewer.x.SelectedNoteID = NoteID;
                        (NotesViewer.x.SelectedNote as WebNote).Goto(Position, Length);
                        break;
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Holds one copied block of cells between Copy and Paste: the source workbook's instance
        /// and, per cell, its value and note IDs; a later Copy replaces both.
        /// </summary>
        internal static class Clipboard
        {
            #region Static members

            public static Notes Source = null;

            static ClipboardItem[,] storage;

            #endregion

            internal static void Copy()
            {
                // Records the selection's values and reference IDs cell by cell, indexed from 0;
                // no note content is copied yet.
                Notes notes = Source = FindBookByName(Application.ActiveWorkbook.Name);

                Range rng = Application.Selection as Range;
                int rows = rng.Rows.Count;
                int columns = rng.Columns.Count;

                storage = new ClipboardItem[rows, columns];

                for (int i = 1; i <= rows; i++)
                {
                    for (int j = 1; j <= columns; j++)
                    {
                        ClipboardItem cell = new ClipboardItem();

                        cell.NoteIDs = notes.getCellComment(rng.Cells[i, j] as Range).Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        cell.Value = (rng.Cells[i, j] as Range).Value2;

                        storage[i - 1, j - 1] = cell;
                    }
                }
            }

            internal static void Paste()
            {
                // Writes the stored block with its top-left at the active cell and gives each
                // referenced note a copy under a new ID in the active workbook. The source book is
                // packed first so every note's current content is in its cells, and the viewer is
                // emptied before rows shift.
                Notes notes = Source;
                if (notes == null) return;
                Notes active = ActiveBook;

                Worksheet ws = ActiveCell.Worksheet;

                int row = ActiveCell.Row;
                int column = ActiveCell.Column;

                notes.PackAllTheNotes();
                NotesViewer.x.UnloadAllAndHide();

                int ROW_COUNT = storage.GetLength(0), COLUMN_COUNT = storage.GetLength(1);

                for (int i = 0; i < ROW_COUNT; i++)
                {
                    for (int j = 0; j < COLUMN_COUNT; j++)
                    {
                        ClipboardItem cell = storage[i, j];
                        Range target = ws.Cells[row + i, column + j] as Range;

                        target.Value2 = cell.Value;

                        foreach (string id in cell.NoteIDs)
                        {
                            int noteID = id.ToInteger();
                            // Type, name, state and chunks are copied from the source note; a
                            // packed copy gets its own GUID extraction name, so unpacking it never
                            // touches the original's file.
                            int noteNewID = active.dbInsert(notes.dbSelect(noteID, DBColumn.Type).ToNoteType());

                            active.dbUpdate(noteNewID, DBColumn.NoteName, notes.dbSelect(noteID, DBColumn.NoteName));

                            if (notes.dbSelect(noteID, DBColumn.PackedState) == PACKED)
                            {
                                active.dbUpdate(noteNewID, DBColumn.PackedState, PACKED);
                                active.dbUpdate(noteNewID, DBColumn.ExtractionName,
                                    Guid.NewGuid().ToString() + Path.GetExtension(notes.dbSelect(noteID, DBColumn.ExtractionName)));
                            }

                            active.dbUpdate(noteNewID, DBColumn.DataLength, notes.dbSelect(noteID, DBColumn.DataLength));
                            active.dbUpdateContent(noteNewID, notes.dbSelectContent(noteID));

                            // The new ID is appended to the target cell's run, after any
                            // references it already had.
                            active.setCellComment(target, active.getCellComment(target) + '|' + noteNewID);
                        }
                    }
                }

                // Reloads the viewer for the active cell, which may now show pasted notes.
                SheetSelectionChange(null, null);
            }

            private class ClipboardItem
            {
                public string[] NoteIDs;
                public object Value;
            }
        }

        /// <summary>
        /// Merges to microsoft word.
        /// </summary>
        private void MergeToMicrosoftWord()
        {
            // Builds one Word document from the selection: for each cell with references, a line
            // holding the cell's value followed by the contents of its text notes; other note
            // types are left out. The document is created at the first such cell, so a selection
            // without notes opens nothing.
            try
            {
                Application._wait(true);
                NotesViewer.x.UnloadAllAndHide();

                Range rng = Application.Selection as Range;
                Word.Document wd = null;

                int rows = rng.Rows.Count;
                int columns = rng.Columns.Count;

                for (int i = 1; i <= rows; i++)
                {
                    for (int j = 1; j <= columns; j++)
                    {
                        string[] ids = getCellComment(rng.Cells[i, j] as Range).Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        if (ids.Length <= 0) continue;

                        if (wd == null)
                        {
                            wd = new Word.DocumentClass();
                            wd.ActiveWindow.Visible = true;
                        }

                        string caption = "\r\n" + (rng.Cells[i, j] as Range).Value2.TryToString() + "\r\n";

                        // A Word document always ends with a paragraph mark, so a range at
                        // Characters.Count - 1 inserts just before it, at the end of the text.
                        object t = wd.Characters.Count - 1;
                        wd.Range(ref t, ref t).InsertBefore(caption);

                        foreach (string id in ids)
                        {
                            int noteID = id.ToInteger();
                            if (dbSelect(noteID, DBColumn.Type).ToNoteType() != NoteType.Text) continue;

                            string fileName = Path.Combine(AppDirectory, dbSelect(noteID, DBColumn.ExtractionName));

                            // Packed notes are unpacked first so InsertFile has a file to read.
                            if (dbSelect(noteID, DBColumn.PackedState) == PACKED)
                                dbSelectContentToFile(noteID, DataEncoded.RawBinary);

                            t = wd.Characters.Count - 1;
                            wd.Range(ref t, ref t).InsertFile(fileName, ref NO, ref NO, ref NO, ref NO);
                        }
                    }
                }

                // Word is maximized and Excel minimized only when a document was made; finally
                // refreshes the viewer emptied at the start.
                if (wd != null)
                {
                    wd.ActiveWindow.WindowState = Word.WdWindowState.wdWindowStateMaximize;
                    Application.WindowState = XlWindowState.xlMinimized;
                }
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
                SheetSelectionChange(null, null);
            }
        }

        /// <summary>
        /// Directories the tree.
        /// </summary>
        private void DirectoryTree(string FolderPath)
        {
            try
            {
                // Writes the folder tree from the active cell down; the row counter is passed by
                // reference through the recursion. Any error, including one rethrown from a folder
                // that cannot be listed, ends the scan and keeps the rows already written.
                Application._wait(true);
                Range rng = Application.ActiveCell;
                int ROW = rng.Row;
                int COL = rng.Column;
                RecoursiveDirectoryScan(FolderPath, ref ROW, ref COL);
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        /// <summary>
        /// Recoursives the directory scan.
        /// </summary>
        /// <param name="CurrentFolder">The current folder.</param>
        private void RecoursiveDirectoryScan(string CurrentFolder, ref int ROW, ref int COL)
        {
            // Writes "[name]" for the folder, then every subfolder in full, then its own files one
            // per row: a hyperlink named after the file, its last write date and its size. The
            // column stays the same at every depth, so nesting is not indented.
            DirectoryInfo di = new DirectoryInfo(CurrentFolder);

            //<Name of folder>
            Range rr = (((Worksheet)ExcelWorkbook.ActiveSheet).Cells)[ROW++,COL] as Range;

            rr.Value2 = "[" + di.Name + "]";
            //</Name of folder>

            try
            {
                string[] fl = Directory.GetDirectories(CurrentFolder);
                foreach (string s in fl)
                {
                    RecoursiveDirectoryScan(s, ref ROW, ref COL);
                }

                foreach (FileInfo f in di.GetFiles())
                {
                    //<Filename>
                    rr = ((Worksheet)ExcelWorkbook.ActiveSheet).Cells[ROW, COL] as Range;

                    rr.Hyperlinks.Add(rr, f.FullName, NO, NO, f.Name);
                    //</Filename>

                    //<Last modified date>
                    rr = ((Worksheet)ExcelWorkbook.ActiveSheet).Cells[ROW, COL + 1] as Range;

                    rr.Value2 = f.LastWriteTime.ToString("dd MMM yyyy");
                    //</Last modified date>

                    //<FileSize>
                    rr = ((Worksheet)ExcelWorkbook.ActiveSheet).Cells[ROW, COL + 2] as Range;

                    // 1048576 is 1024 × 1024: a 2621440-byte file shows as "2.5 MB".
                    rr.Value2 = Math.Round(f.Length / 1048576.0, 3) + " MB";
                    //</FileSize>

                    ROW++;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
        #region Creation methods

        private void AddTextNote(string Content, bool ContentIsFile)
        {
            try
            {
                // Creates a text note in the active cell. With ContentIsFile, a .docx, .doc, .rtf
                // or .txt file is opened in a new Word instance and saved as a Word document under
                // the note's extraction name; otherwise a new empty document is saved there. The
                // ID reaches the cell's run only when no error occurred.
                int noteID = dbInsert(NoteType.Text);
                if (noteID < 0) return;

                bool fileError = false;

                if (ContentIsFile)
                {
                    #region CreateAndOpen

                    Word.ApplicationClass appWord = null;

                    try
                    {
                        string ext = Path.GetExtension(Content).ToLower();
                        switch (ext)
                        {
                            case ".docx":
                            case ".doc":
                            case ".rtf":
                            case ".txt":
                                object fileName = Content;
                                object saveFormat = Word.WdSaveFormat.wdFormatDocument;
                                appWord = new Word.ApplicationClass();
                                Word.Document wDoc = appWord.Documents.Open(ref fileName, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO);

                                // dbSelect makes the extraction name here: for a text note, a new
                                // GUID ending in ".doc".
                                fileName = Path.Combine(AppDirectory, dbSelect(noteID, DBColumn.ExtractionName));
                                wDoc.SaveAs(ref fileName, ref saveFormat, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO);
                                dbUpdate(noteID, DBColumn.PackedState, UNPACKED);
                                break;
                        }
                    }
                    catch
                    {
                        fileError = true;
                    }
                    finally
                    {
                        if (appWord != null)
                        {
                            try
                            {
                                appWord.Quit(ref F, ref NO, ref NO);
                                System.Threading.Thread.Sleep(500);
                            }
                            catch
                            {
                            }
                        }
                        appWord = null;
                    }

                    #endregion
                }
                else
                {
                    object fileName = Content;
                    object saveFormat = Word.WdSaveFormat.wdFormatDocument;
                    #region CreateEmpty

                    // The new empty document is of web page type but is saved in Word document
                    // format under the extraction name.
                    object newDocType = Word.WdNewDocumentType.wdNewWebPage;
                    Word.ApplicationClass app1 = new Word.ApplicationClass();
                    Word.Document doc = app1.Documents.Add(ref NO, ref NO, ref newDocType, ref NO);

                    fileName = Path.Combine(AppDirectory, dbSelect(noteID, DBColumn.ExtractionName));
                    doc.SaveAs(ref fileName, ref saveFormat, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO);
                    dbUpdate(noteID, DBColumn.PackedState, UNPACKED);
                    dbUpdate(noteID, DBColumn.Type, NoteType.Text);

                    if (app1 != null)
                    {
                        try
                        {
                            #region Terminate

                            object saveChanges = Word.WdSaveOptions.wdDoNotSaveChanges;
                            object originalFormat = Word.WdOriginalFormat.wdWordDocument;
                            doc.Close(ref saveChanges, ref originalFormat, ref NO);

                            app1.Quit(ref F, ref NO, ref NO);
                            System.Threading.Thread.Sleep(500);

                            #endregion
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                        }
                        app1 = null;
                    }


                    #endregion
                }

                // A failed conversion removes the new row, and no cell receives its ID.
                if (fileError)
                {
                    dbDelete(noteID);
                }
                else
                {
                    ActiveCellComment += "|" + noteID;
                    NotesViewer.x.OpenNote(noteID, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void AddTextNoteFromComments()
        {
            // For each selected cell with an Excel comment, the comment's free text becomes a new
            // text note. The reference run is cut from the text and the comment deleted; the cell
            // then gets a fresh comment holding the old run plus the new ID, or only the old run
            // when no other text was left.
            try
            {
                Application._wait(true);

                Range rng = Application.Selection as Range;
                int rows = rng.Rows.Count;
                int columns = rng.Columns.Count;

                for (int i = 1; i <= rows; i++)
                {
                    for (int j = 1; j <= columns; j++)
                    {
                        Range t = rng.Cells[i, j] as Range;
                        Microsoft.Office.Interop.Excel.Comment activeCellComment = t.Comment;
                        if (activeCellComment != null)
                        {
                            string comText = activeCellComment.Text(NO, NO, NO);

                            string id = getCellComment(t);
                            activeCellComment.Delete();
                            if (id != string.Empty)
                                comText = comText.Replace(id, string.Empty);

                            if (comText == string.Empty)
                                setCellComment(t, id);
                            else
                            {
                                int noteID = dbInsert(NoteType.Text);
                                // A -1 from dbInsert ends the whole pass at this cell, without the
                                // viewer refresh below.
                                if (noteID < 0) return;

                                object newDocType = Word.WdNewDocumentType.wdNewWebPage;
                                object saveFormat = Word.WdSaveFormat.wdFormatDocument;
                                Word.ApplicationClass app1 = new Word.ApplicationClass();
                                Word.Document doc = app1.Documents.Add(ref NO, ref NO, ref newDocType, ref NO);

                                object fileName = Path.Combine(AppDirectory, dbSelect(noteID, DBColumn.ExtractionName));
                                object start = 0; object end = 0; Word.Range range = doc.Range(ref start, ref end);

                                comText = comText.RemoveSpecCharacters();
                                range.InsertAfter(comText);

                                doc.SaveAs(ref fileName, ref saveFormat, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO);
                                dbUpdate(noteID, DBColumn.PackedState, UNPACKED);
                                dbUpdate(noteID, DBColumn.Type, NoteType.Text);
                                if (app1 != null)
                                {
                                    try
                                    {
                                        app1.Quit(ref F, ref NO, ref NO);
                                        System.Threading.Thread.Sleep(500);
                                    }
                                    catch
                                    {
                                    }
                                }
                                app1 = null;

                                // Example: old run "|3" and new note 8 give a comment of "|3|8".
                                setCellComment(t, id + '|' + noteID);
                            }
                        }
                    }
                }

                SheetSelectionChange(null, null);
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        private void AddCommentFromTextNote()
        {
            try
            {
                // Copies up to 5000 characters of the viewer's selected text note into the active
                // cell's comment, ahead of its reference run: with run "|3" the comment becomes
                // the text, a line break and "|3". Non-text notes and failures leave the comment
                // as it was.
                int noteID = NotesViewer.x.SelectedNoteID;
                if (dbSelect(noteID, DBColumn.Type).ToNoteType() == NoteType.Text)
                {
                    WebNote wn = NotesViewer.x.SelectedNote as WebNote;
                    Word.Document wd = wn.GetWordDocument();

                    if (wd != null)
                    {
                        object s1 = 0;
                        object s2 = wd.Characters.Count;
                        Word.Range r = wd.Range(ref s1, ref s2);
                        string comText = r.Text;
                        if (comText.Length > 5000)
                            comText = comText.Substring(0, 5000);

                        comText = comText.RemoveSpecCharacters();

                        ActiveCellComment = comText + "\n" + ActiveCellComment;
                    }
                }
            }
            catch
            {
            }
        }

        private void AddTextNoteFromCellContents()
        {
            try
            {
                // Each non-empty value in the selection becomes a new text note written through
                // Word, and its ID joins that cell's references; the cell values stay.
                Application._wait(true);

                Range rng = Application.Selection as Range;
                int rows = rng.Rows.Count;
                int columns = rng.Columns.Count;

                for (int i = 1; i <= rows; i++)
                {
                    for (int j = 1; j <= columns; j++)
                    {
                        Range t = rng.Cells[i, j] as Range;
                        object value = t.Value2;
                        if (value != null)
                        {
                            string comText = value.ToString();
                            if (comText == string.Empty) continue;

                            int noteID = dbInsert(NoteType.Text);
                            if (noteID < 0) return;

                            object newDocType = Word.WdNewDocumentType.wdNewWebPage;
                            object saveFormat = Word.WdSaveFormat.wdFormatDocument;
                            Word.ApplicationClass app1 = new Word.ApplicationClass();
                            Word.Document doc = app1.Documents.Add(ref NO, ref NO, ref newDocType, ref NO);

                            object fileName = Path.Combine(AppDirectory, dbSelect(noteID, DBColumn.ExtractionName));
                            object start = 0; object end = 0; Word.Range range = doc.Range(ref start, ref end);

                            comText = comText.RemoveSpecCharacters();
                            range.InsertAfter(comText);

                            doc.SaveAs(ref fileName, ref saveFormat, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO, ref NO);
                            dbUpdate(noteID, DBColumn.PackedState, UNPACKED);
                            dbUpdate(noteID, DBColumn.Type, NoteType.Text);

                            if (app1 != null)
                            {
                                try
                                {
                                    app1.Quit(ref F, ref NO, ref NO);
                                    System.Threading.Thread.Sleep(500);
                                }
                                catch
                                {
                                }
                            }
                            app1 = null;

                            setCellComment(t, getCellComment(t) + '|' + noteID);
                        }
                    }
                }

                SheetSelectionChange(null, null);
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        private void AddCellContentFromTextNote()
        {
            try
            {
                Application._wait(true);

                // Writes up to 5000 characters of the selected text note into the active cell,
                // replacing its value; other note types change nothing.
                int noteID = NotesViewer.x.SelectedNoteID;
                if (dbSelect(noteID, DBColumn.Type).ToNoteType() == NoteType.Text)
                {
                    WebNote wn = NotesViewer.x.SelectedNote as WebNote;
                    Word.Document wd = wn.GetWordDocument();

                    if (wd != null)
                    {
                        object s1 = 0;
                        object s2 = wd.Characters.Count;
                        Word.Range r = wd.Range(ref s1, ref s2);
                        string cellText = r.Text;
                        if (cellText.Length > 5000)
                            cellText = cellText.Substring(0, 5000);

                        cellText = cellText.RemoveSpecCharacters();

                        ActiveCell.Value2 = cellText;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        private void AddWebPage()
        {
            // A web note gets only a row and a reference before the viewer opens it.
            int n = dbInsert(NoteType.Web);
            if (n < 0) return;

            ActiveCellComment += "|" + n;
            NotesViewer.x.OpenNote(n, true);
        }

        private void AddFileNote(string SourceFilePath)
        {
            try
            {
                Application._wait(true);

                // Copies the file into AppDirectory under a GUID name with the original extension,
                // then records the original file name as NoteName and the copy as the extraction
                // name, marked UNPACKED so the next PackAllTheNotes stores it in cells.
                string destinationFileName = Guid.NewGuid().ToString() + Path.GetExtension(SourceFilePath);
                string destinationFilePath = Path.Combine(AppDirectory, destinationFileName);

                File.Copy(SourceFilePath, destinationFilePath, true);

                int n = dbInsert(NoteType.File);
                if (n < 0) return;

                dbUpdate(n, DBColumn.NoteName, Path.GetFileName(SourceFilePath));
                dbUpdate(n, DBColumn.PackedState, UNPACKED);
                dbUpdate(n, DBColumn.ExtractionName, destinationFileName);

                ActiveCellComment += "|" + n;
                NotesViewer.x.OpenNote(n, true);
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        private void AddLinkNote(string SourceFilePath)
        {
            string workbookPath = ExcelWorkbook.FullName;
            // Stores a link relative to the workbook when the workbook has a folder, that is, has
            // been saved, and absolute otherwise. Example: a workbook in folder A linking to
            // A\Files\a.txt stores "Files/a.txt".
            bool isPath = !string.IsNullOrEmpty(Path.GetDirectoryName(workbookPath));
            Uri link = new Uri(SourceFilePath);

            if (isPath)
                link = new Uri(workbookPath).MakeRelativeUri(link);

            int id = dbInsert(NoteType.Link);
            if (id < 0) return;

            dbUpdate(id, DBColumn.NoteName, Path.GetFileName(SourceFilePath));
            // The link text is stored as DataContent chunks, normally just one.
            dbUpdate(id, DBColumn.DataContent, link.ToString());

            ActiveCellComment += "|" + id;
            NotesViewer.x.OpenNote(id, true);
        }

        #endregion

        private void DeleteNote(bool IsNoteAttachment)
        {
            try
            {
                Application._wait(true);

                Range rng = Application.Selection as Range;
                int rows = rng.Rows.Count;
                int columns = rng.Columns.Count;

                // With one cell selected, only the viewer's selected note or attachment is removed
                // from the cell and the database; with a larger selection, every note referenced
                // by every selected cell is deleted and their references cleared.
                if (rows == 1 && columns == 1)
                {
                    // -1 means the viewer has nothing of that kind selected.
                    int noteID = IsNoteAttachment ? NotesViewer.x.SelectedAttachmentID : NotesViewer.x.SelectedNoteID;
                    if (noteID == -1) return;

                    // Only the whole ID goes: deleting 1 keeps "|12".
                    ActiveCellComment = Regex.Replace(ActiveCellComment, "[|]" + noteID + "(?!\\d)", string.Empty);
                    dbDelete(noteID);

                    NotesViewer.x.RemoveNoteControl(IsNoteAttachment);
                }
                else if (rows >= 1 && columns >= 1)
                {
                    NotesViewer.x.UnloadAllAndHide();

                    for (int i = 1; i <= rows; i++)
                    {
                        for (int j = 1; j <= columns; j++)
                        {
                            Range c1 = rng.Cells[i, j] as Range;

                            string[] ids = getCellComment(c1).Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string ival in ids)
                            {
                                dbDelete(ival.ToInteger());
                            }

                            // An empty value strips the reference run, and a comment with no other
                            // text left is deleted.
                            setCellComment(c1, string.Empty);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }


        private void Copy()
        {
            try
            {
                Application._wait(true);

                // The clipboard work runs between _wait(true) and _wait(false), and any failure is
                // swallowed, as in Paste below.
                Clipboard.Copy();
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        private void Paste()
        {
            try
            {
                Application._wait(true);

                Clipboard.Paste();
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        /// <summary>
        /// Exports as files.
        /// </summary>
        /// <param name="FolderPath">The folder path.</param>
        private void ExportAsFiles(string FolderPath)
        {
            try
            {
                // Writes each referenced note of the selection to FolderPath, named after its cell
                // and ID, then opens the folder. Example: note 12 in cell B3 starts from "B3_12";
                // text notes add ".doc" and web archives ".mht", links become shortcuts to their
                // stored target, File notes keep that bare name, and Web notes are not written.
                Application._wait(true);
                NotesViewer.x.UnloadAllAndHide();

                Range rng = Application.Selection as Range;
                int rows = rng.Rows.Count;
                int columns = rng.Columns.Count;

                for (int i = 1; i <= rows; i++)
                {
                    for (int j = 1; j <= columns; j++)
                    {
                        Range t = rng.Cells[i, j] as Range;
                        // Relative A1 address without $ signs, so the names read like "B3".
                        string address = t.get_Address(false, false, XlReferenceStyle.xlA1, NO, NO);

                        string[] ids = getCellComment(t).Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string id in ids)
                        {
                            int noteID = int.Parse(id);
                            NoteType noteType = dbSelect(noteID, DBColumn.Type).ToNoteType();
                            string destinationFileName = Path.Combine(FolderPath, (address + "_" + noteID).RemoveSpecCharacters());

                            switch (noteType)
                            {
                                case NoteType.Text:
                                    destinationFileName += ".doc";
                                    dbSelectContentToFile(noteID, destinationFileName, DataEncoded.RawBinary);
                                    break;

                                case NoteType.WebLink:
                                case NoteType.Link:
                                    Extensions.CreateShortcut(destinationFileName, dbSelect(noteID, DBColumn.DataContent), noteType == NoteType.WebLink);
                                    break;

                                case NoteType.WebArchive:
                                    destinationFileName += ".mht";
                                    dbSelectContentToFile(noteID, destinationFileName, DataEncoded.RawBinary);
                                    break;

                                case NoteType.File:
                                    dbSelectContentToFile(noteID, destinationFileName, DataEncoded.RawBinary);
                                    break;
                            }
                        }
                    }
                }

                // Process.Start on a folder path opens it in the shell.
                Process.Start(FolderPath);
            }
            catch
            {
            }
            finally
            {
                Application._wait(false);
            }
        }

        #endregion
    }
}
