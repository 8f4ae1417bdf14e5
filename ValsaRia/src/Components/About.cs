using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ValsaRia.Core;
using ValsaRia.Globalization;
using ValsaRia.Properties;

namespace ValsaRia.Components
{
    /// <summary>
    /// The About dialog: the edition and registration state, the home page, the licence page and
    /// the licence file. While the add-in is not activated it also offers the key box, whose key
    /// only the licence server can accept.
    /// </summary>
    internal sealed partial class About : Form
    {
        private static About m_x;

        /// <summary>
        /// The one dialog of the session, made again if it has been disposed.
        /// </summary>
        internal static About x
        {
            get { return m_x == null || m_x.IsDisposed ? (m_x = new About()) : m_x; }
        }

        public About()
        {
            InitializeComponent();

            Text = Lang.About;
            xAppName.Text = Notes.AppName;
            xHomePage.Text = Lang.HomePageUrl;
            xGetLicense.Text = Lang.GetLicenseUrl;
            xLicenseFile.Text = Path.GetFileNameWithoutExtension(Lang.LicenseFile);
            xRemind.Text = Lang.RemindToActivate;
        }

        /// <summary>
        /// The state is read again each time the dialog shows, so it follows the settings.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
                ShowState();

            base.OnVisibleChanged(e);
        }

        private void ShowState()
        {
            bool notActivated = Settings.Default.NotActivated;

            xEdition.Text = notActivated ? Lang.BasicVersion : Lang.ProVersion;
            xState.Text = notActivated ? Lang.NonActivatedVersion : Lang.ActivatedVersion;
            xRemind.Visible = xActivation.Visible = notActivated;
        }

        private static void Launch(string target)
        {
            try
            {
                Process.Start(target);
            }
            catch
            {
            }
        }

        private void xHomePage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Launch(Lang.HomePageUrl);
        }

        private void xGetLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Launch(Lang.GetLicenseUrl);
        }

        private void xLicenseFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Notes.AddIn_LaunchLicense();
        }

        /// <summary>
        /// Only the licence server decides: a refused key shows Lang.BadKey, an accepted one
        /// Lang.ThankYouRegister; neither changes the settings here.
        /// </summary>
        private void xActivate_Click(object sender, EventArgs e)
        {
            bool accepted;
            try
            {
                accepted = Licensing.LicenseServer.Activate(xKey.Text.Trim());
            }
            catch
            {
                MessageBox.Show(Lang.ConnectionError, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!accepted)
            {
                MessageBox.Show(Lang.BadKey, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            MessageBox.Show(Lang.ThankYouRegister, Notes.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
