namespace ValsaRia.Components
{
    partial class About
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.xLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.xAppName = new System.Windows.Forms.Label();
            this.xEdition = new System.Windows.Forms.Label();
            this.xState = new System.Windows.Forms.Label();
            this.xHomePage = new System.Windows.Forms.LinkLabel();
            this.xGetLicense = new System.Windows.Forms.LinkLabel();
            this.xLicenseFile = new System.Windows.Forms.LinkLabel();
            this.xRemind = new System.Windows.Forms.Label();
            this.xActivation = new System.Windows.Forms.FlowLayoutPanel();
            this.xKey = new System.Windows.Forms.TextBox();
            this.xActivate = new System.Windows.Forms.Button();
            this.xOK = new System.Windows.Forms.Button();
            this.xLayout.SuspendLayout();
            this.xActivation.SuspendLayout();
            this.SuspendLayout();
            this.xLayout.AutoSize = true;
            this.xLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.xLayout.Controls.Add(this.xAppName);
            this.xLayout.Controls.Add(this.xEdition);
            this.xLayout.Controls.Add(this.xState);
            this.xLayout.Controls.Add(this.xHomePage);
            this.xLayout.Controls.Add(this.xGetLicense);
            this.xLayout.Controls.Add(this.xLicenseFile);
            this.xLayout.Controls.Add(this.xRemind);
            this.xLayout.Controls.Add(this.xActivation);
            this.xLayout.Controls.Add(this.xOK);
            this.xLayout.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.xLayout.Location = new System.Drawing.Point(0, 0);
            this.xLayout.Padding = new System.Windows.Forms.Padding(9);
            this.xLayout.WrapContents = false;
            this.xAppName.AutoSize = true;
            this.xAppName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.xEdition.AutoSize = true;
            this.xState.AutoSize = true;
            this.xHomePage.AutoSize = true;
            this.xHomePage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.xHomePage_LinkClicked);
            this.xGetLicense.AutoSize = true;
            this.xGetLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.xGetLicense_LinkClicked);
            this.xLicenseFile.AutoSize = true;
            this.xLicenseFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.xLicenseFile_LinkClicked);
            this.xRemind.AutoSize = true;
            this.xRemind.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
            this.xActivation.AutoSize = true;
            this.xActivation.Controls.Add(this.xKey);
            this.xActivation.Controls.Add(this.xActivate);
            this.xActivation.WrapContents = false;
            this.xKey.Size = new System.Drawing.Size(260, 20);
            this.xActivate.AutoSize = true;
            this.xActivate.Text = "Activate";
            this.xActivate.UseVisualStyleBackColor = true;
            this.xActivate.Click += new System.EventHandler(this.xActivate_Click);
            this.xOK.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.xOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.xOK.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
            this.xOK.Size = new System.Drawing.Size(75, 23);
            this.xOK.Text = "OK";
            this.xOK.UseVisualStyleBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.xOK;
            this.Controls.Add(this.xLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.xActivation.ResumeLayout(false);
            this.xActivation.PerformLayout();
            this.xLayout.ResumeLayout(false);
            this.xLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel xLayout;
        private System.Windows.Forms.Label xAppName;
        private System.Windows.Forms.Label xEdition;
        private System.Windows.Forms.Label xState;
        private System.Windows.Forms.LinkLabel xHomePage;
        private System.Windows.Forms.LinkLabel xGetLicense;
        private System.Windows.Forms.LinkLabel xLicenseFile;
        private System.Windows.Forms.Label xRemind;
        private System.Windows.Forms.FlowLayoutPanel xActivation;
        private System.Windows.Forms.TextBox xKey;
        private System.Windows.Forms.Button xActivate;
        private System.Windows.Forms.Button xOK;
    }
}
