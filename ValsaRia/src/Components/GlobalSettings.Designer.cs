namespace ValsaRia.Components
{
    partial class GlobalSettings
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
            this.xWordToolbar = new System.Windows.Forms.CheckBox();
            this.xOK = new System.Windows.Forms.Button();
            this.xCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.xWordToolbar.AutoSize = true;
            this.xWordToolbar.Location = new System.Drawing.Point(12, 12);
            this.xWordToolbar.UseVisualStyleBackColor = true;
            this.xOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.xOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.xOK.Location = new System.Drawing.Point(116, 56);
            this.xOK.Size = new System.Drawing.Size(75, 23);
            this.xOK.Text = "OK";
            this.xOK.UseVisualStyleBackColor = true;
            this.xOK.Click += new System.EventHandler(this.xOK_Click);
            this.xCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.xCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.xCancel.Location = new System.Drawing.Point(197, 56);
            this.xCancel.Size = new System.Drawing.Size(75, 23);
            this.xCancel.Text = "Cancel";
            this.xCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.xOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.xCancel;
            this.ClientSize = new System.Drawing.Size(284, 91);
            this.Controls.Add(this.xCancel);
            this.Controls.Add(this.xOK);
            this.Controls.Add(this.xWordToolbar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GlobalSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox xWordToolbar;
        private System.Windows.Forms.Button xOK;
        private System.Windows.Forms.Button xCancel;
    }
}
