/*
 * Turns one table of menu entries into the add-in's Office 2003 toolbar and runs the action behind
 * any entry by its number. Entries pairs each number from the private Menu constants with a
 * caption and an image resource name, and derives from that constant's name the id the ribbon
 * looks entries up by through FindEntry. Create finds or adds the toolbar, then passes each entry
 * through SetButton and stores the entry's number in the button's Parameter. A click goes through
 * CommandBar_Callback into Run, whose switch calls the matching Notes action. The static toolbar
 * buttons that Run toggles are set by Create, so the two toggle cases need Create to have run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using ValsaRia.Globalization;
using ValsaRia.Properties;
using CommandBar = Microsoft.Office.Core.CommandBar;
using CommandBarButton = Microsoft.Office.Core.CommandBarButton;
using CommandBarControl = Microsoft.Office.Core.CommandBarControl;
using _CommandBarButtonEvents_ClickEventHandler = Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler;

namespace ValsaRia.Components
{
    internal class NotesCommandBar
    {
        /// <summary>
        /// Keeping every configured button wrapper referenced for the add-in's lifetime stops its
        /// Click subscription from being lost if the wrapper is collected.
        /// </summary>
        private static readonly List<CommandBarButton> commandBarButtons = new List<CommandBarButton>();
        internal static CommandBarButton NotesPaneButton2003;
        internal static CommandBarButton FixPaneButton2003;
        internal static CommandBarButton RegisterButton2003;

        private static CommandBar commandBar;

        /// <summary>
        /// Configures a button that already exists or has just been added. A null image gives a
        /// caption-only button; otherwise the image is shown with a mask built from the same
        /// bitmap.
        /// </summary>
        private static CommandBarButton SetButton(bool button_visible, CommandBarControl control, string Caption,
                                                  _CommandBarButtonEvents_ClickEventHandler OnClick, Bitmap Image)
        {
            var ctrl = (CommandBarButton) control;
            // The Tag is the caption, and Create's FindControl searches by Tag, so a later Create
            // finds this button again.
            ctrl.Tag = ctrl.Caption = Caption;
            ctrl.Click += OnClick;

            if (Image != null)
            {
                // Automatic style lets the toolbar decide whether to show the picture, the caption
                // or both.
                ctrl.Style = MsoButtonStyle.msoButtonAutomatic;
                ctrl.Picture = PictureConverter.ImageToPictureDisp(Image);
                ctrl.Mask = PictureConverter.ImageToPictureDisp(Image.ToMask());
            }
            else
            {
                ctrl.Style = MsoButtonStyle.msoButtonCaption;
            }

            ctrl.Visible = button_visible;

            // Every configured button is added to the list, including reused ones found by Create.
            commandBarButtons.Add(ctrl);

            return ctrl;
        }

        /// <summary>
        /// One entry per Menu constant, shared by the toolbar and the ribbon: the ribbon control id
        /// is the constant's name, and both show the same caption and Resources image and run it
        /// through Run.
        /// </summary>
        internal sealed class MenuEntry
        {
            /// <summary>
            /// The Menu constant's value, passed to Run and stored as the toolbar button's
            /// Parameter.
            /// </summary>
            internal readonly int Number;
            internal readonly string Id;
            /// <summary>
            /// Resource name of the button picture; several entries share one name, such as
            /// "_Comments" for both comment imports and exports.
            /// </summary>
            internal readonly string Image;
            /// <summary>
            /// Kept as a delegate so the caption is read at the time it is used.
            /// </summary>
            private readonly Func<string> caption;

            internal MenuEntry(int number, Func<string> caption, string image)
            {
                Number = number; this.caption = caption; Image = image;
                // Picks the Menu constant whose value equals the number and uses that constant's
                // name. For example, 16 gives "SearchNotes". First throws for a number that no
                // constant holds.
                Id = typeof(Menu).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                                 .First(f => (int) f.GetValue(null) == number).Name;
            }

            // Read on each use, as Lang can only be read once the add-in has started.
            internal string Caption { get { return caption(); } }
        }

        /// <summary>
        /// Creating this table runs the reflection in each constructor. New toolbar buttons are
        /// appended in the order of this array, and each of the 25 Menu constants has exactly one
        /// entry.
        /// </summary>
        internal static readonly MenuEntry[] Entries =
        {
            new MenuEntry(Menu.PaneManagement, () => Lang.Notes, "_NotesPane"),
            new MenuEntry(Menu.FixPaneVisibility, () => Lang.Pin, "_Fix"),
            new MenuEntry(Menu.SearchNotes, () => Lang.Search, "_Search"),
            new MenuEntry(Menu.AddNote, () => Lang.TextNote, "_TextNote"),
            new MenuEntry(Menu.AddNoteFromTemplate, () => Lang.FromTemplate, "templates"),
            new MenuEntry(Menu.CaptureWebPage, () => Lang.WebPage, "_WebNote"),
            new MenuEntry(Menu.AttachLink, () => Lang.AttachLink, "_AttachLink"),
            new MenuEntry(Menu.AttachFile, () => Lang.AttachFile, "_AttachFile"),
            new MenuEntry(Menu.RenameNote, () => Lang.RenameNote, "_RenameNote"),
            new MenuEntry(Menu.DeleteNote, () => Lang.DeleteNote, "_DeleteNote"),
            new MenuEntry(Menu.DeleteAttachment, () => Lang.DeleteAttachment, "_DeleteAttachment"),
            new MenuEntry(Menu.FromComments, () => Lang.FromComments, "_Comments"),
            new MenuEntry(Menu.ToComments, () => Lang.ToComments, "_Comments"),
            new MenuEntry(Menu.FromCells, () => Lang.FromCells, "_Cells"),
            new MenuEntry(Menu.ToCells, () => Lang.ToCells, "_Cells"),
            new MenuEntry(Menu.FromFiles, () => Lang.FromFiles, "_Files"),
            new MenuEntry(Menu.ToFiles, () => Lang.ToFiles, "_Files"),
            new MenuEntry(Menu.ToWord, () => Lang.ExportToWord, "_ExportToWord"),
            new MenuEntry(Menu.Directory, () => Lang.DirectoryIndex, "_Directory"),
            new MenuEntry(Menu.CopyNotes, () => Lang.Copy, "_CopyNotes"),
            new MenuEntry(Menu.PasteNotes, () => Lang.Paste, "_PasteNotes"),
            new MenuEntry(Menu.Manual, () => Lang.Manual, "_Manual"),
            new MenuEntry(Menu.Settings, () => Lang.Settings, "_Settings"),
            new MenuEntry(Menu.About, () => Lang.About, "_About"),
            new MenuEntry(Menu.Register, () => Lang.Activation, "_Activation"),
        };

        /// <summary>
        /// The entry for a ribbon control id, or null for an id that is no Menu entry.
        /// </summary>
        internal static MenuEntry FindEntry(string id)
        {
            // Array.Find returns null when no entry has this id.
            return Array.Find(Entries, e => e.Id == id);
        }

        /// <summary>
        /// Builds the toolbar for the older Office version, or reuses the one already there by its
        /// name, finding each button again by its Tag. Every Menu entry becomes a button whose
        /// Parameter is its Menu number; Register shows only while the add-in is not activated.
        /// </summary>
        internal static void Create()
        {
            CommandBars bars = Notes.Application.CommandBars;
            object missing = Type.Missing;

            // The CommandBars indexer throws for an unknown name, so that case falls through to
            // creating the bar.
            try { commandBar = bars[Lang.Toolbarname]; }
            catch { commandBar = null; }

            if (commandBar == null)
                commandBar = bars.Add(Lang.Toolbarname, MsoBarPosition.msoBarTop, false, true);

            foreach (MenuEntry entry in Entries)
            {
                // A button found by its caption-valued Tag is reused; only when none is found is a
                // new temporary button appended.
                CommandBarControl control = commandBar.FindControl(MsoControlType.msoControlButton, missing, entry.Caption, missing, missing)
                                            ?? commandBar.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);

                // Every entry is visible except Register, which shows only while Settings reports
                // NotActivated. When the resource manager has no object for the image name,
                // GetObject returns null and the button shows its caption only.
                CommandBarButton button = SetButton(entry.Number != Menu.Register || Settings.Default.NotActivated, control,
                                                    entry.Caption, CommandBar_Callback,
                                                    (Bitmap) Resources.ResourceManager.GetObject(entry.Image));
                // Stored as text, for example "16" for Search; CommandBar_Callback turns it back
                // into the number Run expects.
                button.Parameter = entry.Number.ToString();

                // These three buttons are kept so that Run can flip their pressed state and other
                // code can reach them.
                if (entry.Number == Menu.PaneManagement) NotesPaneButton2003 = button;
                else if (entry.Number == Menu.FixPaneVisibility) FixPaneButton2003 = button;
                else if (entry.Number == Menu.Register) RegisterButton2003 = button;
            }

            commandBar.Visible = true;
        }

        private static void CommandBar_Callback(CommandBarButton ctrl, ref bool cancel)
        {
            Run(ctrl.Parameter.ToInteger());
        }

        /// <summary>
        /// Runs the action of a Menu entry, for a toolbar button or a ribbon button. The two
        /// toggles flip the toolbar's own buttons; the ribbon's are handled by NotesRibbon.OnToggle.
        /// </summary>
        internal static void Run(int menu)
        {
            // A number with no case does nothing.
            switch (menu)
            {
                case Menu.PaneManagement:
                    // When Excel is in edit mode, nothing happens, and the button keeps its state.
                    if (Notes.Application.IsEditMode())
                        return;
                    // Flips between down and up, then switches the pane. This needs
                    // NotesPaneButton2003, which Create sets; before Create it is null.
                    NotesPaneButton2003.State = NotesPaneButton2003.State == MsoButtonState.msoButtonDown
                                           ? MsoButtonState.msoButtonUp
                                           : MsoButtonState.msoButtonDown;
                    Notes.AddIn_NotesPaneVisibilitySwitch();
                    return;
                case Menu.AddNote:
                    Notes.AddIn_AddTextNote();
                    return;
                case Menu.CaptureWebPage:
                    Notes.AddIn_AddWebPage();
                    return;
                case Menu.AttachLink:
                    Notes.AddIn_AttachLink();
                    return;
                case Menu.AttachFile:
                    Notes.AddIn_AttachFile();
                    return;
                case Menu.FromComments:
                    Notes.AddIn_FromComments();
                    return;
                case Menu.ToComments:
                    Notes.AddIn_ToComments();
                    return;
                case Menu.FromCells:
                    Notes.AddIn_FromCells();
                    return;
                case Menu.ToCells:
                    Notes.AddIn_ToCells();
                    return;
                case Menu.FromFiles:
                    Notes.AddIn_FromFiles();
                    return;
                case Menu.ToFiles:
                    Notes.AddIn_ToFiles();
                    return;
                case Menu.ToWord:
                    Notes.AddIn_ExportToWord();
                    return;
                case Menu.Directory:
                    Notes.AddIn_DirectoryIndex();
                    return;
                case Menu.CopyNotes:
                    Notes.AddIn_CopyNotes();
                    return;
                case Menu.PasteNotes:
                    Notes.AddIn_PasteNotes();
                    return;
                case Menu.SearchNotes:
                    Notes.AddIn_SearchPane();
                    return;
                case Menu.DeleteNote:
                    Notes.AddIn_DeleteNote();
                    return;
                case Menu.DeleteAttachment:
                    Notes.AddIn_DeleteAttachment();
                    return;
                case Menu.RenameNote:
                    Notes.AddIn_RenameNote();
                    return;
                case Menu.Manual:
                    Notes.AddIn_LaunchManual();
                    return;
                // Register and About open the same dialog.
                case Menu.Register:
                case Menu.About:
                    Notes.AddIn_LaunchAboutDialog();
                    return;
                case Menu.Settings:
                    Notes.AddIn_LaunchSettings();
                    return;
                case Menu.FixPaneVisibility:
                    // Flips the pin button with no edit-mode check, then calls the same visibility
                    // switch as PaneManagement. Like PaneManagement, this needs Create to have set
                    // the button.
                    FixPaneButton2003.State = FixPaneButton2003.State == MsoButtonState.msoButtonDown
                                          ? MsoButtonState.msoButtonUp
                                          : MsoButtonState.msoButtonDown;
                    Notes.AddIn_NotesPaneVisibilitySwitch();
                    break;
                case Menu.AddNoteFromTemplate:
                    Notes.AddIn_AddTextNoteFromTemplate();
                    break;
            }
        }

        /// <summary>
        /// Each constant's value is the number passed to Run, and its name is the ribbon control id
        /// that MenuEntry reads by reflection. Renaming a constant changes that id, and every value
        /// must stay unique so that a number maps to only one name.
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
