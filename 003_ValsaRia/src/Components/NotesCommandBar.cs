using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Office.Core;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using CommandBar = Microsoft.Office.Core.CommandBar;
using CommandBarButton = Microsoft.Office.Core.CommandBarButton;
using CommandBarControl = Microsoft.Office.Core.CommandBarControl;
using _CommandBarButtonEvents_ClickEventHandler = Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler;

namespace ValsaRia.Components
{
    /// <summary>
    /// Builds and dispatches the note actions for the command-bar toolbar used on the older Office
    /// version; all state is static, so there is one toolbar per add-in load.
    /// </summary>
    internal class NotesCommandBar
    {
        /// <summary>
        /// Holds every configured button for the add-in's lifetime; dropping these references could
        /// let the COM wrappers be collected and their Click handlers stop firing.
        /// </summary>
        private static readonly List<CommandBarButton> commandBarButtons = new List<CommandBarButton>();
        internal static CommandBarButton NotesPaneButton2003;
        internal static CommandBarButton FixPaneButton2003;
        internal static CommandBarButton RegisterButton2003;

        private static CommandBar commandBar;

        /// <summary>
        /// Configures one toolbar control as a button, wires its click handler and records it; the
        /// control passed in must actually be a command-bar button or the cast throws.
        /// </summary>
        private static CommandBarButton SetButton(bool button_visible, CommandBarControl control, string Caption,
                                                  _CommandBarButtonEvents_ClickEventHandler OnClick, Bitmap Image)
        {
            var ctrl = (CommandBarButton) control;
            // Tag is set to the caption so controls can be found again by caption text.
            ctrl.Tag = ctrl.Caption = Caption;
            ctrl.Click += OnClick;

            if (Image != null)
            {
                // With an image the button shows picture plus mask, where the mask supplies
                // transparency around the icon; without one it falls back to caption-only.
                ctrl.Style = MsoButtonStyle.msoButtonAutomatic;
                ctrl.Picture = PictureConverter.ImageToPictureDisp(Image);
                ctrl.Mask = PictureConverter.ImageToPictureDisp(Image.ToMask());
            }
            else
            {
                ctrl.Style = MsoButtonStyle.msoButtonCaption;
            }

            ctrl.Visible = button_visible;

            commandBarButtons.Add(ctrl);

            return ctrl;
        }

        /// <summary>
        /// Routes every toolbar click by the integer stored in the button's Parameter, so each
        /// button's Parameter must match a Menu constant; unknown values fall through and do
        /// nothing.
        /// </summary>
        private static void CommandBar_Callback(CommandBarButton ctrl, ref bool cancel)
        {
            switch (ctrl.Parameter.ToInteger())
            {
                case (int)Menu.PaneManagement:
                    // Clicks are ignored while a cell is being edited, and the toggle state is
                    // left unchanged so it stays in step with the pane.
                    if (Notes.Application.IsEditMode())
                        return;
                    // The button's down state mirrors pane visibility and is flipped before the
                    // switch runs.
                    NotesPaneButton2003.State = NotesPaneButton2003.State == MsoButtonState.msoButtonDown
                                           ? MsoButtonState.msoButtonUp
                                           : MsoButtonState.msoButtonDown;
                    Notes.AddIn_NotesPaneVisibilitySwitch();
                    return;
                case (int)Menu.AddNote:
                    Notes.AddIn_AddTextNote();
                    return;
                case (int)Menu.CaptureWebPage:
                    Notes.AddIn_AddWebPage();
                    return;
                case (int)Menu.AttachLink:
                    Notes.AddIn_AttachLink();
                    return;
                case (int)Menu.AttachFile:
                    Notes.AddIn_AttachFile();
                    return;
                case (int)Menu.FromComments:
                    Notes.AddIn_FromComments();
                    return;
                case (int)Menu.ToComments:
                    Notes.AddIn_ToComments();
                    return;
                case (int)Menu.FromCells:
                    Notes.AddIn_FromCells();
                    return;
                case (int)Menu.ToCells:
                    Notes.AddIn_ToCells();
                    return;
                case (int)Menu.FromFiles:
                    Notes.AddIn_FromFiles();
                    return;
                case (int)Menu.ToFiles:
                    Notes.AddIn_ToFiles();
                    return;
                case (int)Menu.ToWord:
                    Notes.AddIn_ExportToWord();
                    return;
                case (int)Menu.Directory:
                    Notes.AddIn_DirectoryIndex();
                    return;
                case (int)Menu.CopyNotes:
                    Notes.AddIn_CopyNotes();
                    return;
                case (int)Menu.PasteNotes:
                    Notes.AddIn_PasteNotes();
                    return;
                case (int)Menu.SearchNotes:
                    Notes.AddIn_SearchPane();
                    return;
                case (int)Menu.DeleteNote:
                    Notes.AddIn_DeleteNote();
                    return;
                case (int)Menu.DeleteAttachment:
                    Notes.AddIn_DeleteAttachment();
                    return;
                case (int)Menu.RenameNote:
                    Notes.AddIn_RenameNote();
                    return;
                case (int)Menu.Manual:
                    Notes.AddIn_LaunchManual();
                    return;
                // Register has no handler of its own and opens the same About dialog.
                case (int)Menu.Register:
                case (int)Menu.About:
                    Notes.AddIn_LaunchAboutDialog();
                    return;
                case (int)Menu.Settings:
                    Notes.AddIn_LaunchSettings();
                    return;
                case (int)Menu.FixPaneVisibility:
                    // Shares the visibility switch with PaneManagement but toggles its own button,
                    // so the two buttons can show different states.
                    FixPaneButton2003.State = FixPaneButton2003.State == MsoButtonState.msoButtonDown
                                          ? MsoButtonState.msoButtonUp
                                          : MsoButtonState.msoButtonDown;
                    Notes.AddIn_NotesPaneVisibilitySwitch();
                    break;
                case (int)Menu.AddNoteFromTemplate:
                    Notes.AddIn_AddTextNoteFromTemplate();
                    break;
            }
        }

        /// <summary>
        /// Parameter values stored on the toolbar buttons; changing a number breaks buttons created
        /// with the old value.
        /// </summary>
        private class Menu
        {
            internal const int PaneManagement = 1;
            internal const int AddNote = 2;
            internal const int CaptureWebPage = 3;
            internal const int AttachLink = 4;
            internal const int AttachFile = 5;
            internal const int FromComments = 6;
            internal const int ToComments = 7;
            internal const int FromCells = 8;
            internal const int ToCells = 9;
            internal const int FromFiles = 10;
            internal const int ToFiles = 11;
            internal const int ToWord = 12;
            internal const int Directory = 13;
            internal const int CopyNotes = 14;
            internal const int PasteNotes = 15;
            internal const int SearchNotes = 16;
            internal const int DeleteNote = 17;
            internal const int DeleteAttachment = 18;
            internal const int RenameNote = 19;
            internal const int Manual = 20;
            internal const int About = 21;
            internal const int Settings = 22;
            internal const int Register = 23;
            internal const int FixPaneVisibility = 24;
            internal const int AddNoteFromTemplate = 25;
        }
    }
}
