using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using ValsaRia.Core;
using ValsaRia.Globalization;
using ValsaRia.Properties;

namespace ValsaRia.Components
{
    /// <summary>
    /// The ribbon of Office 2007 and later. Office calls the callbacks its XML names by name, so
    /// they stay public with these signatures. Control ids are the names of the toolbar's Menu
    /// constants; captions, images and actions come from the toolbar's shared entries.
    /// </summary>
    [ComVisible(true)]
    public class NotesRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// The notes pane toggle, read by the selection handler to show or hide the pane.
        /// </summary>
        public static bool NotesPaneButtonPressed;

        /// <summary>
        /// The pin toggle: while pressed, the pane keeps its notes as the selection moves.
        /// </summary>
        public static bool FixedButtonPressed;

        public NotesRibbon()
        {
        }

        public string GetCustomUI(string RibbonID)
        {
            return Resources.Ribbon;
        }

        public void OnAction(IRibbonControl control)
        {
            NotesCommandBar.MenuEntry entry = NotesCommandBar.FindEntry(control.Id);
            if (entry != null)
                NotesCommandBar.Run(entry.Number);
        }

        /// <summary>
        /// Keeps the toggle's state, then switches the pane. The pane toggle is ignored while a
        /// cell is being edited, as on the toolbar.
        /// </summary>
        public void OnToggle(IRibbonControl control, bool pressed)
        {
            if (control.Id == "PaneManagement")
            {
                if (Notes.Application.IsEditMode()) return;
                NotesPaneButtonPressed = pressed;
            }
            else if (control.Id == "FixPaneVisibility")
                FixedButtonPressed = pressed;
            else
                return;

            Notes.AddIn_NotesPaneVisibilitySwitch();
        }

        public bool GetPressed(IRibbonControl control)
        {
            return control.Id == "PaneManagement" ? NotesPaneButtonPressed
                   : control.Id == "FixPaneVisibility" && FixedButtonPressed;
        }

        public string GetLabel(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "NotesTab":
                    return Lang.Notes;
                case "View":
                    return Lang.View;
                case "Operations":
                    return Lang.Operations;
                case "Program":
                    return Lang.Program;
            }

            NotesCommandBar.MenuEntry entry = NotesCommandBar.FindEntry(control.Id);
            return entry == null ? string.Empty : entry.Caption;
        }

        public stdole.IPictureDisp GetImage(IRibbonControl control)
        {
            NotesCommandBar.MenuEntry entry = NotesCommandBar.FindEntry(control.Id);
            return entry == null ? null : PictureConverter.ResourceToPictureDisp(entry.Image);
        }

        /// <summary>
        /// Register shows only while the add-in is not activated.
        /// </summary>
        public bool GetVisible(IRibbonControl control)
        {
            return control.Id != "Register" || Settings.Default.NotActivated;
        }
    }
}
