using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using ValsaRia.Globalization;

namespace ValsaRia.Core
{
    /// <summary>
    /// Extension helpers shared across the add-in. Most of them catch failures and return a
    /// fallback value instead of throwing, so callers must check for that fallback.
    /// </summary>
    static class Extensions
    {
        /// <summary>
        /// Characters stripped from note names. These are the characters Windows does not allow in
        /// file names.
        /// </summary>
        static string[] SpecChars = new string[] { "\\", "/", ":", "?", "*", "|", "<", ">", "\"" };

        /// <summary>
        /// Удаляет из названия заметки специальные символы
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        internal static string RemoveSpecCharacters(this string arg)
        {
            try
            {
                foreach (string item in SpecChars)
                {
                    arg = arg.Replace(item, string.Empty);
                }
                arg = arg.Trim();
                // If stripping and trimming leave nothing, a new GUID string is used, so the
                // result is never empty. For example, "  ?*  " comes back as a GUID.
                if (arg == string.Empty) { arg = Guid.NewGuid().ToString(); }
                return arg;
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Если не конвертируется, вернет пустую строку
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        internal static string TryToString(this object arg)
        {
            // A null argument gives an empty string, and so does a ToString override that throws.
            try { return (arg ?? "").ToString(); }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Преобразование объекта к целому числу
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        internal static int ToInteger(this object arg)
        {
            // Null, non-numeric text and values outside the int range all give 0, so 0 cannot be
            // told apart from a parsed "0".
            try { return int.Parse(arg.ToString()); }
            catch { return 0; }
        }

        /// <summary>
        /// Преобразование объекта к типу заметки
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        internal static NoteType ToNoteType(this object arg)
        {
            try
            {
                // In an unchecked context the byte cast keeps only the low 8 bits, so "257" gives
                // the same value as "1". Null or non-numeric input gives NoteType.None.
                return (NoteType)((byte)int.Parse(arg.ToString()));
            }
            catch
            {
                return NoteType.None;
            }
        }

        /// <summary>
        /// Creates a .lnk or .url shortcut through late-bound COM. Returns false on any failure
        /// rather than throwing.
        /// </summary>
        internal static bool CreateShortcut(string ShorcutLocationPath, string SourceTargetPath, bool AsURLShortcut)
        {
            try
            {
                // The extension is appended here, so callers pass the path without one.
                ShorcutLocationPath += (AsURLShortcut ? ".url" : ".lnk");

                // Resolving the COM class by CLSID at run time means no interop assembly reference
                // is needed.
                Type objType = Type.GetTypeFromCLSID(new Guid("{72C24DD5-D70A-438B-8A42-98424B88AFB8}")); //Windows Script Host Shell Object
                object wshShell = Activator.CreateInstance(objType);
                object shortcut = wshShell.Invoke("CreateShortcut", BindingFlags.InvokeMethod, new object[] { ShorcutLocationPath });

                //Результат выполнения метода -  IWshShortcut
                shortcut.Invoke("TargetPath", BindingFlags.SetProperty, new object[] { SourceTargetPath });
                // The shortcut file is only written to disk when Save is called.
                shortcut.Invoke("Save", BindingFlags.InvokeMethod, null);

                //освободим ссылки
                shortcut = null;
                wshShell = null;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void Report(this Exception e, string Method)
        {
        }

        /// <summary>
        /// Получение адреса ячейки в формате SheetName\CellAddress
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        internal static string getAddress(this Range cell)
        {
            try
            {
                if (cell == null) { return string.Empty; }
                // Result looks like "Sheet1\B3". Passing false, false gives a relative address
                // with no $ signs.
                return cell.Worksheet.Name + "\\" + cell.get_Address(false, false, XlReferenceStyle.xlA1, Missing.Value, Missing.Value);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Вызов метода по рефлексии
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <param name="invokeAttr"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        internal static object Invoke(this object obj, string name, BindingFlags invokeAttr, params object[] args)
        {
            // Late-bound call. Any exception thrown by the member reaches the caller wrapped in a
            // TargetInvocationException.
            return obj.GetType().InvokeMember(name, invokeAttr, null, obj, args);
        }

        /// <summary>
        /// Построение маски из изображения
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        internal static Bitmap ToMask(this Bitmap b)
        {
            // Pixels with alpha up to 64 become white and all others become black. For example,
            // alpha 64 gives white and alpha 65 gives black. GetPixel and SetPixel are called once
            // per pixel.
            Bitmap mask = new Bitmap(b.Width, b.Height);
            for (int x = 0; x < b.Width; x++)
            {
                for (int y = 0; y < b.Height; y++)
                {
                    mask.SetPixel(x, y, b.GetPixel(x, y).A <= 64 ? Color.White : Color.Black);
                }
            }

            return mask;
        }

        /// <summary>
        /// Определение режима работы Excel в режиме редактирования
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal static bool IsEditMode(this Microsoft.Office.Interop.Excel.Application obj)
        {
            try
            {
                var missing = Missing.Value;
                // Looks up the control this code treats as Paste Special on the worksheet menu
                // bar. Excel disables that command while a cell is being edited.
                var pasteSpecial = obj.CommandBars["Worksheet Menu Bar"].FindControl(MsoControlType.msoControlButton, 18, missing, missing, true);
                // A control that cannot be found is also treated as edit mode.
                var value = pasteSpecial == null || !pasteSpecial.Enabled;

                if (value)
                {
                    // The warning is shown here, so callers only need to abort when this returns
                    // true.
                    System.Windows.Forms.MessageBox.Show(
                        Lang.YouCantWorkWhileEditing,
                        Notes.AppName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                }

                return value;
            }
            catch 
            {
                // Any COM failure counts as edit mode, so the caller stops rather than acting on
                // the workbook.
                return true;
            }
        }

        /// <summary>
        /// Состояние ожидания, пока проигрывается анимация (т.к. все процессы этого класса завязаны на анимации)
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="On"></param>
        internal static void _wait(this Microsoft.Office.Interop.Excel.Application obj, bool On)
        {
            // Switches Excel's cursor between the wait pointer and the default one. Every true
            // call needs a matching false, or the wait cursor stays on.
            obj.Cursor = On ? XlMousePointer.xlWait : XlMousePointer.xlDefault;
        }
    }
}
