/*
 * A user control that installs one package and reports the outcome through InstallDone.
 * StartInstall uses a copy under Folder\Packages when one exists; otherwise it opens ComponentFile
 * at ComponentDowloadingURL through a WebClient that every instance shares. A thread-pool delegate
 * copies the download to disk and runs the installer silently, then hands control back to the UI
 * thread through Invoke. That handoff uses delegates created in OnLoad, so OnLoad must run before
 * StartInstall. Each path ends by raising InstallDone, either directly or through OnInstallDone,
 * which shows the final state.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using RequiredComponentsInstaller.Properties;

namespace RequiredComponentsInstaller
{
    public partial class RequiredComponentControl : UserControl
    {
        /// <summary>
        /// StartInstall resets the state to OK, and whichever stage fails downgrades it;
        /// OnInstallDone turns it into status text.
        /// </summary>
        internal enum UserState { OK, CanceledByUser, ConnectionError, DownloadingError, InstallingError }

        public event EventHandler InstallDone;
        /// <summary>
        /// The static constructor replaces this client before attaching the handler, so a single
        /// client and a single handler serve every control; the control is told apart by the token
        /// passed to OpenReadAsync.
        /// </summary>
        static WebClient WC = new WebClient();

        bool m_PackageAlreadyInstalled;
        string m_ComponentFile;
        string m_ComponentDowloadingURL;
        string DownloadedFilePath;
        internal UserState InstalationState;
        int ExitCode = 0;
        Action<string> InstallAsync;
        Action OnInstallDoneAsync;
        Action<string> ChangeStatusText;

        static RequiredComponentControl()
        {
            WC = new WebClient();
            WC.OpenReadCompleted += new OpenReadCompletedEventHandler(WebClient_OpenReadCompleted);

        }

        public RequiredComponentControl()
        {
            this.InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Background threads reach the UI only through these delegates, which stay null until
            // OnLoad has run.
            ChangeStatusText = new Action<string>(setStatusText);
            OnInstallDoneAsync = new Action(OnInstallDone);
            InstallAsync = new Action<String>(InstallingProcess);
        }

        /// <summary>
        /// On cancellation or error this reports back at once; otherwise it moves copying and
        /// installing onto a pool thread so the UI thread is not blocked.
        /// </summary>
        static void WebClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            var rcc = e.UserState as RequiredComponentControl;
            if (e.Cancelled || e.Error != null)
            {
                rcc.InstalationState = e.Cancelled ? UserState.CanceledByUser : UserState.ConnectionError;
                rcc.Invoke(rcc.OnInstallDoneAsync);
                return;
            }
            Action asyncAction = () =>
            {
                string fileName = rcc.DownloadedFilePath;
                var t = DateTime.Now.TimeOfDay;
                long totalBytes = 0;
                byte[] buffer = new byte[2048];
                // With 5-second timeouts, a stalled read throws into the catch below and is
                // recorded as a download error.
                e.Result.ReadTimeout = e.Result.WriteTimeout = 5000;
                using (BinaryReader reader = new BinaryReader(e.Result))
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                using (BinaryWriter writer = new BinaryWriter(fs))
                {
                    try
                    {
                        int current;
                        // The copy runs in 2048-byte chunks and updates the status after each one;
                        // for example, 3,145,728 bytes after 2 seconds shows 1536.0 KB/s and 3.00
                        // MB.
                        while ((current = reader.Read(buffer, 0, 2048)) > 0)
                        {
                            writer.Write(buffer, 0, current);
                            writer.Flush();
                            totalBytes += current;
                            double totalSeconds = (DateTime.Now.TimeOfDay - t).TotalSeconds;
                            rcc.Invoke(rcc.ChangeStatusText, string.Format("Downloading...                  {0:F1} KB/s     {1:F2} MB", totalBytes / totalSeconds / 1024, totalBytes / 1024d / 1024d));
                        }
                    }
                    catch
                    {
                        // CancelInstall sets CanceledByUser before the stream fails, and that
                        // state is kept here rather than overwritten.
                        if (rcc.InstalationState != UserState.CanceledByUser)
                            rcc.InstalationState = UserState.DownloadingError;
                    }
                }
                // The installer runs only after a clean copy, on this same pool thread.
                if (rcc.InstalationState == UserState.OK)
                    rcc.InstallAsync(fileName);
            };
            // The callback fires after both the download and the install have finished.
            asyncAction.BeginInvoke(InstallDoneAsyncCallbak, rcc);
        }
        /// <summary>
        /// The download path and the local-package path share this callback; AsyncState carries the
        /// control whose result is reported.
        /// </summary>
        static void InstallDoneAsyncCallbak(IAsyncResult ar)
        {
            RequiredComponentControl rcc = ar.AsyncState as RequiredComponentControl;
            rcc.Invoke(rcc.OnInstallDoneAsync);
        }

        public void StartInstall()
        {
            try
            {
                // This reports success without any network access, and the InstallDone handler
                // runs inside this call.
                if (PackageAlreadyInstalled)
                {
                    this.InstalationState = UserState.OK;
                    ExitCode = 0;
                    status.Text = @"skip - already installed.";
                    status.Visible = true;
                    label.Image = Resources.done;
                    if (InstallDone != null)
                        InstallDone(this, null);
                    return;
                }
                InstalationState = UserState.OK;
                DownloadedFilePath = Path.Combine(GUI.Folder, ComponentFile);
                status.Text = @"Connecting...";
                status.Visible = true;
                // A package in the Packages subfolder takes priority; a download goes to
                // Folder\ComponentFile instead.
                string localPackagePath = Path.Combine(GUI.Folder, @"Packages\" + ComponentFile);
                if (File.Exists(localPackagePath))
                    InstallAsync.BeginInvoke(localPackagePath, InstallDoneAsyncCallbak, this);
                else
                    WC.OpenReadAsync(new Uri(Path.Combine(ComponentDowloadingURL, ComponentFile)), this);
            }
            catch
            {
                // Any exception while starting, such as a bad URL, is reported as a connection
                // error synchronously on the caller's thread.
                InstalationState = UserState.ConnectionError;
                OnInstallDone();
                return;
            }
        }

        /// <summary>
        /// This runs on a pool thread. A path ending in "exe" gets /q and any other path gets
        /// /quiet, and the thread blocks until the process exits.
        /// </summary>
        private void InstallingProcess(string File)
        {
            try
            {
                this.Invoke(ChangeStatusText, "Installing...");
                string ext = ".msi";
                if (File.EndsWith("exe", StringComparison.InvariantCultureIgnoreCase))
                    ext = ".exe";
                using (Process p = Process.Start(File, (ext == ".exe") ? @"/q" : @"/quiet"))
                {
                    p.WaitForExit();
                    ExitCode = p.ExitCode;
                }
                // Exit codes 0 and 1638 both count as OK; any other code is an installing error,
                // and the code is kept for the status text.
                InstalationState = ((ExitCode == 0 || ExitCode == 1638) ? UserState.OK : UserState.InstallingError);
            }
            catch
            {
                InstalationState = UserState.InstallingError;
            }
            return;
        }

        /// <summary>
        /// The state is set before cancelling so the download handler keeps CanceledByUser;
        /// CancelAsync acts on the client that all controls share.
        /// </summary>
        public void CancelInstall()
        {
            InstalationState = UserState.CanceledByUser;
            WC.CancelAsync();
        }

        private void OnInstallDone()
        {
            // Any nonzero exit code is appended to the message, so a 1638 success also shows its
            // code.
            status.Text = InstalationState == UserState.OK ? "Instalation completed succesfully" : "Instalation failed: " + (InstalationState == UserState.CanceledByUser ? "Canceled by user" : InstalationState == UserState.ConnectionError ? "Connection error" : InstalationState == UserState.DownloadingError ? "Downloading error" : InstalationState == UserState.InstallingError ? "Installing error" : "");
            if (ExitCode != 0)
                status.Text += " ExitCode: " + ExitCode;
            status.Visible = !(InstalationState == UserState.OK);
            label.Image = (InstalationState == UserState.OK) ? Resources.done : Resources.error;
            this.Refresh();
            // This blocks the UI thread for half a second after repainting, before InstallDone
            // lets the next component start.
            Thread.Sleep(500);
            if (InstallDone != null)
                InstallDone(this, null);
        }

        public bool PackageAlreadyInstalled
        {
            get { return m_PackageAlreadyInstalled; }
            set { m_PackageAlreadyInstalled = value; }
        }
        public string ComponentFile
        {
            get { return m_ComponentFile; }
            set { m_ComponentFile = value; }
        }
        public string ComponentName
        {
            get { return label.Text; }
            set { label.Text = value; }
        }
        public string ComponentDowloadingURL
        {
            get { return m_ComponentDowloadingURL; }
            set { m_ComponentDowloadingURL = value; }
        }

        /// <summary>
        /// The target of ChangeStatusText; it touches the control and so is reached through Invoke.
        /// </summary>
        void setStatusText(string arg)
        {
            status.Text = arg;
        }
    }
}
