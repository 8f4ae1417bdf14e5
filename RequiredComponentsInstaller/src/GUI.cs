/*
 * Windows Forms entry point that installs a fixed set of components one after another, each shown
 * on the form as a RequiredComponentControl. Main takes the working folder from the first argument
 * or from the application's base directory. OnLoad marks which controls count as already
 * installed, queues the ones to run and starts the chain. NextOne then moves through the queue:
 * each control's InstallDone event calls it back, and the shared static InstallationSuccess
 * records whether any step failed. The program exits by itself only if every step succeeded;
 * otherwise it leaves the form open with just a close button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace RequiredComponentsInstaller
{
    public partial class GUI : Form
    {
        #region installed
        /// <summary>
        /// Each flag is true when that Office version's Excel InstallRoot key has a Path value,
        /// because GetValue returns the null default when the key or value is missing.
        /// </summary>
        static bool Office2003Installed = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\11.0\Excel\InstallRoot", "Path", null) != null);
        static bool Office2007Installed = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\12.0\Excel\InstallRoot", "Path", null) != null);
        static bool Office2010Installed = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\14.0\Excel\InstallRoot", "Path", null) != null);

        static bool installed_vsto2 = false;
        static bool installed_vsto3 = false;
        static bool installed_vsto3sp1 = false;
        #endregion
        internal static bool InstallationSuccess = true;
        internal static string Folder;
        Queue<RequiredComponentControl> queueComponents;
        RequiredComponentControl current;

        static GUI()
        {
            // This runs after the field initializers, so the Wow6432Node view is read only when
            // the native view found nothing.
            if (!Office2010Installed)
                Office2010Installed = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Office\14.0\Excel\InstallRoot", "Path", null) != null);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Each control looks for its Packages subfolder under Folder and saves its downloads
            // there.
            GUI.Folder = (args.Length > 0) ? args[0] : AppDomain.CurrentDomain.BaseDirectory;
            Application.Run(new GUI());
        }

        public GUI()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            queueComponents = new Queue<RequiredComponentControl>();

            vsto20.PackageAlreadyInstalled = installed_vsto2;
            vsto30.PackageAlreadyInstalled = installed_vsto3;
            vsto30sp1.PackageAlreadyInstalled = installed_vsto3sp1;
            pias2003.PackageAlreadyInstalled = false;
            pias2007.PackageAlreadyInstalled = false;

            vsto30.Enabled = true;
            vsto30sp1.Enabled = true;
            // Queue order is install order: VSTO 3.0, then its SP1, then the 2007 PIAs when Office
            // 2007 was detected.
            queueComponents.Enqueue(vsto30);
            queueComponents.Enqueue(vsto30sp1);

            if (Office2007Installed)
            {
                pias2007.Enabled = true;
                queueComponents.Enqueue(pias2007);
            }
            // A null sender starts the chain without recording a result for any control.
            NextOne(null, null);
        }

        private void NextOne(object sender, EventArgs e)
        {
            if (sender != null)
            {
                RequiredComponentControl rcc = (RequiredComponentControl)sender;
                // Once this is false it is never set back, so a single failure marks the whole run
                // as failed.
                if (rcc.InstalationState != RequiredComponentControl.UserState.OK)
                    InstallationSuccess = false;
            }
            if (queueComponents.Count > 0)
            {
                current = queueComponents.Dequeue();
                // The handler is attached before StartInstall because an already-installed control
                // raises InstallDone synchronously inside StartInstall, which re-enters NextOne.
                current.InstallDone += NextOne;
                current.StartInstall();
            }
            else if (InstallationSuccess)
                Application.Exit();
            else
            {
                // On failure the form stays open so the user can read each control's status.
                button1.Visible = false;
                this.progress.Visible = false;
                button_close.Visible = true;
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // The queue is cleared first so that when the cancelled control reports back, NextOne
            // has nothing left to start.
            queueComponents.Clear();
            if(current != null)
                current.CancelInstall();
            DialogResult = DialogResult.Cancel;
            Application.Exit();
        }

        private void Close_Click(object sender, EventArgs e)
        {
            queueComponents.Clear();
            DialogResult = DialogResult.OK;
            Application.Exit();

        }
    }
}
