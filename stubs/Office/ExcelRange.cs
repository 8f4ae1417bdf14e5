// Stand-in for Excel's ranges and cells (Microsoft.Office.Interop.Excel Range, Comment, Hyperlinks):
// values, the one formula the add-in computes, comments, links, Find, deleting and inserting rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>What one cell holds: Value is null (empty), double, string or bool; Formula is R1C1 text.</summary>
    class Cell
    {
        internal object Value;
        internal string Formula;
        internal Comment Comment;
        internal Hyperlink Link;
    }

    enum RangeKind { Cells, Rows, Columns }

    /// <summary>A rectangle of cells; its Rows, Columns and Cells views differ in what they count.</summary>
    public class Range
    {
        /// <summary>Value2 of a cell showing #NAME?, as Excel hands it over COM.</summary>
        internal const int NameError = -2146826259;
        static readonly Regex MaxFormula = new Regex(@"^=\s*MAX\(\s*C(?:\[(-?\d+)\]|(\d+))?\s*\)\s*$", RegexOptions.IgnoreCase);
        static readonly Regex Number = new Regex(@"^[+-]?(\d+(\.\d*)?|\.\d+)([eE][+-]?\d+)?$");
        static readonly Regex Address = new Regex(@"^\$?([A-Za-z]{0,3})\$?(\d*)$");

        readonly Worksheet sheet;
        readonly int r1, c1, r2, c2;
        readonly RangeKind kind;

        internal Range(Worksheet sheet, int r1, int c1, int r2, int c2, RangeKind kind = RangeKind.Cells)
        {
            if (r1 < 1 || c1 < 1 || r2 > Worksheet.MaxRows || c2 > Worksheet.MaxColumns || r1 > r2 || c1 > c2)
                throw Application.Fail("No such cells: R" + r1 + "C" + c1 + ":R" + r2 + "C" + c2);
            this.sheet = sheet;
            this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
            this.kind = kind;
        }

        public Worksheet Worksheet => sheet;
        public int Row => r1;
        public int Column => c1;
        internal int LastRow => r2;
        internal int LastColumn => c2;
        public Range Rows => new Range(sheet, r1, c1, r2, c2, RangeKind.Rows);
        public Range Columns => new Range(sheet, r1, c1, r2, c2, RangeKind.Columns);
        public Range Cells => new Range(sheet, r1, c1, r2, c2);
        public int Count => kind == RangeKind.Rows ? r2 - r1 + 1 : kind == RangeKind.Columns ? c2 - c1 + 1 : (r2 - r1 + 1) * (c2 - c1 + 1);
        public Hyperlinks Hyperlinks => new Hyperlinks(this);

        /// <summary>The cell at [row, column] from the first cell (column may be letters); with one index, rows of Rows ("5:7") or the n-th cell.</summary>
        public object this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (Arg.Given(ColumnIndex)) return CellAt(r1 + Index(RowIndex, false) - 1, c1 + Index(ColumnIndex, true) - 1);
                if (kind == RangeKind.Rows)
                {
                    string[] span = RowIndex.ToString().Split(':');
                    return new Range(sheet, r1 + Index(span[0], false) - 1, c1, r1 + Index(span[span.Length - 1], false) - 1, c2, kind);
                }
                int n = Index(RowIndex, false) - 1, width = c2 - c1 + 1;
                return CellAt(r1 + n / width, c1 + n % width);
            }
        }

        /// <summary>
        /// The first cell's value: null, double, string, bool, or Int32 for an error. Setting enters
        /// it in every cell as Excel does: numbers, and text that reads as one, become double; ""
        /// empties; "=..." is a formula; a leading ' keeps text as text.
        /// </summary>
        public object Value2
        {
            get { return ValueAt(sheet, r1, c1, 0); }
            set
            {
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++) Put(sheet.At(r, c, true), value);
                sheet.book.Saved = false;
            }
        }

        /// <summary>The formula, or the value's text. "=MAX(C[n])" is the largest number in the column n columns away; other formulas give #NAME?.</summary>
        public object FormulaR1C1
        {
            get { Cell cell = sheet.At(r1, c1, false); return cell == null ? string.Empty : cell.Formula ?? Show(cell.Value); }
            set { Value2 = value; }
        }

        /// <summary>The first cell's comment, or null.</summary>
        public Comment Comment
        {
            get { Cell cell = sheet.At(r1, c1, false); return cell == null ? null : cell.Comment; }
        }

        /// <summary>Adds a comment to the first cell; one that has a comment throws, as in Excel.</summary>
        public Comment AddComment(object Text = null)
        {
            Cell cell = sheet.At(r1, c1, true);
            if (cell.Comment != null) throw Application.Fail("The cell has a comment already.");
            sheet.book.Saved = false;
            return cell.Comment = new Comment(sheet, cell, Arg.Given(Text) ? Text.ToString() : string.Empty);
        }

        /// <summary>The A1 address: "B3", "$B$3", "A1:C4", "$A:$A" or "$5:$7".</summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            string row = Arg.Bool(RowAbsolute, true) ? "$" : "", col = Arg.Bool(ColumnAbsolute, true) ? "$" : "";
            if (c1 == 1 && c2 == Worksheet.MaxColumns) return row + r1 + ":" + row + r2;
            if (r1 == 1 && r2 == Worksheet.MaxRows) return col + ColumnName(c1) + ":" + col + ColumnName(c2);
            return col + ColumnName(c1) + row + r1 + (r1 == r2 && c1 == c2 ? "" : ":" + col + ColumnName(c2) + row + r2);
        }

        /// <summary>
        /// The first cell matching What (an enum by its number; "" with xlWhole finds an empty cell),
        /// row by row from the cell after After (default: the first cell, so looked at last) and
        /// wrapping around; null if none. LookIn: xlFormulas (default), xlValues, xlComments; LookAt:
        /// xlWhole, xlPart (default). The search always runs by rows, forward.
        /// </summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            string what = What is Enum ? Convert.ToInt64(What).ToString(CultureInfo.InvariantCulture)
                : What is string || !Arg.Given(What) ? What as string ?? string.Empty
                : Show(What is bool ? What : Convert.ToDouble(What, CultureInfo.InvariantCulture));
            XlFindLookIn lookIn = (XlFindLookIn)Arg.Int(LookIn, (int)XlFindLookIn.xlFormulas);
            bool whole = Arg.Int(LookAt, (int)XlLookAt.xlPart) == (int)XlLookAt.xlWhole;
            StringComparison comparison = Arg.Bool(MatchCase, false) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            Func<string, bool> matches = text => text != null && (whole ? string.Equals(text, what, comparison) : text.IndexOf(what, comparison) >= 0);

            long width = c2 - c1 + 1, count = (r2 - r1 + 1) * width;
            Range after = After as Range;
            if (after != null && (after.r1 < r1 || after.r1 > r2 || after.c1 < c1 || after.c1 > c2))
                throw Application.Fail("After is not in the range searched.");
            long start = after == null ? 0 : (after.r1 - r1) * width + after.c1 - c1;

            if (lookIn != XlFindLookIn.xlComments && matches(string.Empty))
            {
                // Empty cells match, so only stored cells can fail to: walk the cells.
                for (long k = 1; k <= count; k++)
                {
                    long p = (start + k) % count;
                    int r = r1 + (int)(p / width), c = c1 + (int)(p % width);
                    if (matches(TextAt(r, c, lookIn))) return CellAt(r, c);
                }
                return null;
            }

            // Only stored cells can match: take the matching one nearest after the start.
            long best = count;
            foreach (int key in KeysInside())
            {
                int r = key / Worksheet.MaxColumns + 1, c = key % Worksheet.MaxColumns + 1;
                long distance = ((r - r1) * width + c - c1 - start - 1 + count) % count;
                if (distance < best && matches(TextAt(r, c, lookIn))) best = distance;
            }
            long at = (start + 1 + best) % count;
            return best == count ? null : CellAt(r1 + (int)(at / width), c1 + (int)(at % width));
        }

        /// <summary>Empties the cells: values, formulas, comments and links.</summary>
        public void Clear()
        {
            foreach (int key in KeysInside()) sheet.cells.Remove(key);
            sheet.book.Saved = false;
        }

        /// <summary>Deletes the cells, moving those below (with their comments) up.</summary>
        public object Delete(object Shift = null)
        {
            Clear();
            MoveDown(r2 + 1, r1 - r2 - 1);
            return null;
        }

        /// <summary>Inserts empty cells here, moving these and those below down.</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            MoveDown(r1, r2 - r1 + 1);
            sheet.book.Saved = false;
            return null;
        }

        /// <summary>Makes the first cell active; outside the selection the range is selected. Its sheet must be active.</summary>
        public void Activate()
        {
            if (sheet.book.app.ActiveSheet != sheet) throw Application.Fail("Activate: the sheet is not active.");
            Range s = sheet.selection;
            if (r1 >= s.r1 && r2 <= s.r2 && c1 >= s.c1 && c2 <= s.c2) sheet.activeCell = CellAt(r1, c1);
            else Select();
        }

        /// <summary>Host: activates the sheet, selects the range (its first cell active) and raises SheetSelectionChange.</summary>
        public void Select()
        {
            sheet.Activate();
            sheet.selection = Cells;
            sheet.activeCell = CellAt(r1, c1);
            sheet.book.app.OnSelectionChange(sheet, sheet.selection);
        }

        Range CellAt(int row, int column) => new Range(sheet, row, column, row, column);

        List<int> KeysInside()
        {
            List<int> keys = new List<int>();
            foreach (int key in sheet.cells.Keys)
            {
                int r = key / Worksheet.MaxColumns + 1, c = key % Worksheet.MaxColumns + 1;
                if (r >= r1 && r <= r2 && c >= c1 && c <= c2) keys.Add(key);
            }
            return keys;
        }

        /// <summary>Moves this range's columns' cells from row fromRow down by rows (up when negative).</summary>
        void MoveDown(int fromRow, int rows)
        {
            List<KeyValuePair<int, Cell>> moving = new List<KeyValuePair<int, Cell>>();
            foreach (KeyValuePair<int, Cell> pair in sheet.cells)
            {
                int r = pair.Key / Worksheet.MaxColumns + 1, c = pair.Key % Worksheet.MaxColumns + 1;
                if (r < fromRow || c < c1 || c > c2) continue;
                if (r + rows > Worksheet.MaxRows) throw Application.Fail("Excel cannot shift nonblank cells off of the worksheet.");
                moving.Add(pair);
            }
            foreach (KeyValuePair<int, Cell> pair in moving) sheet.cells.Remove(pair.Key);
            foreach (KeyValuePair<int, Cell> pair in moving) sheet.cells[pair.Key + rows * Worksheet.MaxColumns] = pair.Value;
        }

        string TextAt(int row, int column, XlFindLookIn lookIn)
        {
            Cell cell = sheet.At(row, column, false);
            if (lookIn == XlFindLookIn.xlComments) return cell == null || cell.Comment == null ? null : cell.Comment.text;
            if (cell == null) return string.Empty;
            return lookIn == XlFindLookIn.xlFormulas && cell.Formula != null ? cell.Formula : Show(ValueAt(sheet, row, column, 0));
        }

        static object ValueAt(Worksheet sheet, int row, int column, int depth)
        {
            Cell cell = sheet.At(row, column, false);
            if (cell == null || cell.Formula == null) return cell == null ? null : cell.Value;

            Match max = MaxFormula.Match(cell.Formula);
            if (!max.Success || depth > 64) return NameError;
            int target = max.Groups[1].Success ? column + int.Parse(max.Groups[1].Value) : max.Groups[2].Success ? int.Parse(max.Groups[2].Value) : column;
            double result = 0;
            bool any = false;
            foreach (int key in new List<int>(sheet.cells.Keys))
            {
                int r = key / Worksheet.MaxColumns + 1, c = key % Worksheet.MaxColumns + 1;
                if (c != target || (r == row && c == column)) continue;
                object value = ValueAt(sheet, r, c, depth + 1);
                if (value is int) return value;
                if (!(value is double)) continue;
                result = any ? Math.Max(result, (double)value) : (double)value;
                any = true;
            }
            return result;
        }

        static void Put(Cell cell, object value)
        {
            string text = value as string;
            cell.Formula = null;
            cell.Value = null;
            if (text != null)
            {
                if (text.Length > 1 && text[0] == '=') cell.Formula = text;
                else if (text.StartsWith("'")) cell.Value = text.Length > 1 ? text.Substring(1) : null;
                else if (Number.IsMatch(text.Trim(' ')) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) cell.Value = number;
                else if (text.Length > 0) cell.Value = text;
            }
            else if (value is bool) cell.Value = value;
            else if (Arg.Given(value)) cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A value as Excel shows it.</summary>
        internal static string Show(object value)
        {
            if (value is double) return ((double)value).ToString(CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "TRUE" : "FALSE";
            if (value is int) return (int)value == NameError ? "#NAME?" : "#REF!";
            return value == null ? string.Empty : value.ToString();
        }

        static string ColumnName(int column)
        {
            string name = string.Empty;
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        static int Index(object index, bool column)
        {
            string text = index as string;
            if (text == null) return Convert.ToInt32(index);
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number)) return number;
            if (!column || !Regex.IsMatch(text, "^[A-Za-z]{1,3}$")) throw Application.Fail("Bad index: " + text);
            foreach (char letter in text.ToUpperInvariant()) number = number * 26 + letter - 'A' + 1;
            return number;
        }

        internal static Range Parse(Worksheet sheet, string address)
        {
            string[] parts = address.Split(':');
            int[] rows = new int[2], columns = new int[2];
            for (int i = 0; i < 2; i++)
            {
                Match m = Address.Match(parts[Math.Min(i, parts.Length - 1)]);
                if (parts.Length > 2 || !m.Success || m.Length == 0 || m.Value == "$") throw Application.Fail("Bad address: " + address);
                columns[i] = m.Groups[1].Length > 0 ? Index(m.Groups[1].Value, true) : i == 0 ? 1 : Worksheet.MaxColumns;
                rows[i] = m.Groups[2].Length > 0 ? int.Parse(m.Groups[2].Value) : i == 0 ? 1 : Worksheet.MaxRows;
            }
            return new Range(sheet, Math.Min(rows[0], rows[1]), Math.Min(columns[0], columns[1]), Math.Max(rows[0], rows[1]), Math.Max(columns[0], columns[1]));
        }
    }

    public class Comment
    {
        readonly Worksheet sheet;
        readonly Cell cell;
        internal string text;

        internal Comment(Worksheet sheet, Cell cell, string text) { this.sheet = sheet; this.cell = cell; this.text = text; }

        /// <summary>The comment's text; given Text, that becomes the text first.</summary>
        public string Text(object Text = null, object Start = null, object Overwrite = null)
        {
            if (Arg.Given(Text))
            {
                text = Text.ToString();
                sheet.book.Saved = false;
            }
            return text;
        }

        public void Delete()
        {
            if (cell.Comment == this) cell.Comment = null;
            sheet.book.Saved = false;
        }
    }

    /// <summary>A link in a cell; the workbook file keeps its Address.</summary>
    public class Hyperlink
    {
        public string Address { get; internal set; }
    }

    public class Hyperlinks
    {
        readonly Range range;

        internal Hyperlinks(Range range) { this.range = range; }

        /// <summary>Host: the links of the range's cells, row by row.</summary>
        public List<Hyperlink> Items
        {
            get
            {
                List<Hyperlink> links = new List<Hyperlink>();
                for (int r = range.Row; r <= range.LastRow; r++)
                    for (int c = range.Column; c <= range.LastColumn; c++)
                    {
                        Cell cell = range.Worksheet.At(r, c, false);
                        if (cell != null && cell.Link != null) links.Add(cell.Link);
                    }
                return links;
            }
        }

        public int Count => Items.Count;

        /// <summary>Links Anchor's first cell to Address; the cell shows TextToDisplay (default: the address).</summary>
        public Hyperlink Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            Range anchor = (Range)Anchor;
            Hyperlink link = new Hyperlink { Address = Address };
            anchor.Worksheet.At(anchor.Row, anchor.Column, true).Link = link;
            anchor.Value2 = Arg.Given(TextToDisplay) ? TextToDisplay : Address;
            return link;
        }
    }
}
