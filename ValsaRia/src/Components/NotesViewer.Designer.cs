namespace ValsaRia.Components
{
    partial class NotesViewer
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
            this.components = new System.ComponentModel.Container();
            this.xTitle = new System.Windows.Forms.Label();
            this.xTabs = new System.Windows.Forms.TabControl();
            this.xTabsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.xRename = new System.Windows.Forms.ToolStripMenuItem();
            this.xSaveTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.xSplitter = new System.Windows.Forms.Splitter();
            this.xAttachments = new System.Windows.Forms.ListView();
            this.xAttachmentsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.xRenameAttachment = new System.Windows.Forms.ToolStripMenuItem();
            this.xIcons = new System.Windows.Forms.ImageList(this.components);
            this.xTabsMenu.SuspendLayout();
            this.xAttachmentsMenu.SuspendLayout();
            this.SuspendLayout();
            this.xTitle.AutoEllipsis = true;
            this.xTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.xTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.xTitle.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.xTitle.Size = new System.Drawing.Size(250, 20);
            this.xTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.xTabs.ContextMenuStrip = this.xTabsMenu;
            this.xTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xTabs.SelectedIndex = 0;
            this.xTabs.Selected += new System.Windows.Forms.TabControlEventHandler(this.xTabs_Selected);
            this.xTabs.Enter += new System.EventHandler(this.xTabs_Enter);
            this.xTabsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.xRename,
            this.xSaveTemplate});
            this.xTabsMenu.Opening += new System.ComponentModel.CancelEventHandler(this.xTabsMenu_Opening);
            this.xRename.Image = global::ValsaRia.Properties.Resources._RenameNote;
            this.xRename.Click += new System.EventHandler(this.RenameNote);
            this.xSaveTemplate.Image = global::ValsaRia.Properties.Resources.templates;
            this.xSaveTemplate.Click += new System.EventHandler(this.SaveAsTemplate);
            this.xSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.xSplitter.TabStop = false;
            this.xAttachments.ContextMenuStrip = this.xAttachmentsMenu;
            this.xAttachments.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.xAttachments.HideSelection = false;
            this.xAttachments.MultiSelect = false;
            this.xAttachments.Size = new System.Drawing.Size(250, 90);
            this.xAttachments.SmallImageList = this.xIcons;
            this.xAttachments.UseCompatibleStateImageBehavior = false;
            this.xAttachments.View = System.Windows.Forms.View.List;
            this.xAttachments.DoubleClick += new System.EventHandler(this.xAttachments_DoubleClick);
            this.xAttachments.Enter += new System.EventHandler(this.xAttachments_Enter);
            this.xAttachmentsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.xRenameAttachment});
            this.xAttachmentsMenu.Opening += new System.ComponentModel.CancelEventHandler(this.xAttachmentsMenu_Opening);
            this.xRenameAttachment.Image = global::ValsaRia.Properties.Resources._RenameNote;
            this.xRenameAttachment.Click += new System.EventHandler(this.RenameNote);
            this.xIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.xIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.xIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.xTabs);
            this.Controls.Add(this.xSplitter);
            this.Controls.Add(this.xAttachments);
            this.Controls.Add(this.xTitle);
            this.Name = "NotesViewer";
            this.Size = new System.Drawing.Size(250, 400);
            this.xTabsMenu.ResumeLayout(false);
            this.xAttachmentsMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.Label xTitle;
        private System.Windows.Forms.TabControl xTabs;
        private System.Windows.Forms.ContextMenuStrip xTabsMenu;
        private System.Windows.Forms.ToolStripMenuItem xRename;
        private System.Windows.Forms.ToolStripMenuItem xSaveTemplate;
        private System.Windows.Forms.Splitter xSplitter;
        private System.Windows.Forms.ListView xAttachments;
        private System.Windows.Forms.ContextMenuStrip xAttachmentsMenu;
        private System.Windows.Forms.ToolStripMenuItem xRenameAttachment;
        private System.Windows.Forms.ImageList xIcons;
    }
}
