/*
 * Creates and holds the add-in's two side panes, a notes viewer docked right and a notes searcher
 * docked left, and keeps the viewer's width in the saved settings. Office calls
 * CTPFactoryAvailable on the single instance handed out by Object, which registers the viewer for
 * COM if needed and then builds both panes through the host's factory. InitializeForOffice2003
 * builds the same pair as ExternalTaskPane objects instead. Both paths publish the hosted controls
 * through NotesViewer.x and NotesSearcher.x and hook the viewer's SizeChanged, so every resize
 * writes the current width back to Settings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using ValsaRia.Globalization;
using ValsaRia.Properties;
using MessageBox = System.Windows.Forms.MessageBox;
using MsoDisplayUnit = Microsoft.Office.Core.MsoDisplayUnit;
using MsoPenStyle = Microsoft.Office.Core.MsoPenStyle;
using MsoTextEffectAlignment = Microsoft.Office.Core.MsoTextEffectAlignment;
using MsoTriState = Microsoft.Office.Core.MsoTriState;
using Process = System.Diagnostics.Process;

namespace ValsaRia.Components
{
    internal class CTPFactory : ICustomTaskPaneConsumer
    {
        // ReSharper disable InconsistentNaming

        private static ICustomTaskPaneConsumer m_Object;

        /// <summary>
        /// Set only by CTPFactoryAvailable; stays null when creating the pane fails, because that
        /// failure is swallowed.
        /// </summary>
        internal static CustomTaskPane NotesPane2007;

        // ReSharper disable once InconsistentNaming
        internal static CustomTaskPane SearchPane2007;
        /// <summary>
        /// Set only by InitializeForOffice2003; SizeChanged reads it when the Excel version is
        /// 2003.
        /// </summary>
        internal static ExternalTaskPane NotesPane2003;

        // ReSharper disable once InconsistentNaming
        internal static ExternalTaskPane SearchPane2003;

        // ReSharper restore InconsistentNaming
        private static readonly EventHandler SizeChangedEventHandler = SizeChanged;
        private ICTPFactory ctpFactory;

        /// <summary>
        /// Creates the instance on first read and returns that same instance on every later read.
        /// </summary>
        public static ICustomTaskPaneConsumer Object
        {
            get { return m_Object ?? (m_Object = new CTPFactory()); }
        }

        /// <summary>
        /// If the viewer's ProgId is not registered for COM, runs regasm from the runtime directory
        /// with /codebase on this assembly and waits for it, so the pane's control can then be
        /// created by name; failures are swallowed.
        /// </summary>
        private static void CheckActiveX()
        {
            try
            {
                // Returns null rather than throwing when the ProgId has no COM registration.
                var viewerType = Type.GetTypeFromProgID("ValsaRia.Components.NotesViewer");
                if (viewerType == null)
                {
                    // The assembly holding int lives in the runtime directory, so regasm is looked
                    // up next to it.
                    var regasmPath = Path.Combine(Path.GetDirectoryName(typeof (int).Assembly.Location), "regasm.exe");
                    // Waiting for regasm to exit means the registration is finished before
                    // CreateCTP asks for the control by its ProgId.
                    Process.Start(regasmPath,
                                  string.Format("/codebase \"{0}\"",
                                                Assembly.GetExecutingAssembly().Location)).WaitForExit();
                }
            }
            catch (Exception e)
            {
                //ignore ex
            }
        }

        #region ICustomTaskPaneConsumer Members

        public void CTPFactoryAvailable(ICTPFactory CTPFactoryInst)
        {
            ctpFactory = CTPFactoryInst;
            // Must come before CreateCTP, which creates the pane's content by ProgId.
            CheckActiveX();
            object Missing = Type.Missing;

            // Each pane has its own try, so a failure on the notes pane still lets the search pane
            // be built.
            try
            {
                NotesPane2007 = CTPFactoryInst.CreateCTP(
                    "ValsaRia.Components.NotesViewer",
                    Lang.Notes,
                    Missing);

                NotesPane2007.Visible = false;
                NotesPane2007.Width = Settings.Default.ViewerPaneWidth;
                NotesPane2007.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

                // The cast yields the same control instance the pane hosts, so other code reaches
                // the pane's content through NotesViewer.x.
                NotesViewer.x = (NotesViewer) NotesPane2007.ContentControl;

                NotesViewer.x.SizeChanged += SizeChangedEventHandler;
            }
            catch
            {
            }


            try
            {
                SearchPane2007 = CTPFactoryInst.CreateCTP(
                    "ValsaRia.Components.NotesSearcher",
                    Lang.Search,
                    Missing);

                SearchPane2007.Visible = false;
                SearchPane2007.Width = Settings.Default.ViewerPaneWidth;
                SearchPane2007.DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;

                NotesSearcher.x = (NotesSearcher) SearchPane2007.ContentControl;
            }
            catch
            {
            }
        }

        #endregion

        private static void SizeChanged(object sender, EventArgs e)
        {
            // With Excel 2003 the width comes from the external pane; with any other version it
            // comes from the 2007-style pane. For example, dragging the 2007 pane to 350 stores
            // 350, which the next start uses as the width.
            Settings.Default.ViewerPaneWidth = Notes.xlVersion == ExcelVersion.MicrosoftExcel2003
                                                   ? NotesPane2003.Width
                                                   : NotesPane2007.Width;
        }

        internal static void InitializeForOffice2003()
        {
            // Assigning NotesViewer.x inside the argument makes the static field and the hosted
            // control the same object.
            NotesPane2003 = new ExternalTaskPane(
                NotesViewer.x = new NotesViewer(),
                Lang.Notes);

            NotesPane2003.Visible = false;
            NotesPane2003.Width = Settings.Default.ViewerPaneWidth;
            NotesPane2003.DockPosition = DockStyle.Right;
            NotesViewer.x.SizeChanged += SizeChangedEventHandler;

            SearchPane2003 = new ExternalTaskPane(
                NotesSearcher.x = new NotesSearcher(),
                Lang.Search);

            SearchPane2003.Visible = false;
            SearchPane2003.DockPosition = DockStyle.Left;
        }
    }
}
