// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): the application, its workbooks
// and their worksheets, kept in memory; ExcelRange.cs has the cells, ExcelFile.cs the workbook file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlDirection { xlDown = -4121, xlToLeft = -4159, xlToRight = -4161, xlUp = -4162 }
    public enum XlFindLookIn { xlFormulas = -4123, xlComments = -4144, xlValues = -4163 }
    public enum XlLookAt { xlWhole = 1, xlPart = 2 }
    public enum XlMousePointer { xlDefault = -4143, xlNorthwestArrow = 1, xlWait = 2, xlIBeam = 3 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
    public enum XlSheetType { xlWorksheet = -4167, xlChart = -4109 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void WorkbookEvents_BeforeCloseEventHandler(ref bool Cancel);

    /// <summary>
    /// Excel, created by the host with the version it plays ("11.0" is Excel 2003, "12.0" Excel 2007).
    /// Selection, ActiveCell and ActiveSheet are those of the active workbook's active sheet.
    /// </summary>
    public class Application
    {
        public Application(string version)
        {
            Version = version;
            Workbooks = new Workbooks(this);
        }

        public string Version { get; }
        public Workbooks Workbooks { get; }
        public CommandBars CommandBars { get; } = new CommandBars();
        public LanguageSettings LanguageSettings { get; } = new LanguageSettings();
        public Workbook ActiveWorkbook { get; internal set; }
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public bool ScreenUpdating { get; set; } = true;
        public XlWindowState WindowState { get; set; } = XlWindowState.xlMaximized;
        /// <summary>The main window's handle; 0 unless the host sets one.</summary>
        public int Hwnd { get; set; }
        /// <summary>Where Save puts a workbook that has no file yet.</summary>
        public string DefaultFilePath { get; set; } = Environment.CurrentDirectory;
        public object ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public Range ActiveCell => (ActiveSheet as Worksheet)?.activeCell;
        public object Selection => (ActiveSheet as Worksheet)?.selection;

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        internal void OnWorkbookOpen(Workbook wb) => WorkbookOpen?.Invoke(wb);
        internal void OnSelectionChange(Worksheet ws, Range target) => SheetSelectionChange?.Invoke(ws, target);
        internal static COMException Fail(string what) => new COMException(what, unchecked((int)0x800A03EC));
    }

    public class Workbooks : IEnumerable
    {
        readonly Application app;
        internal readonly List<Workbook> list = new List<Workbook>();
        int created;

        internal Workbooks(Application app) { this.app = app; }

        public int Count => list.Count;
        /// <summary>A workbook by name or 1-based number; a missing one throws.</summary>
        public Workbook this[object Index] => Arg.Item(list, Index, b => b.Name);
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();

        /// <summary>Host: a new active workbook "BookN" of three sheets.</summary>
        public Workbook Add(object Template = null)
        {
            Workbook wb = new Workbook(app, "Book" + (++created), null);
            for (int i = 0; i < 3; i++) wb.NewSheet(i, null);
            wb.active = wb.sheets[0];
            list.Add(wb);
            wb.Activate();
            return wb;
        }

        /// <summary>Host: opens a workbook file, makes it active and raises WorkbookOpen; one already open is just activated.</summary>
        public Workbook Open(string Filename)
        {
            string path = System.IO.Path.GetFullPath(Filename);
            Workbook wb = list.Find(b => string.Equals(b.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (wb == null)
            {
                list.Add(wb = WorkbookFile.Load(app, path));
                wb.Activate();
                app.OnWorkbookOpen(wb);
            }
            wb.Activate();
            return wb;
        }
    }

    public class Workbook
    {
        internal readonly Application app;
        internal readonly List<Worksheet> sheets = new List<Worksheet>();
        internal Worksheet active;
        internal int sheetsCreated;
        readonly string name;
        string path;

        internal Workbook(Application app, string name, string path)
        {
            this.app = app;
            this.name = name;
            this.path = path;
        }

        public Application Application => app;
        public string Name => path == null ? name : System.IO.Path.GetFileName(path);
        /// <summary>The file once saved or opened, else the bare name.</summary>
        public string FullName => path ?? name;
        /// <summary>False once anything in the workbook changes, true again when saved.</summary>
        public bool Saved { get; set; } = true;
        public Sheets Sheets => new Sheets(this);
        public Sheets Worksheets => new Sheets(this);
        public object ActiveSheet => active;
        public event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
        public void Activate() => app.ActiveWorkbook = this;

        /// <summary>Saves to the workbook's file; one never saved goes to DefaultFilePath under its name.</summary>
        public void Save() => SaveAs(path ?? System.IO.Path.Combine(app.DefaultFilePath, name + (app.Version.StartsWith("11") ? ".xls" : ".xlsx")));

        public void SaveAs(string Filename)
        {
            string file = System.IO.Path.GetFullPath(Filename);
            WorkbookFile.Save(this, file);
            path = file;
            Saved = true;
        }

        /// <summary>
        /// Host: raises BeforeClose (a handler may cancel), saves when SaveChanges is true (as
        /// Filename, if given), else drops unsaved changes as "Don't Save" does, and closes.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            bool cancel = false;
            BeforeClose?.Invoke(ref cancel);
            if (cancel) return;
            if (Arg.Bool(SaveChanges, false))
            {
                if (Arg.Given(Filename)) SaveAs(Filename.ToString());
                else Save();
            }
            List<Workbook> open = app.Workbooks.list;
            open.Remove(this);
            if (app.ActiveWorkbook == this) app.ActiveWorkbook = open.Count > 0 ? open[open.Count - 1] : null;
        }

        internal Worksheet NewSheet(int index, string sheetName)
        {
            int n = ++sheetsCreated;
            for (; sheetName == null; n++) if (Find("Sheet" + n) == null) sheetName = "Sheet" + n;
            Worksheet ws = new Worksheet(this, sheetName);
            sheets.Insert(index, ws);
            return ws;
        }

        internal Worksheet Find(string sheetName) => sheets.Find(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));
    }

    public class Sheets : IEnumerable
    {
        readonly Workbook book;

        internal Sheets(Workbook book) { this.book = book; }

        public int Count => book.sheets.Count;
        /// <summary>A sheet by name or 1-based number; a missing one throws, as in Excel.</summary>
        public object this[object Index] => Arg.Item(book.sheets, Index, ws => ws.Name);
        public IEnumerator GetEnumerator() => book.sheets.ToArray().GetEnumerator();

        /// <summary>
        /// Adds Count worksheets (default 1) before Before, after After, or else before the active
        /// sheet; the last one added is activated and returned.
        /// </summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int at = Before is Worksheet ? book.sheets.IndexOf((Worksheet)Before)
                : After is Worksheet ? book.sheets.IndexOf((Worksheet)After) + 1
                : Math.Max(book.sheets.IndexOf(book.active), 0);
            Worksheet ws = null;
            for (int n = Arg.Int(Count, 1); n > 0; n--) ws = book.NewSheet(at++, null);
            book.Saved = false;
            ws.Activate();
            return ws;
        }
    }

    /// <summary>
    /// A sheet of 65536 rows and 256 columns (A to IV), storing only the cells that hold something.
    /// It keeps its own selection and active cell (A1 at first).
    /// </summary>
    public class Worksheet
    {
        internal const int MaxRows = 65536, MaxColumns = 256;
        internal readonly Workbook book;
        internal readonly Dictionary<int, Cell> cells = new Dictionary<int, Cell>();
        internal Range selection, activeCell;
        internal XlSheetVisibility visible = XlSheetVisibility.xlSheetVisible;
        string name;

        internal Worksheet(Workbook book, string name)
        {
            this.book = book;
            this.name = name;
            selection = activeCell = new Range(this, 1, 1, 1, 1);
        }

        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns);
        public Range Rows => new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Rows);

        /// <summary>From the first to the last row and column holding anything; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                if (cells.Count == 0) return new Range(this, 1, 1, 1, 1);
                int r1 = MaxRows, c1 = MaxColumns, r2 = 1, c2 = 1;
                foreach (int key in cells.Keys)
                {
                    int r = key / MaxColumns + 1, c = key % MaxColumns + 1;
                    r1 = Math.Min(r1, r); c1 = Math.Min(c1, c); r2 = Math.Max(r2, r); c2 = Math.Max(c2, c);
                }
                return new Range(this, r1, c1, r2, c2);
            }
        }

        /// <summary>Renaming checks the name as Excel does: 1 to 31 characters, none of :\/?*[], unique.</summary>
        public string Name
        {
            get { return name; }
            set
            {
                Worksheet other = book.Find(value);
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(":\\/?*[]".ToCharArray()) >= 0 || (other != null && other != this))
                    throw Application.Fail("Cannot rename a sheet to " + value);
                name = value;
                book.Saved = false;
            }
        }

        /// <summary>Hiding the active sheet activates the next visible one; the last visible one can't be hidden.</summary>
        public XlSheetVisibility Visible
        {
            get { return visible; }
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && visible == XlSheetVisibility.xlSheetVisible)
                {
                    int i = book.sheets.IndexOf(this);
                    Predicate<Worksheet> shown = s => s != this && s.visible == XlSheetVisibility.xlSheetVisible;
                    Worksheet next = book.sheets.Find(s => shown(s) && book.sheets.IndexOf(s) > i) ?? book.sheets.FindLast(shown);
                    if (next == null) throw Application.Fail("A workbook must keep at least one visible sheet.");
                    if (book.active == this) book.active = next;
                }
                visible = value;
                book.Saved = false;
            }
        }

        /// <summary>A range by A1 address ("B3", "$A$1:IV1000", "A:A", "5:7"), or spanning Cell1 to Cell2 (addresses or Ranges).</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range a = Cell1 as Range ?? Range.Parse(this, Cell1.ToString());
            if (!Arg.Given(Cell2)) return a;
            Range b = Cell2 as Range ?? Range.Parse(this, Cell2.ToString());
            return new Range(this, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column), Math.Max(a.LastRow, b.LastRow), Math.Max(a.LastColumn, b.LastColumn));
        }

        /// <summary>Makes this (not if hidden) and its workbook active.</summary>
        public void Activate()
        {
            if (visible != XlSheetVisibility.xlSheetVisible) throw Application.Fail("Cannot activate a hidden sheet.");
            book.Activate();
            book.active = this;
        }

        public void Select(object Replace = null) => Activate();

        internal static int Key(int row, int column) => (row - 1) * MaxColumns + column - 1;

        internal Cell At(int row, int column, bool create)
        {
            Cell cell;
            if (!cells.TryGetValue(Key(row, column), out cell) && create) cells[Key(row, column)] = cell = new Cell();
            return cell;
        }
    }
}
