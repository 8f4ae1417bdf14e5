// Stand-in for Word's object model (Microsoft.Office.Interop.Word): a document is its text, read
// from the file it opens and written to its file by Save and SaveAs.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public enum WdNewDocumentType { wdNewBlankDocument = 0, wdNewWebPage = 1, wdNewEmailMessage = 2, wdNewFrameset = 3, wdNewXMLDocument = 4 }
    public enum WdOriginalFormat { wdWordDocument = 0, wdOriginalDocumentFormat = 1, wdPromptUser = 2 }
    public enum WdSaveFormat { wdFormatDocument = 0, wdFormatTemplate = 1, wdFormatText = 2, wdFormatRTF = 6, wdFormatHTML = 8, wdFormatWebArchive = 9, wdFormatXMLDocument = 12 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }
    public enum WdWindowState { wdWindowStateNormal = 0, wdWindowStateMaximize = 1, wdWindowStateMinimize = 2 }

    public interface Application
    {
        string Version { get; }
        Documents Documents { get; }
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public class ApplicationClass : Application
    {
        /// <summary>Host: the version every new Word reports ("11.0" is Word 2003).</summary>
        public static string InstalledVersion = "12.0";

        /// <summary>
        /// The version comes from InstalledVersion rather than from an installed Word, and no Word
        /// process is started, whereas the real class launches Word.
        /// </summary>
        public ApplicationClass() { Version = InstalledVersion; Documents = new Documents(this); }

        public string Version { get; private set; }
        public Documents Documents { get; private set; }

        /// <summary>Closes this Word's documents, saving them only when SaveChanges says so.</summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (DocumentClass doc in Documents.list.ToArray())
                doc.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
        }
    }

    public class Documents
    {
        readonly ApplicationClass app;
        internal readonly List<DocumentClass> list = new List<DocumentClass>();

        internal Documents(ApplicationClass app) { this.app = app; }

        public int Count => list.Count;

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // Only FileName is used. The file is read as plain text, whereas Word parses the
            // document's own format and honours ReadOnly, the passwords, Format and the other
            // options.
            string path = Path.GetFullPath(DocumentClass.FileNameOf(FileName));
            return new DocumentClass(app, File.ReadAllText(path), path);
        }

        /// <summary>A new document, holding the text of Template when that names a file.</summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            // Template's file becomes the body as plain text, and DocumentType is ignored. Word
            // instead builds the document from a template file and makes the type DocumentType
            // asks for.
            return new DocumentClass(app, Template is string ? File.ReadAllText((string)Template) : string.Empty, null);
        }
    }

    public interface Document
    {
        Application Application { get; }
        string Name { get; }
        string FullName { get; }
        bool Saved { get; set; }
        Range Content { get; }
        Characters Characters { get; }
        Window ActiveWindow { get; }
        Range Range(ref object Start, ref object End);
        void Save();
        void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    /// <summary>A document: its text, ending in Word's final paragraph mark "\r" (not written to the file).</summary>
    public class DocumentClass : Document
    {
        /// <summary>Host: the documents Word has open (until closed), in the order they were opened.</summary>
        public static readonly List<DocumentClass> OpenDocuments = new List<DocumentClass>();

        static int created;
        readonly ApplicationClass app;
        readonly string name;
        string path;
        internal string text;

        /// <summary>A new blank document in a new Word.</summary>
        public DocumentClass() : this(new ApplicationClass(), string.Empty, null) { }

        internal DocumentClass(ApplicationClass app, string text, string path)
        {
            this.app = app;
            this.text = text + "\r";
            this.path = path;
            name = "Document" + (++created);
            Saved = true;
            ActiveWindow = new Window();
            app.Documents.list.Add(this);
            OpenDocuments.Add(this);
        }

        public Application Application => app;
        public string Name => path == null ? name : Path.GetFileName(path);
        public string FullName => path ?? name;
        public bool Saved { get; set; }
        public Window ActiveWindow { get; private set; }
        public Range Content => new Range(this, 0, text.Length);
        public Characters Characters => new Characters(this);

        public Range Range(ref object Start, ref object End)
        {
            int start = Arg.Int(Start, 0), end = Arg.Int(End, text.Length);
            if (start < 0 || end > text.Length || start > end)
                throw new ArgumentOutOfRangeException("Start", "The range " + start + ".." + end + " is outside the document.");
            return new Range(this, start, end);
        }

        /// <summary>
        /// A document that has never been saved throws here, whereas Word asks the user for a file
        /// name.
        /// </summary>
        public void Save() => Write(path ?? throw new InvalidOperationException("The document has no file yet: use SaveAs."));

        /// <summary>
        /// FileFormat and every other option are ignored, so the text is always written plain,
        /// whereas Word writes the format that FileFormat names.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks) => Write(Path.GetFullPath(FileNameOf(FileName)));

        /// <summary>Closes the document, saving it first only for true or wdSaveChanges.</summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (SaveChanges is bool ? (bool)SaveChanges : Arg.Int(SaveChanges, 0) == (int)WdSaveOptions.wdSaveChanges) Save();
            app.Documents.list.Remove(this);
            OpenDocuments.Remove(this);
        }

        void Write(string file)
        {
            File.WriteAllText(file, text.Substring(0, text.Length - 1));
            path = file;
            Saved = true;
        }

        /// <summary>Replaces start..end with value, keeping the final paragraph mark.</summary>
        internal void Edit(int start, int end, string value)
        {
            text = text.Substring(0, start) + value + text.Substring(end);
            if (!text.EndsWith("\r")) text += "\r";
            Saved = false;
        }

        internal static string FileNameOf(object fileName) => fileName as string ?? throw new ArgumentException("A file name is needed.");
    }

    public class Range
    {
        readonly DocumentClass doc;

        internal Range(DocumentClass doc, int start, int end) { this.doc = doc; Start = start; End = end; }

        public int Start { get; private set; }
        public int End { get; private set; }

        public string Text
        {
            get
            {
                int start = Math.Min(Start, doc.text.Length);
                return doc.text.Substring(start, Math.Min(End, doc.text.Length) - start);
            }
            set
            {
                doc.Edit(Start, Math.Min(End, doc.text.Length), value);
                End = Start + value.Length;
            }
        }

        /// <summary>Inserts at the start; the range grows to hold the new text.</summary>
        public void InsertBefore(string Text)
        {
            doc.Edit(Start, Start, Text);
            End += Text.Length;
        }

        /// <summary>Inserts at the end; the range grows to hold the new text.</summary>
        public void InsertAfter(string Text)
        {
            doc.Edit(End, End, Text);
            End += Text.Length;
        }

        /// <summary>Puts the text of the file in place of the range.</summary>
        public void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment) => Text = File.ReadAllText(FileName);
    }

    public class Characters
    {
        readonly DocumentClass doc;

        internal Characters(DocumentClass doc) { this.doc = doc; }

        public int Count => doc.text.Length;
    }

    /// <summary>A document's window; hidden until made visible, as when Word is automated.</summary>
    public class Window
    {
        public bool Visible { get; set; }
        public WdWindowState WindowState { get; set; }
    }
}
