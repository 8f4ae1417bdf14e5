using System.Windows.Forms;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace ValsaRia.Core
{
    /// <summary>
    /// Base tab page for one note view. A page is free when NoteID is -1 and busy otherwise.
    /// Derived pages override Load, Unload and Goto.
    /// </summary>
    class NoteItem : TabPage
    {
        #region Properties

        /// <summary>
        /// -1 means no note is assigned. Assigning NoteID through the property also clears the
        /// loaded flag, so a new ID always needs a new Load.
        /// </summary>
        int m_ID = -1;
        /// <summary>
        /// ID.
        /// Ненулевое значение свойства будет означать начатое редактирование заметки или вложения
        /// </summary>
        public int NoteID { get { return m_ID; } set { m_ID = value; m_IsLoaded = false; } }

        /// <summary>
        /// Указывает занет ли контрол
        /// </summary>
        public bool IsBusy
        {
            // Any ID other than -1 counts as busy, including 0.
            get { return m_ID != -1; }
        }

        bool m_IsLoaded = false;
        /// <summary>
        /// Указывает загружен ли контрол. Обнуляется при сбросе ID.
        /// </summary>
        public bool IsLoaded { get { return m_IsLoaded; } }

        #endregion

        #region Methods

        /// <summary>
        /// Загрузка контрола. Таким контролам свойство "Text" присваивается в Notes.Control.
        /// </summary>
        public virtual void Load()
        {
            //Отметим, что контрол загружен
            m_IsLoaded = true;
        }

        /// <summary>
        /// "Выгружает" данные из контрола и освобождает его.
        /// </summary>
        public virtual void Unload()
        {
            // Overrides should save their data before calling the base, because Free drops the ID.
            Free();
        }
        
        /// <summary>
        /// Освобождает контрол
        /// </summary>
        public void Free()
        {
            // This also clears m_IsLoaded through the NoteID setter.
            NoteID = -1;
            m_IsLoaded = false;
        }

        /// <summary>
        /// Переместия контрол к определенному слову
        /// </summary>
        /// <param name="Position">Позиция текста</param>
        /// <param name="Length">Длина текста для подсветки</param>
        public virtual void Goto(int Position, int Length) { }

        /// <summary>
        /// Переместия контрол к определенному месту
        /// </summary>
        /// <param name="Position">Позиция текста</param>
        public virtual void Goto(int Position) { }
        #endregion

        public virtual string FilePath 
        {
            // Looks up the note's extracted file name in the active book's data and joins it to
            // the application folder. Needs NoteID to point to an existing note.
            get { return Path.Combine(Notes.AppDirectory, Notes.ActiveBook.dbSelect(NoteID, DBColumn.ExtractionName)); }
        }
    }
}
