namespace ValsaRia.Components
{
    partial class NotesSearcher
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.xTop = new System.Windows.Forms.TableLayoutPanel();
            this.xText = new System.Windows.Forms.TextBox();
            this.xFind = new System.Windows.Forms.Button();
            this.xResults = new System.Windows.Forms.ListView();
            this.xAddress = new System.Windows.Forms.ColumnHeader();
            this.xName = new System.Windows.Forms.ColumnHeader();
            this.xTop.SuspendLayout();
            this.SuspendLayout();
            this.xTop.AutoSize = true;
            this.xTop.ColumnCount = 2;
            this.xTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.xTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.xTop.Controls.Add(this.xText, 0, 0);
            this.xTop.Controls.Add(this.xFind, 1, 0);
            this.xTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.xTop.RowCount = 1;
            this.xTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.xText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.xText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.xText_KeyDown);
            this.xFind.AutoSize = true;
            this.xFind.Image = global::ValsaRia.Properties.Resources._Search;
            this.xFind.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.xFind.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.xFind.UseVisualStyleBackColor = true;
            this.xFind.Click += new System.EventHandler(this.Search);
            this.xResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.xAddress,
            this.xName});
            this.xResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xResults.FullRowSelect = true;
            this.xResults.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.xResults.HideSelection = false;
            this.xResults.MultiSelect = false;
            this.xResults.UseCompatibleStateImageBehavior = false;
            this.xResults.View = System.Windows.Forms.View.Details;
            this.xResults.ItemActivate += new System.EventHandler(this.xResults_ItemActivate);
            this.xAddress.Width = 100;
            this.xName.Width = 140;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.xResults);
            this.Controls.Add(this.xTop);
            this.Name = "NotesSearcher";
            this.Size = new System.Drawing.Size(250, 400);
            this.xTop.ResumeLayout(false);
            this.xTop.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel xTop;
        private System.Windows.Forms.TextBox xText;
        private System.Windows.Forms.Button xFind;
        private System.Windows.Forms.ListView xResults;
        private System.Windows.Forms.ColumnHeader xAddress;
        private System.Windows.Forms.ColumnHeader xName;
    }
}
