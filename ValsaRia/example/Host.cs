using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Win32;
using ValsaRia.Components;
using ValsaRia.Core;
using ValsaRia.Core.Office;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace ValsaRia.Example
{
    /// <summary>
    /// Excel's and the add-in loader's part, and no more: starts the Excel stand-in (12.0) with a
    /// workbook, loads ThisAddIn, hosts its ribbon and task panes, and runs user actions, one a
    /// line (see Execute). Everything runs on one UI thread: the caller's own loop (RunLoop, as the
    /// example does) or one Start makes for callers without a loop (tests). Start and Run must not
    /// be called on that thread; each returns what the actions printed once the UI is waiting for
    /// the user again: idle, or showing a modal dialog that no queued answer is for.
    /// </summary>
    public static class Host
    {
        public const string AddInKey = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Excel\Addins\ValsaRiaAddIn";

        public static Excel.Application Excel { get; private set; }
        public static ThisAddIn AddIn { get; private set; }
        public static IRibbonExtensibility Ribbon { get; private set; }
        public static XElement RibbonXml { get; private set; }
        public static TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private static Control ui;
        private static string started;
        private static int pending, depth;
        private static bool answering;
        private static Form announced;
        private static readonly object gate = new object(), runLock = new object();
        private static readonly ManualResetEvent ready = new ManualResetEvent(false), settled = new ManualResetEvent(false);
        private static readonly StringBuilder output = new StringBuilder();
        private static readonly Queue<string[]> answers = new Queue<string[]>();

        /// <summary>
        /// Runs the UI loop on this thread until quit; lines (if any) runs meanwhile on a background
        /// thread, waited for at the end.
        /// </summary>
        public static void RunLoop(ThreadStart lines = null)
        {
            ui = new Control();
            IntPtr handle = ui.Handle;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) => Check();
            timer.Start();
            ready.Set();
            Thread reader = lines == null ? null : new Thread(lines) { IsBackground = true };
            if (reader != null) reader.Start();
            Application.Run();
            if (reader != null) reader.Join(5000);
        }

        /// <summary>
        /// Starts Excel with the workbook (or a new one) and the add-in, once per process; later
        /// calls return the first start's output.
        /// </summary>
        public static string Start(string workbook = null)
        {
            lock (runLock)
            {
                if (started != null) return started;
                if (!ready.WaitOne(0))
                {
                    Thread thread = new Thread(() => RunLoop()) { IsBackground = true, Name = "Excel UI" };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    ready.WaitOne();
                }
                return started = Do(() => StartExcel(workbook));
            }
        }

        /// <summary>Runs one command line (see Execute) and returns what it printed.</summary>
        public static string Run(string line)
        {
            Start();
            return Do(() => Execute(line.Trim()));
        }

        /// <summary>Runs f on the UI thread, for a look at what the add-in shows.</summary>
        public static T Invoke<T>(Func<T> f)
        {
            return ui.InvokeRequired ? (T)ui.Invoke(f) : f();
        }

        private static void StartExcel(string workbook)
        {
            // As setup does: the folder holding ValsaRia.dll and its Help folder (its CodeBase, as
            // a test runner's shadow copy moves Location to a folder without Help).
            string folder = Path.GetDirectoryName(new Uri(typeof(ThisAddIn).Assembly.CodeBase).LocalPath);
            Registry.SetValue(AddInKey, "InstallPath", folder);

            Excel = new Excel.Application("12.0");
            if (workbook == null) Excel.Workbooks.Add();
            else Excel.Workbooks.Open(workbook);

            AddIn = new ThisAddIn(Excel);
            Ribbon = (IRibbonExtensibility)AddIn.RequestService(typeof(IRibbonExtensibility).GUID);
            RibbonXml = XElement.Parse(Ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
            ((ICustomTaskPaneConsumer)AddIn.RequestService(typeof(ICustomTaskPaneConsumer).GUID)).CTPFactoryAvailable(new TaskPaneFactory());
            AddIn.Startup();

            Print("Excel " + Excel.Version + ", workbook " + Excel.ActiveWorkbook.FullName + ", add-in in " + folder);
            foreach (XElement c in RibbonControls())
                Print("ribbon " + c.Attribute("id").Value + ": " + Call(c, "getLabel") + State(c));
            Print("cell menu: " + string.Join(" | ", Excel.CommandBars["Cell"].Controls.Cast<CommandBarControl>().Select(c => c.Caption)));
            Pane();
        }

        /// <summary>
        /// select A1[:B3] | type A1 text | click ID-or-cell-menu-caption | answer [BUTTON [TEXT]] |
        /// save [PATH] | close | open PATH | new | print | db | word | pane | search TEXT | choose ADDRESS | quit
        /// </summary>
        private static void Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            Form dialog = OpenDialog();
            if (dialog != null && !new[] { "", "answer", "print", "db", "word", "pane" }.Contains(words[0]))
            {
                // As in Excel, a modal dialog blocks the workbook and the ribbon until answered.
                Print("dialog \"" + dialog.Text + "\" is open: answer it first");
                return;
            }
            switch (words[0])
            {
                case "":
                    return;
                case "select":
                    Excel.Range range = Sheet.get_Range(rest);
                    Print("selected " + rest);
                    range.Select();
                    return;
                case "type":
                    words = rest.Split(new[] { ' ' }, 2);
                    Sheet.get_Range(words[0]).Value2 = words.Length > 1 ? words[1] : string.Empty;
                    Print(words[0] + " = " + Show(Sheet.get_Range(words[0]).Value2));
                    return;
                case "click":
                    Click(rest);
                    return;
                case "answer":
                    QueueAnswer(rest);
                    return;
                case "save":
                    if (rest.Length == 0) Book.Save();
                    else Book.SaveAs(rest);
                    Print("saved " + Book.FullName);
                    return;
                case "close":
                    string name = Book.Name;
                    Book.Close();
                    Print("closed " + name + (Excel.ActiveWorkbook == null ? ", no workbook open" : ", active " + Excel.ActiveWorkbook.Name));
                    return;
                case "open":
                    Excel.Workbooks.Open(rest);
                    Print("opened " + Book.FullName);
                    return;
                case "new":
                    Excel.Workbooks.Add();
                    Print("new " + Book.Name);
                    return;
                case "print":
                    PrintSheet(Sheet, false);
                    return;
                case "db":
                    PrintSheet((Excel.Worksheet)Book.Worksheets[Notes.DatabaseWorksheetName], true);
                    return;
                case "word":
                    foreach (Word.DocumentClass doc in Word.DocumentClass.OpenDocuments)
                        Print("document " + doc.FullName + ": " + Short(doc.Content.Text, 300));
                    if (Word.DocumentClass.OpenDocuments.Count == 0) Print("no Word document open");
                    return;
                case "pane":
                    Pane();
                    return;
                case "search":
                    // Into the shown search pane's box, then its button, as the user types; the results listed.
                    Form searchPane = (Form)CTPFactory.SearchPane2007;
                    Answer(searchPane, All(searchPane).OfType<Button>().First().Text, rest);
                    foreach (ListViewItem item in All(searchPane).OfType<ListView>().First().Items)
                        Print("  result " + item.Text + " \"" + item.SubItems[1].Text + "\"");
                    return;
                case "choose":
                    // Double-clicks the search result of that cell address.
                    ListView results = All((Form)CTPFactory.SearchPane2007).OfType<ListView>().First();
                    foreach (ListViewItem item in results.Items) item.Selected = item.Text == rest;
                    typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(results, new object[] { EventArgs.Empty });
                    Print("chose " + rest + ", active cell " + Excel.ActiveCell.get_Address(false, false));
                    return;
                case "quit":
                    AddIn.Shutdown();
                    Print("bye");
                    Application.ExitThread();
                    return;
                default:
                    Print("unknown command " + words[0] + ": select, type, click, answer, save, close, open, new, print, db, word, pane, search, choose, quit");
                    return;
            }
        }

        private static Excel.Workbook Book
        {
            get { return Excel.ActiveWorkbook ?? throw new InvalidOperationException("no workbook open"); }
        }

        private static Excel.Worksheet Sheet
        {
            get { return (Excel.Worksheet)Book.ActiveSheet; }
        }

        #region Ribbon and cell menu

        private static IEnumerable<XElement> RibbonControls()
        {
            return RibbonXml.Descendants().Where(e => e.Name.LocalName == "button" || e.Name.LocalName == "toggleButton");
        }

        /// <summary>Calls the ribbon callback the control's XML names for the attribute, as Office does; null if none.</summary>
        private static object Call(XElement control, string attribute, params object[] more)
        {
            XAttribute callback = control.Attribute(attribute);
            if (callback == null) return null;
            object[] args = new object[] { new RibbonControl(control.Attribute("id").Value) }.Concat(more).ToArray();
            return Ribbon.GetType().GetMethod(callback.Value).Invoke(Ribbon, args);
        }

        private static string State(XElement control)
        {
            return (control.Name.LocalName == "toggleButton" ? (true.Equals(Call(control, "getPressed")) ? " (on)" : " (off)") : string.Empty)
                   + (false.Equals(Call(control, "getVisible")) ? " (not shown)" : string.Empty);
        }

        /// <summary>A ribbon control by id (onAction; a toggle gets the opposite of getPressed), else a cell menu item by caption.</summary>
        private static void Click(string id)
        {
            XElement control = RibbonControls().FirstOrDefault(c => c.Attribute("id").Value == id);
            if (control == null)
            {
                CommandBarControl item = Excel.CommandBars["Cell"].Controls.Cast<CommandBarControl>().FirstOrDefault(c => Same(c.Caption, id));
                if (item == null) throw new ArgumentException("no ribbon control or cell menu item " + id);
                Print("clicked " + item.Caption);
                item.Execute();
                return;
            }
            if (false.Equals(Call(control, "getVisible"))) throw new InvalidOperationException(id + " is not shown");
            Print("clicked " + id);
            if (control.Name.LocalName == "toggleButton") Call(control, "onAction", !true.Equals(Call(control, "getPressed")));
            else Call(control, "onAction");
            if (control.Name.LocalName == "toggleButton") Print(id + State(control));
        }

        private sealed class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id) { Id = id; }
            public string Id { get; private set; }
            public string Tag { get { return string.Empty; } }
            public object Context { get { return null; } }
        }

        #endregion

        #region Task panes

        /// <summary>Office's task pane factory: the control is made by its ProgId, found on the add-in's types (no COM here).</summary>
        private sealed class TaskPaneFactory : ICTPFactory
        {
            public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
            {
                Type type = typeof(ThisAddIn).Assembly.GetTypes().FirstOrDefault(t =>
                    t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == CTPAxID));
                if (type == null) throw new COMException("Class not registered: " + CTPAxID, unchecked((int)0x80040154));
                return new TaskPane((Control)Activator.CreateInstance(type), CTPTitle);
            }
        }

        /// <summary>A task pane: a tool window holding the control, docked to a side of the screen; closing it hides it.</summary>
        private sealed class TaskPane : Form, CustomTaskPane
        {
            private MsoCTPDockPosition dock = MsoCTPDockPosition.msoCTPDockPositionRight;

            public TaskPane(Control content, string title)
            {
                Text = title;
                ContentControl = content;
                FormBorderStyle = FormBorderStyle.SizableToolWindow;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                Height = Screen.PrimaryScreen.WorkingArea.Height;
                content.Dock = DockStyle.Fill;
                Controls.Add(content);
                FormClosing += (s, e) =>
                {
                    if (e.CloseReason != CloseReason.UserClosing) return;
                    e.Cancel = true;
                    Hide();
                };
            }

            public object ContentControl { get; private set; }

            public MsoCTPDockPosition DockPosition
            {
                get { return dock; }
                set
                {
                    dock = value;
                    Location = new System.Drawing.Point(value == MsoCTPDockPosition.msoCTPDockPositionLeft ? 0 : Screen.PrimaryScreen.WorkingArea.Width - Width, 0);
                }
            }
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// answer BUTTON [TEXT], or answer "TWO WORDS" [TEXT]: for the dialog open now or the next
        /// one. A bare answer drops the answers still queued.
        /// </summary>
        private static void QueueAnswer(string rest)
        {
            string button;
            if (rest.Length == 0)
            {
                lock (answers)
                {
                    Print("dropped " + answers.Count + " queued answer(s)");
                    answers.Clear();
                }
                return;
            }
            if (rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0)
            {
                button = rest.Substring(1, rest.IndexOf('"', 1) - 1);
                rest = rest.Substring(button.Length + 2).Trim();
            }
            else
            {
                string[] words = rest.Split(new[] { ' ' }, 2);
                button = words[0];
                rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            }
            lock (answers) answers.Enqueue(new[] { button, rest.Length == 0 ? null : rest });
            if (OpenDialog() == null) Print("answer " + button + " waits for the next dialog");
        }

        private static Form OpenDialog()
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !f.IsDisposed);
        }

        /// <summary>
        /// On the UI thread, after each action and on a timer (which also ticks in a dialog's
        /// loop): announces a dialog that opened, hands it the next queued answer, or else marks
        /// the UI as waiting for the user.
        /// </summary>
        private static void Check()
        {
            Form dialog = OpenDialog();
            if (dialog != null && dialog != announced) Print(Describe(dialog));
            announced = dialog;
            if (answering) return;

            string[] answer = null;
            lock (answers) if (dialog != null && answers.Count > 0) answer = answers.Dequeue();
            if (answer != null)
            {
                // Pressed from a posted call, not from the timer's tick, so that a dialog the
                // button opens in turn still gets ticks.
                answering = true;
                ui.BeginInvoke((MethodInvoker)delegate
                {
                    answering = false;
                    announced = null;
                    Answer(dialog, answer[0], answer[1]);
                });
                return;
            }

            if (dialog != null || depth == 0)
                lock (gate) if (pending == 0) settled.Set();
        }

        /// <summary>
        /// Puts TEXT where the dialog takes it: its text or file name box; else its folder tree
        /// (the node of that folder is expanded to and selected); else its list (the item of that
        /// text is selected). Then presses the button, check box or link whose text is BUTTON.
        /// </summary>
        private static void Answer(Form dialog, string button, string text)
        {
            List<Control> controls = All(dialog).Where(c => c.Visible).ToList();
            if (text != null)
            {
                Control box = controls.FirstOrDefault(c => c is TextBox && !((TextBox)c).ReadOnly
                                                           || c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown);
                TreeView tree = controls.OfType<TreeView>().FirstOrDefault();
                ListView list = controls.OfType<ListView>().FirstOrDefault();
                if (box != null) box.Text = text;
                else if (tree != null)
                {
                    TreeNode node = FindFolder(tree.Nodes, Path.GetFullPath(text).TrimEnd('/'));
                    if (node == null) { Print("answer: no folder " + text + " in the tree"); return; }
                    tree.SelectedNode = node;
                }
                else if (list != null)
                {
                    ListViewItem item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == text);
                    if (item == null) { Print("answer: no " + text + " in the list"); return; }
                    foreach (ListViewItem i in list.Items) i.Selected = i == item;
                    item.Focused = true;
                }
                else { Print("answer: nowhere to put " + text); return; }
            }

            Control target = controls.FirstOrDefault(c => (c is ButtonBase || c is LinkLabel) && c.Enabled && Same(c.Text, button));
            if (target == null) { Print("answer: no " + button + " on " + dialog.Text); return; }
            Print("answered " + button + (text == null ? string.Empty : " " + text));
            try
            {
                if (target is Button) ((Button)target).PerformClick();
                else if (target is RadioButton) ((RadioButton)target).PerformClick();
                else if (target is CheckBox) ((CheckBox)target).Checked = !((CheckBox)target).Checked;
                else
                {
                    LinkLabel link = (LinkLabel)target;
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                                     .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                }
            }
            catch (Exception e)
            {
                PrintError(e);
            }
        }

        /// <summary>
        /// The node of the folder, expanding the nodes on the way: Mono's folder tree has no path
        /// box; its nodes carry their folder as RealPath (places such as "My Computer" as "...://").
        /// </summary>
        private static TreeNode FindFolder(TreeNodeCollection nodes, string path)
        {
            if (path.Length == 0) path = "/";
            foreach (TreeNode node in nodes.Cast<TreeNode>().OrderByDescending(n => (RealPath(n) ?? string.Empty).Length))
            {
                string real = RealPath(node);
                if (real == path) return node;
                bool on = node.Parent == null || real != null && (real.Contains("://") || path.StartsWith(real.TrimEnd('/') + "/"));
                if (!on) continue;
                node.Expand();
                TreeNode found = FindFolder(node.Nodes, path);
                if (found != null) return found;
            }
            return null;
        }

        private static string RealPath(TreeNode node)
        {
            PropertyInfo real = node.GetType().GetProperty("RealPath");
            return real == null ? null : real.GetValue(node, null) as string;
        }

        /// <summary>dialog "TITLE": message | labels | box "..." | list: items | [buttons] [x] checks &lt;links&gt;</summary>
        private static string Describe(Form dialog)
        {
            StringBuilder s = new StringBuilder("dialog \"" + dialog.Text + "\"");
            // Mono's message box draws its text itself.
            FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null) s.Append(": ").Append(message.GetValue(dialog));
            List<Control> controls = All(dialog).Where(c => c.Visible).ToList();
            foreach (Control c in controls)
            {
                if (c is LinkLabel) s.Append(" <").Append(c.Text).Append('>');
                else if (c is Label && c.Text.Trim().Length > 0) s.Append(" | ").Append(c.Text.Trim());
                else if (c is TextBox || c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) s.Append(" box \"").Append(c.Text).Append('"');
                else if (c is CheckBox) s.Append(((CheckBox)c).Checked ? " [x] " : " [ ] ").Append(c.Text);
                else if (c is ButtonBase && c.Text.Length > 0) s.Append(" [").Append(c.Text).Append(']');
            }
            ListView list = controls.OfType<ListView>().FirstOrDefault();
            if (list != null && !controls.Any(c => c is TextBox || c is ComboBox))
                s.Append(" list: ").Append(string.Join(", ", list.Items.Cast<ListViewItem>().Take(20).Select(i => i.Text)));
            return s.ToString();
        }

        /// <summary>Every control inside parent, at any depth.</summary>
        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        #endregion

        #region Printing

        private static void Print(string line)
        {
            lock (output) output.Append(line).Append('\n');
        }

        private static void PrintError(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Print("error: " + e.GetType().Name + ": " + e.Message);
        }

        /// <summary>The sheet's non-empty cells; for the database one line a row, the data columns (H on) summed up.</summary>
        private static void PrintSheet(Excel.Worksheet ws, bool database)
        {
            Excel.Range used = ws.UsedRange;
            Print("sheet " + ws.Name + (ws.Visible == Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible ? string.Empty : " (" + ws.Visible + ")") + " of " + Book.Name);
            for (int r = used.Row; r < used.Row + used.Rows.Count; r++)
            {
                List<string> row = new List<string>();
                int dataCells = 0, dataChars = 0;
                string data = null;
                for (int c = used.Column; c < used.Column + used.Columns.Count; c++)
                {
                    Excel.Range cell = (Excel.Range)ws.Cells[r, c];
                    string value = Show(cell.Value2), formula = cell.FormulaR1C1 as string;
                    if (formula != null && formula.StartsWith("=")) value += " (" + formula + ")";
                    string comment = cell.Comment == null ? null : cell.Comment.Text();
                    List<string> links = cell.Hyperlinks.Items.Select(h => h.Address).ToList();
                    if (value.Length == 0 && comment == null && links.Count == 0) continue;

                    string address = cell.get_Address(false, false);
                    if (!database)
                        Print(address + ": " + value + (comment == null ? string.Empty : "  comment: " + Short(comment, 200))
                              + (links.Count == 0 ? string.Empty : "  links: " + string.Join(", ", links)));
                    else if (c < (int)DBColumn.DataContent)
                        row.Add(address + "=" + Short(value, 40));
                    else
                    {
                        dataCells++;
                        dataChars += value.Length;
                        data = data ?? value;
                    }
                }
                if (dataCells > 0) row.Add("data " + dataCells + " cell(s), " + dataChars + " chars: " + Short(data, 40));
                if (row.Count > 0) Print(string.Join("  ", row));
            }
        }

        private static void Pane()
        {
            CustomTaskPane notes = CTPFactory.NotesPane2007, search = CTPFactory.SearchPane2007;
            Print("notes pane: " + (notes == null ? "none" : (notes.Visible ? "shown" : "hidden") + ", width " + notes.Width + ", title \"" + NotesViewer.x.xTitle.Text + "\"")
                  + "; PaneManagement" + State(RibbonControls().First(c => c.Attribute("id").Value == "PaneManagement"))
                  + ", FixPaneVisibility" + State(RibbonControls().First(c => c.Attribute("id").Value == "FixPaneVisibility")));
            if (notes != null)
            {
                TabControl tabs = All(NotesViewer.x).OfType<TabControl>().First();
                foreach (TabPage tab in tabs.TabPages)
                    Print("  tab " + ((NoteItem)tab).NoteID + " \"" + tab.Text + "\"" + (tabs.SelectedTab == tab ? " (selected)" : string.Empty));
                foreach (ListViewItem item in All(NotesViewer.x).OfType<ListView>().First().Items)
                    Print("  attachment " + item.Tag + " \"" + item.Text + "\"" + (item.Selected ? " (selected)" : string.Empty));
            }
            Print("search pane: " + (search == null ? "none" : search.Visible ? "shown" : "hidden"));
        }

        private static string Show(object value)
        {
            if (value is int) return "#ERROR " + value;
            if (value is bool) return (bool)value ? "TRUE" : "FALSE";
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static string Short(string s, int max)
        {
            s = s.Replace("\r", "\\r").Replace("\n", "\\n");
            return s.Length <= max ? s : s.Substring(0, max) + "... (" + s.Length + " chars)";
        }

        private static bool Same(string caption, string text)
        {
            return string.Equals(caption.Replace("&", string.Empty).Trim(), text.Replace("&", string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>Posts the action to the UI thread and waits until the UI waits for the user again.</summary>
        private static string Do(Action action)
        {
            lock (runLock)
            {
                lock (gate)
                {
                    pending++;
                    settled.Reset();
                }
                ui.BeginInvoke((MethodInvoker)delegate
                {
                    lock (gate) pending--;
                    depth++;
                    try { action(); }
                    catch (Exception e) { PrintError(e); }
                    finally { depth--; }
                    Check();
                });
                if (!settled.WaitOne(Timeout)) Print("(still busy after " + Timeout.TotalSeconds + " s)");
                lock (output)
                {
                    string printed = output.ToString();
                    output.Clear();
                    return printed;
                }
            }
        }
    }
}
