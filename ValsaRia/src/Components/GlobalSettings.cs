using System;
using System.Windows.Forms;
using ValsaRia.Core;
using ValsaRia.Globalization;

namespace ValsaRia.Components
{
    /// <summary>
    /// The add-in's settings dialog. It shows the stored values each time it opens and stores them
    /// only on OK; Cancel leaves them as they were.
    /// </summary>
    internal sealed partial class GlobalSettings : Form
    {
        private static GlobalSettings m_x;

        /// <summary>
        /// The one dialog of the session, made again if it has been disposed.
        /// </summary>
        internal static GlobalSettings x
        {
            get { return m_x == null || m_x.IsDisposed ? (m_x = new GlobalSettings()) : m_x; }
        }

        public GlobalSettings()
        {
            InitializeComponent();

            Text = Notes.AppName + " - " + Lang.Settings;
            xWordToolbar.Text = Lang.DisplayWordToolBar;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
                xWordToolbar.Checked = WebNote.WordToolbarDisplayed();

            base.OnVisibleChanged(e);
        }

        private void xOK_Click(object sender, EventArgs e)
        {
            WebNote.WordToolbarDisplayed(xWordToolbar.Checked);
        }
    }
}
