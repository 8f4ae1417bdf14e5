/*
 * Hosts a UserControl in a topmost, sizable tool window that stays out of the taskbar. It is
 * hidden rather than destroyed when the user closes it. Setting DockPosition sizes the window from
 * the saved pane width and the primary screen's working area, then pins it to the left or right
 * edge.
 */
using System.Windows.Forms;
using ValsaRia.Core;
using Point = System.Drawing.Point;

namespace ValsaRia.Components
{
    /// <summary>
    /// Форма обозревателя заметок.
    /// </summary>
    internal sealed partial class ExternalTaskPane : Form
    {
        public ExternalTaskPane()
        {
            InitializeComponent();
        }

        public ExternalTaskPane(UserControl child, string Header)
        {
            InitializeComponent();

            Controls.Add(child);
            child.Dock = DockStyle.Fill;
            child.Show();

            Text = Header;
        }

        public DockStyle DockPosition
        {
            set
            {
                Width = Properties.Settings.Default.ViewerPaneWidth;
                // The window is 200 pixels shorter than the working area, and Top = 100 centres it
                // vertically within that.
                Height = Screen.PrimaryScreen.WorkingArea.Height - 200;

                Top = 100;

                if (value == DockStyle.Left)
                { Left = 0; }
                else if (value == DockStyle.Right)
                { Left = Screen.PrimaryScreen.WorkingArea.Width - Width; }
            }
        }

        private void TaskPane2003_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close started by the user is cancelled, so the same form can be shown again.
            // Closes for other reasons go ahead, and Hide runs in either case.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            Hide();
        }
    }
}
