using System;
using ValsaRia.Components;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using Excel = Microsoft.Office.Interop.Excel;

namespace ValsaRia
{
    /// <summary>
    /// The add-in as its host sees it. The host creates it with Excel's Application, asks
    /// RequestService for the ribbon and the task pane consumer, and calls Startup once Excel is
    /// ready and Shutdown when it closes.
    /// </summary>
    public class ThisAddIn
    {
        private NotesRibbon ribbon;

        public ThisAddIn(Excel.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        public Excel.Application Application { get; private set; }

        public void Startup()
        {
            Notes.Initialize(Application);
        }

        public void Shutdown()
        {
            Notes.Deinitialize();
        }

        /// <summary>
        /// Office asks for each extension it supports by the interface's ID: the ribbon
        /// (IRibbonExtensibility) and the task pane consumer (ICustomTaskPaneConsumer). Anything
        /// else gets null.
        /// </summary>
        public object RequestService(Guid serviceGuid)
        {
            if (serviceGuid == typeof(Microsoft.Office.Core.IRibbonExtensibility).GUID)
                return ribbon ?? (ribbon = new NotesRibbon());

            if (serviceGuid == typeof(ICustomTaskPaneConsumer).GUID)
                return CTPFactory.Object;

            return null;
        }
    }

    /// <summary>
    /// The running add-in, set when the host creates ThisAddIn.
    /// </summary>
    public static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }
}
