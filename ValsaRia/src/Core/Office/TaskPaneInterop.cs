using System.Runtime.InteropServices;

namespace ValsaRia.Core.Office
{
    // The Office 2003 interop assembly has no custom task pane types, so the add-in declares the
    // ones it uses itself, under Office's own interface IDs. Office (the host) implements
    // ICTPFactory and CustomTaskPane; the add-in implements ICustomTaskPaneConsumer.

    /// <summary>
    /// Where a custom task pane is docked in the host window.
    /// </summary>
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    /// <summary>
    /// A task pane made by the host: a window docked beside the workbook that holds the control
    /// created from the ProgId passed to ICTPFactory.CreateCTP.
    /// </summary>
    [ComVisible(true)]
    [Guid("000C033B-0000-0000-C000-000000000046")]
    public interface CustomTaskPane
    {
        bool Visible { get; set; }
        int Width { get; set; }
        MsoCTPDockPosition DockPosition { get; set; }
        object ContentControl { get; }
    }

    /// <summary>
    /// Handed by the host to ICustomTaskPaneConsumer.CTPFactoryAvailable; makes task panes.
    /// </summary>
    [ComVisible(true)]
    [Guid("000C033D-0000-0000-C000-000000000046")]
    public interface ICTPFactory
    {
        CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow);
    }

    /// <summary>
    /// What the add-in hands the host from RequestService to receive the task pane factory.
    /// </summary>
    [ComVisible(true)]
    [Guid("000C033E-0000-0000-C000-000000000046")]
    public interface ICustomTaskPaneConsumer
    {
        void CTPFactoryAvailable(ICTPFactory CTPFactoryInst);
    }
}
