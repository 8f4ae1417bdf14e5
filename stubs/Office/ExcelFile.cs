// Stand-in for Excel's workbook file: a plain UTF-8 text file of the stand-in's own format, one
// record a line, so what a workbook holds comes back when it is opened again:
//   excel-stand-in 1
//   active <number of the active sheet>
//   sheet <visibility> <name>                 (the records below belong to the last sheet)
//   cell <row> <column> <n|s|b|f> <text>      (number, string, boolean 0/1, R1C1 formula)
//   comment <row> <column> <text>
//   link <row> <column> <address>
// A name or text is the rest of its line, with "\\" for a backslash and "\uXXXX" for control
// characters (line breaks too) and surrogates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Writes each sheet and its stored cells to the format above, in sorted key order (row by
    /// row), and reads them back into a new Workbook through NewSheet and At.
    /// </summary>
    static class WorkbookFile
    {
        const string Header = "excel-stand-in 1";

        internal static void Save(Workbook wb, string path)
        {
            StringBuilder sb = new StringBuilder(Header).Append('\n');
            sb.Append("active ").Append(wb.sheets.IndexOf(wb.active) + 1).Append('\n');
            foreach (Worksheet ws in wb.sheets)
            {
                sb.Append("sheet ").Append((int)ws.visible).Append(' ').Append(Escape(ws.Name)).Append('\n');
                List<int> keys = new List<int>(ws.cells.Keys);
                keys.Sort();
                foreach (int key in keys)
                {
                    Cell cell = ws.cells[key];
                    string at = (key / Worksheet.MaxColumns + 1) + " " + (key % Worksheet.MaxColumns + 1) + " ";
                    string value = cell.Formula != null ? "f " + Escape(cell.Formula)
                        : cell.Value is double ? "n " + ((double)cell.Value).ToString("R", CultureInfo.InvariantCulture)
                        : cell.Value is bool ? "b " + ((bool)cell.Value ? "1" : "0")
                        : cell.Value != null ? "s " + Escape((string)cell.Value) : null;
                    if (value != null) sb.Append("cell ").Append(at).Append(value).Append('\n');
                    if (cell.Comment != null) sb.Append("comment ").Append(at).Append(Escape(cell.Comment.text)).Append('\n');
                    if (cell.Link != null) sb.Append("link ").Append(at).Append(Escape(cell.Link.Address)).Append('\n');
                }
            }
            // Only values, formulas, comment text, link addresses, sheet names, visibility and the
            // active sheet are written. Formatting, column widths, each sheet's selection and a
            // link's screen tip or subaddress are lost, unlike in a file Excel saves, which keeps
            // them.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        internal static Workbook Load(Application app, string path)
        {
            string[] lines = File.ReadAllText(path, Encoding.UTF8).Split('\n');
            if (lines[0] != Header) throw Application.Fail("Not a workbook of the Excel stand-in: " + path);

            Workbook wb = new Workbook(app, null, path);
            Worksheet ws = null;
            int active = 1;
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.Length == 0) continue;
                string[] f = line.Split(new[] { ' ' }, line.StartsWith("cell ") ? 5 : line.StartsWith("sheet ") ? 3 : 4);
                switch (f[0])
                {
                    case "active":
                        active = int.Parse(f[1]);
                        break;
                    case "sheet":
                        ws = wb.NewSheet(wb.sheets.Count, Unescape(f[2]));
                        ws.visible = (XlSheetVisibility)int.Parse(f[1]);
                        break;
                    case "cell":
                    case "comment":
                    case "link":
                        Cell cell = ws.At(int.Parse(f[1]), int.Parse(f[2]), true);
                        if (f[0] == "comment") cell.Comment = new Comment(ws, cell, Unescape(f[3]));
                        else if (f[0] == "link") cell.Link = new Hyperlink { Address = Unescape(f[3]) };
                        else if (f[3] == "f") cell.Formula = Unescape(f[4]);
                        else if (f[3] == "n") cell.Value = double.Parse(f[4], CultureInfo.InvariantCulture);
                        else if (f[3] == "b") cell.Value = f[4] == "1";
                        else cell.Value = Unescape(f[4]);
                        break;
                    default:
                        throw Application.Fail("Bad line " + (i + 1) + " in " + path);
                }
            }
            if (wb.sheets.Count == 0) throw Application.Fail("No sheets in " + path);
            wb.active = wb.sheets[active - 1];
            return wb;
        }

        static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\\') sb.Append("\\\\");
                else if (c < ' ' || char.IsSurrogate(c)) sb.Append("\\u").Append(((int)c).ToString("X4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\') sb.Append(text[i]);
                else if (text[++i] == '\\') sb.Append('\\');
                else
                {
                    sb.Append((char)int.Parse(text.Substring(i + 1, 4), NumberStyles.HexNumber));
                    i += 4;
                }
            }
            return sb.ToString();
        }
    }
}
