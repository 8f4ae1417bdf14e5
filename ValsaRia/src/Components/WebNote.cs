/*
 * Displays one note in an embedded web browser and picks what to load from the note's stored type:
 * a link's URL, the file at FilePath for a web-archive or text note, or a blank page. The toolbar
 * lets the user navigate, open the address externally, and convert the note in the active book's
 * database into a link or a saved archive. For text notes, the document hosted in the browser is
 * reached through reflection as a Word document, so it can be saved when the note is unloaded. Two
 * settings-backed helpers read and store a Word toolbar flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ValsaRia.Core;

using Word = Microsoft.Office.Interop.Word;


namespace ValsaRia.Components
{
    /// <summary>
    /// The note's state lives in the active book's rows keyed by NoteID. Every method that branches
    /// on the note type reads it again from the database instead of caching it.
    /// </summary>
    class WebNote : NoteItem
    {

        public WebNote()
        {
            InitializeComponent();
        }

        #region ToolBox

        void back(object sender, EventArgs e)
        {
            web.GoBack();
        }

        void forward(object sender, EventArgs e)
        {
            web.GoForward();
        }

        /// <summary>
        /// Hands the address box text to the shell, which opens it with the system's default
        /// handler. Any exception from that call is swallowed.
        /// </summary>
        void @default(object sender, EventArgs e)
        {
            try
            {
                Process.Start(xURL.Text);
                return;
            }
            catch { }
        }

        void go(object sender, EventArgs e)
        {
            web.Navigate(xURL.Text);
        }

        /// <summary>
        /// Turns the note into a link to the page now shown. Type, packed state, extraction name
        /// and content are written as four separate updates, with the current URL stored as content
        /// so Load navigates to it next time.
        /// </summary>
        void asLink(object sender, EventArgs e)
        {
            Notes.ActiveBook.dbUpdate(NoteID, DBColumn.Type, NoteType.WebLink);
            Notes.ActiveBook.dbUpdate(NoteID, DBColumn.PackedState, "packed");
            Notes.ActiveBook.dbUpdate(NoteID, DBColumn.ExtractionName, String.Empty);
            Notes.ActiveBook.dbUpdate(NoteID, DBColumn.DataContent, web.Url.ToString());
        }


        /// <summary>
        /// A text note asks the browser's document to run its Save command. Other notes capture the
        /// current page into an archive file at FilePath; only when that succeeds is the note
        /// retyped as a web archive and the file's contents stored. The wait indicator is always
        /// switched off in finally, even after an error message.
        /// </summary>
        void asArchive(object sender, EventArgs e)
        {
            try
            {
                Extensions._wait(Notes.Application, true);

                if (Notes.ActiveBook.dbSelect(NoteID, DBColumn.Type).ToNoteType() == NoteType.Text)
                {
                    web.Document.ExecCommand("Save", false, null);
                }
                else if (SaveWebPageAsWebArchive(web.Url, FilePath))
                {
                    Notes.ActiveBook.dbUpdate(NoteID, DBColumn.Type, NoteType.WebArchive);
                    Notes.ActiveBook.dbUpdate(NoteID, DBColumn.PackedState, "unpacked");
                    // Marking the state as unpacked lets Load skip extracting the content again,
                    // since the file is already at FilePath.
                    Notes.ActiveBook.dbUpdateContent(NoteID, FilePath, DataEncoded.UTF8);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Extensions._wait(Notes.Application, false);
            }
        }

        /// <summary>
        /// Creates the COM object registered under the given class ID by late binding and has it
        /// build an MHTML body from the URL. Its stream is then written to FilePath. Returns true
        /// only when every call completes and false on any exception, so the caller updates the
        /// database only after the file is written.
        /// </summary>
        static bool SaveWebPageAsWebArchive(Uri uri, string FilePath)
        {
            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("{CD000001-8B95-11D1-82DB-00C04FB1625D}"));
                Object obj = Activator.CreateInstance(type);
                type.InvokeMember("CreateMHTMLBody", BindingFlags.InvokeMethod, null, obj, new object[] { uri.ToString(), CdoSuppressBGSounds, "", "" });
                Object ret = type.InvokeMember("GetStream", BindingFlags.InvokeMethod, null, obj, null);
                Type stType = ret.GetType();
                stType.InvokeMember("SaveToFile", BindingFlags.InvokeMethod, null, ret, new object[] { FilePath, 2 });
                obj = null;
                ret = null;

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Flag value passed as the second argument of CreateMHTMLBody.
        /// </summary>
        private const int CdoSuppressBGSounds = 0x00000002;
        private const int CdoSuppressObjects = 0x00000008;

        /// <summary>
        /// After each completed load, the address box is synced to the browser's URL. For a text
        /// note whose hosting application's version string starts with "11", an ExecWB command is
        /// sent to the ActiveX instance through late binding.
        /// </summary>
        private void web_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            {
                xURL.Text = web.Url.ToString();
                NoteType tpe = Notes.ActiveBook.dbSelect(NoteID, DBColumn.Type).ToNoteType();
                if (tpe == NoteType.Text)
                {
                    Word.Document doc = GetWordDocument();
                    if (doc != null && doc.Application.Version.StartsWith("11"))
                    {
                        Type wtp = web.ActiveXInstance.GetType();
                        wtp.InvokeMember("ExecWB",
                            BindingFlags.InvokeMethod,
                            null,
                            web.ActiveXInstance,
                            new object[] { 0x18, 2, null, null });
                    }
                }
            }
        }

        private void xURL_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                web.Navigate(xURL.Text);
            }
        }



        /// <summary>
        /// IsLoaded guards against loading twice. Archive and text notes are extracted from the
        /// database to FilePath unless the packed state reads exactly "unpacked", and any other
        /// value triggers extraction. The toolbar is hidden for those two types before the browser
        /// navigates to the file.
        /// </summary>
        public override void Load()
        {
            if (IsLoaded)
            {
                return;
            }

            NoteType tpe = Notes.ActiveBook.dbSelect(NoteID, DBColumn.Type).ToNoteType();
            if (tpe == NoteType.WebLink)
            {
                web.Navigate(Notes.ActiveBook.dbSelect(NoteID, DBColumn.DataContent));
            }
            else if (tpe == NoteType.WebArchive)
            {
                if (Notes.ActiveBook.dbSelect(NoteID, DBColumn.PackedState) != "unpacked")
                    Notes.ActiveBook.dbSelectContentToFile(NoteID, DataEncoded.UTF8);

                toolBox.Visible = false;

                web.Navigate(FilePath);
            }
            else if (tpe == NoteType.Text)
            {
                if (Notes.ActiveBook.dbSelect(NoteID, DBColumn.PackedState) != "unpacked")
                {
                    Notes.ActiveBook.dbSelectContentToFile(NoteID, DataEncoded.UTF8);
                }

                toolBox.Visible = false;


                web.Navigate(FilePath);
            }
            else
            {
                web.Navigate("about:blank");
            }

            base.Load();
        }

        /// <summary>
        /// Returns null unless the note is text. It reads the WebBrowser's non-public
        /// AxIWebBrowser2 property, then the Document property of the internal IWebBrowser2 type
        /// from the Windows Forms assembly. The result is cast with as, so a document that is not a
        /// Word document also yields null. Reflection failures show a message and return null.
        /// </summary>
        public Word.Document GetWordDocument()
        {
            NoteType tpe = Notes.ActiveBook.dbSelect(NoteID, DBColumn.Type).ToNoteType();
            if (tpe == NoteType.Text)
            {
                try
                {
                    Type webBrowserType = web.GetType();
                    BindingFlags NonPublic = BindingFlags.NonPublic | BindingFlags.Instance;
                    PropertyInfo pInfo = webBrowserType.GetProperty("AxIWebBrowser2", NonPublic);
                    object axIWebBrowser2 = pInfo.GetValue(web, null);
                    Type UnsafeIWebBrowser2 = Assembly.GetAssembly(typeof(WebBrowser)).GetType("System.Windows.Forms.UnsafeNativeMethods+IWebBrowser2");
                    PropertyInfo DocProperty = UnsafeIWebBrowser2.GetProperty("Document");
                    return DocProperty.GetValue(axIWebBrowser2, null) as Word.Document;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Saves a text note's hosted Word document only when it has unsaved changes. It then calls
        /// base.Unload and disposes this control, so the instance must not be used after Unload.
        /// </summary>
        public override void Unload()
        {
            NoteType tpe = Notes.ActiveBook.dbSelect(NoteID, DBColumn.Type).ToNoteType();
            if (tpe == NoteType.Text)
            {

                try
                {
                    Word.Document wDoc = GetWordDocument();
                    if (wDoc != null && !wDoc.Saved)
                    {
                        wDoc.Save();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

            }
            base.Unload();
            Dispose();
        }


        /// <summary>
        /// Returns a new WebNote on each call.
        /// </summary>
        internal static NoteItem FreeControl()
        {
            return new WebNote();
        }


        /// <summary>
        /// Reads the persisted flag from application settings.
        /// </summary>
        public static bool WordToolbarDisplayed()
        {
            return Properties.Settings.Default.WordToolbarDisplayed;
        }

        /// <summary>
        /// Stores the flag and saves the settings at once.
        /// </summary>
        public static void WordToolbarDisplayed(bool State)
        {
            Properties.Settings.Default.WordToolbarDisplayed = State;
            Properties.Settings.Default.Save();
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebNote));
            this.web = new System.Windows.Forms.WebBrowser();
            this.toolBox = new System.Windows.Forms.ToolStrip();
            this.xURL = new System.Windows.Forms.ToolStripTextBox();
            System.Windows.Forms.ToolStripButton toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.ToolStripButton toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.ToolStripButton toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.ToolStripButton toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.ToolStripButton toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.ToolStripButton toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // web
            // 
            resources.ApplyResources(this.web, "web");
            this.web.MinimumSize = new System.Drawing.Size(20, 20);
            this.web.Name = "web";
            this.web.ScriptErrorsSuppressed = true;
            this.web.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.web_DocumentCompleted);
            // 
            // toolBox
            // 
            resources.ApplyResources(this.toolBox, "toolBox");
            this.toolBox.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripButton5,
            toolStripButton6,
            toolStripButton4,
            this.xURL,
            toolStripButton1,
            toolStripButton3,
            toolStripButton2});
            this.toolBox.Name = "toolBox";
            // 
            // xURL
            // 
            resources.ApplyResources(this.xURL, "xURL");
            this.xURL.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.xURL.Name = "xURL";
            this.xURL.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.xURL.KeyDown += new System.Windows.Forms.KeyEventHandler(this.xURL_KeyDown);
            // 
            // toolStripButton5
            // 
            resources.ApplyResources(toolStripButton5, "toolStripButton5");
            toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButton5.Image = Properties.Resources._Back;
            toolStripButton5.Name = "toolStripButton5";
            toolStripButton5.Click += new System.EventHandler(this.back);
            // 
            // toolStripButton6
            // 
            resources.ApplyResources(toolStripButton6, "toolStripButton6");
            toolStripButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButton6.Image = Properties.Resources._Forward;
            toolStripButton6.Name = "toolStripButton6";
            toolStripButton6.Click += new System.EventHandler(this.forward);
            // 
            // toolStripButton4
            // 
            resources.ApplyResources(toolStripButton4, "toolStripButton4");
            toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButton4.Image = Properties.Resources._Default;
            toolStripButton4.Name = "toolStripButton4";
            toolStripButton4.Click += new System.EventHandler(this.@default);
            // 
            // toolStripButton1
            // 
            resources.ApplyResources(toolStripButton1, "toolStripButton1");
            toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButton1.Image = Properties.Resources._Go;
            toolStripButton1.Name = "toolStripButton1";
            toolStripButton1.Click += new System.EventHandler(this.go);
            // 
            // toolStripButton3
            // 
            resources.ApplyResources(toolStripButton3, "toolStripButton3");
            toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButton3.Image = Properties.Resources._Hyperlink;
            toolStripButton3.Name = "toolStripButton3";
            toolStripButton3.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            toolStripButton3.Click += new System.EventHandler(this.asLink);
            // 
            // toolStripButton2
            // 
            resources.ApplyResources(toolStripButton2, "toolStripButton2");
            toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButton2.Image = Properties.Resources._Mht;
            toolStripButton2.Name = "toolStripButton2";
            toolStripButton2.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            toolStripButton2.Click += new System.EventHandler(this.asArchive);
            // 
            // WebNote
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.web);
            this.Controls.Add(this.toolBox);
            this.Name = "WebNote";
            this.toolBox.ResumeLayout(false);
            this.toolBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.WebBrowser web;
        private System.Windows.Forms.ToolStrip toolBox;
        private System.Windows.Forms.ToolStripTextBox xURL;

        #endregion
    }
}
