using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ValsaRia.Components;
using ValsaRia.Globalization;
using ValsaRia.Properties;

namespace ValsaRia.Core
{
    /// <summary>
    /// The add-in's start-up and the hooking of workbooks.
    /// </summary>
    internal partial class Notes
    {
        /// <summary>
        /// The two items added to the cell context menu. They are kept for the add-in's lifetime so
        /// their Click handlers stay attached.
        /// </summary>
        private static CommandBarButton contextMenuAddTextNote;
        private static CommandBarButton contextMenuAddWebPage;

        /// <summary>
        /// Runs once, from ThisAddIn's start-up, before any other member is used. Office 2003
        /// (version 11.0) gets the toolbar and external panes; later versions get the ribbon and
        /// custom task panes through ThisAddIn.RequestService.
        /// </summary>
        internal static void Initialize(Microsoft.Office.Interop.Excel.Application application)
        {
            Application = application;
            xlVersion = application.Version == "11.0"
                ? ExcelVersion.MicrosoftExcel2003
                : ExcelVersion.MicrosoftExcel2007andHigher;

            Directory.CreateDirectory(AppDirectory);

            Application.WorkbookOpen += Application_WorkbookOpen;
            Application.SheetSelectionChange += SheetSelectionChange;

            // Workbooks opened before the add-in started raise no WorkbookOpen.
            foreach (Workbook wb in Application.Workbooks)
                HookBook(wb);

            AddContextMenu();

            if (xlVersion == ExcelVersion.MicrosoftExcel2003)
            {
                CTPFactory.InitializeForOffice2003();
                NotesCommandBar.Create();
                NotesCommandBar.NotesPaneButton2003.State = Settings.Default.ViewerPaneVisibility
                    ? MsoButtonState.msoButtonDown
                    : MsoButtonState.msoButtonUp;
            }
            else
            {
                NotesRibbon.NotesPaneButtonPressed = Settings.Default.ViewerPaneVisibility;
            }
        }

        /// <summary>
        /// Adds "Add Text Note" and "Add Web Page" to the cell context menu. They are temporary, so
        /// Excel drops them when it closes.
        /// </summary>
        private static void AddContextMenu()
        {
            CommandBar cell = Application.CommandBars["Cell"];

            contextMenuAddTextNote = (CommandBarButton)cell.Controls.Add(MsoControlType.msoControlButton, NO, NO, NO, T);
            contextMenuAddTextNote.Caption = contextMenuAddTextNote.Tag = Lang.ContextMenuAddTextNote;
            contextMenuAddTextNote.Style = MsoButtonStyle.msoButtonCaption;
            contextMenuAddTextNote.Click += contextMenu_AddTextNote_Click;

            contextMenuAddWebPage = (CommandBarButton)cell.Controls.Add(MsoControlType.msoControlButton, NO, NO, NO, T);
            contextMenuAddWebPage.Caption = contextMenuAddWebPage.Tag = Lang.ContextMenuAddWebNote;
            contextMenuAddWebPage.Style = MsoButtonStyle.msoButtonCaption;
            contextMenuAddWebPage.Click += contextMenu_AddWebPage_Click;
        }

        /// <summary>
        /// Returns the workbook's Notes, making it on first sight: its BeforeClose packs the notes,
        /// and a workbook still holding the older "dbSheet" is converted to the current database.
        /// </summary>
        static Notes HookBook(Workbook wb)
        {
            Notes notes = hooked.Find((x) => object.Equals(wb, x.ExcelWorkbook));
            if (notes != null) return notes;

            notes = new Notes(wb);
            hooked.Add(notes);

            if (wb == null) return notes;

            wb.BeforeClose += BeforeClose;

            if (IsBookOldVersion(wb))
            {
                MessageBox.Show(Lang.OldVersionDetected, AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                ConvertToNewerVersion(notes);
            }

            return notes;
        }
    }
}
