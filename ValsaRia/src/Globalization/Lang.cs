/*
 * Supplies every user-facing string of the add-in in English or Russian. A static constructor runs
 * once, before the first use of any member, reads Excel's UI language, stores the matching culture
 * and sets the Rus flag. Each property then checks Rus on every read and returns the Russian text
 * when it is true, otherwise the English text. Because nothing is cached, changing Rus later
 * switches all later reads at once. Extensions.IsEditMode, for example, passes
 * YouCantWorkWhileEditing straight to a message box.
 */
using System;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace ValsaRia.Globalization
{
    static class Lang
    {
        /// <summary>
        /// Runs after the static field initializers below, so the values it assigns to Rus and
        /// Culture are not overwritten by their false and null initial values. It needs
        /// Globals.ThisAddIn.Application to be available at the first access to Lang; if anything
        /// here throws, the runtime wraps the error in a TypeInitializationException and every
        /// later access to Lang fails as well.
        /// </summary>
        static Lang()
        {
            // Excel reports the UI language as a numeric locale ID, and the CultureInfo(int)
            // constructor turns it into a culture; the same object is stored in Culture and set as
            // the UI culture of the thread that happens to run this constructor, not of other
            // threads.
            Thread.CurrentThread.CurrentUICulture = Globalization.Lang.Culture = new System.Globalization.CultureInfo(Globals.ThisAddIn.Application.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI));
            // Matches by substring on the lower-cased culture name: for example ru-RU becomes
            // ru-ru, contains ru and sets Rus to true, while en-US gives false and leaves the
            // English text.
            Rus = Thread.CurrentThread.CurrentUICulture.Name.ToLower().Contains("ru");
        }

        /// <summary>
        /// Selects the language of every property below; false, its value before the constructor
        /// body runs, means English.
        /// </summary>
        internal static bool Rus = false;
        /// <summary>
        /// Holds the culture built from Excel's UI language; null only until the static constructor
        /// finishes.
        /// </summary>
        internal static System.Globalization.CultureInfo Culture = null;

        /// <summary>
        /// Each property here has the same two-branch shape: when Rus is false the English literal
        /// is returned, otherwise the Russian one, so a new string must be added in both branches
        /// to stay translated.
        /// </summary>
        internal static string BasicVersion
        {
            get
            {
                if (!Rus) { return "Basic version"; }
                return "Базовая версия";
            }
        }

        internal static string ProVersion
        {
            get
            {
                if (!Rus) { return "Professional version"; }
                return "Профессиональная версия";
            }
        }

        /// <summary>
        /// Registered and unregistered captions form a pair next to the edition captions above; the
        /// property reads no licence state, so the caller decides which one to show.
        /// </summary>
        internal static string ActivatedVersion
        {
            get
            {
                if (!Rus) { return "Registered version"; }
                return "Зарегистрированная версия";
            }
        }

        internal static string NonActivatedVersion
        {
            get
            {
                if (!Rus) { return "Unregistered version"; }
                return "Незарегистрированная версия";
            }
        }

        internal static string GetLicenseUrl
        {
            get
            {
                if (!Rus) { return "http://addin.example/download.html"; }
                return "http://addin.example/ru/download.html";
            }
        }

        internal static string HomePageUrl
        {
            get
            {
                if (!Rus) { return "http://addin.example"; }
                return "http://addin.example/ru";
            }
        }

        /// <summary>
        /// Messages for the outcome of a key registration attempt, from success through a rejected
        /// key to a connection failure; they only carry text and check no key.
        /// </summary>
        internal static string ThankYouRegister
        {
            get
            {
                if (!Rus) { return "Thank you, registration completed, please restart Excel."; }
                return "Спаcибо, регистрация выполнена, перезапустите Excel.";
            }
        }

        internal static string ActivationsLimit
        {
            get
            {
                if (!Rus) { return "Registration failed – wrong key or exceeded limit for key activations."; }
                return "Превышен лимит активаций ключа";
            }
        }

        internal static string BadKey
        {
            get
            {
                if (!Rus) { return "Bad key. Input valid key."; }
                return "Ключ неверный. Введите правильный ключ.";
            }
        }

        internal static string ConnectionError
        {
            get
            {
                if (!Rus) { return "Connection error. Try again later."; }
                return "Ошибка соединения. Повторите попытку позже";
            }
        }

        /// <summary>
        /// Short label for an empty state, returned as visible text rather than an empty string.
        /// </summary>
        internal static string Empty
        {
            get
            {
                if (!Rus) { return "Empty"; }
                return "Пусто";
            }
        }

        internal static string OldVersionDetected
        {
            get
            {
                if (!Rus) { return "ValsaRia has detected that an older version of ValsaRia has already been installed on your computer. Your notes will be converted for use in the newer version."; }
                return "ValsaRia обнаружила старую версию базы заметок. Она будет преобразована в новую версию автоматически.";
            }
        }

        /// <summary>
        /// The number in this message is part of the wording only; the property neither reads nor
        /// enforces any count of notes.
        /// </summary>
        internal static string NotesLimit
        {
            get
            {
                if (!Rus) { return "You can create a maximum of 15 notes per MS Excel workbook when using the Basic version of ValsaRia. If you want to remove this limit, please click OK to upgrade to the Pro version."; }
                return "Базовая версия ValsaRia позволяет создавать не более 15 заметок для одной книги Excel. Для снятия этого ограничения, пожалуйста, обновитесь до Профессиональной версии. Обновить?";
            }
        }

        internal static string Import
        {
            get
            {
                if (!Rus) { return "Import"; }
                return "Импорт";
            }
        }

        internal static string Export
        {
            get
            {
                if (!Rus) { return "Export"; }
                return "Экспорт";
            }
        }

        /// <summary>
        /// Formatted for a file dialog's Filter property: the text before the bar is the label the
        /// user sees and the part after it lists the patterns, separated by a semicolon, so .rtf
        /// and .txt files both appear under one entry.
        /// </summary>
        internal static string TextFilesFilter
        {
            get
            {
                if (!Rus) { return "Rich Text Files, Regular Text Files (*.rtf, *.txt)|*.rtf;*.txt"; }
                return "Текстовые файлы (*.rtf, *.txt)|*.rtf;*.txt";
            }
        }

        internal static string EnternoteName
        {
            get
            {
                if (!Rus) { return "Enter note name"; }
                return "Введите новое имя заметки";
            }
        }

        /// <summary>
        /// Only the hint text; the length check it describes is not made here.
        /// </summary>
        internal static string TypeMore3
        {
            get
            {
                if (!Rus) { return "Type more than 3 symbols"; }
                return "Введите более 3 символов";
            }
        }

        internal static string Unnamed
        {
            get
            {
                if (!Rus) { return "unnamed"; }
                return "без имени";
            }
        }

        /// <summary>
        /// Captions for context-menu commands that add a new note of the named kind.
        /// </summary>
        internal static string ContextMenuAddTextNote
        {
            get
            {
                if (!Rus) { return "Add Text Note"; }
                return "Добавить текстовую заметку";
            }
        }

        internal static string ContextMenuAddWebNote
        {
            get
            {
                if (!Rus) { return "Add Web Page"; }
                return "Добавить веб-страницу";
            }
        }

        /// <summary>
        /// A relative path; the doubled backslash in the literal is a single separator, giving a
        /// file named per language inside a Help folder, and the caller must resolve it against a
        /// base directory.
        /// </summary>
        internal static string LicenseFile
        {
            get
            {
                if (!Rus) { return "Help\\Excel Notes End User License Agreement.rtf"; }
                return "Help\\Excel Заметки Лицензионное соглашение.rtf";
            }
        }

        /// <summary>
        /// Picks the English or Russian manual from the same relative Help folder.
        /// </summary>
        internal static string ManualFile
        {
            get
            {
                if (!Rus) { return "Help\\Help_eng.pdf"; }
                return "Help\\Help_rus.pdf";
            }
        }

        /// <summary>
        /// Inside Lang an unqualified Notes refers to this string property, so code placed in this
        /// class must qualify the Notes type used elsewhere, such as Notes.AppName in Extensions.
        /// </summary>
        internal static string Notes
        {
            get
            {
                if (!Rus) { return "Notes"; }
                return "Заметки";
            }
        }

        /// <summary>
        /// Labels for the note and attachment kinds a user can create.
        /// </summary>
        internal static string TextNote
        {
            get
            {
                if (!Rus) { return "Text note"; }
                return "Текст";
            }
        }

        internal static string WebPage
        {
            get
            {
                if (!Rus) { return "Web page"; }
                return "Веб- страница";
            }
        }

        internal static string AttachLink
        {
            get
            {
                if (!Rus) { return "Attach link"; }
                return "Ярлык";
            }
        }

        internal static string AttachFile
        {
            get
            {
                if (!Rus) { return "Attach file"; }
                return "Файл";
            }
        }

        /// <summary>
        /// Paired import and export targets; each From caption has a matching To caption so the two
        /// sets read alike.
        /// </summary>
        internal static string FromComments
        {
            get
            {
                if (!Rus) { return "From comments"; }
                return "Из примечаний";
            }
        }

        internal static string ToComments
        {
            get
            {
                if (!Rus) { return "To comments"; }
                return "В примечания";
            }
        }

        internal static string FromCells
        {
            get
            {
                if (!Rus) { return "From cells"; }
                return "Из ячеек";
            }
        }

        internal static string ToCells
        {
            get
            {
                if (!Rus) { return "To cells"; }
                return "В ячейки";
            }
        }

        internal static string FromFiles
        {
            get
            {
                if (!Rus) { return "From files"; }
                return "Из файлов";
            }
        }

        internal static string ToFiles
        {
            get
            {
                if (!Rus) { return "To files"; }
                return "В файлы";
            }
        }

        internal static string ExportToWord
        {
            get
            {
                if (!Rus) { return "To word"; }
                return "В Word";
            }
        }

        internal static string DirectoryIndex
        {
            get
            {
                if (!Rus) { return "Directory index"; }
                return "Директория";
            }
        }

        internal static string Copy
        {
            get
            {
                if (!Rus) { return "Copy notes"; }
                return "Копировать";
            }
        }

        internal static string Paste
        {
            get
            {
                if (!Rus) { return "Paste notes"; }
                return "Вставить";
            }
        }

        internal static string DeleteNote
        {
            get
            {
                if (!Rus) { return "Delete note"; }
                return "Удалить заметку";
            }
        }

        internal static string DeleteAttachment
        {
            get
            {
                if (!Rus) { return "Delete attachment"; }
                return "Удалить вложение";
            }
        }

        internal static string Search
        {
            get
            {
                if (!Rus) { return "Search"; }
                return "Поиск";
            }
        }

        internal static string RenameNote
        {
            get
            {
                if (!Rus) { return "Rename note"; }
                return "Переименовать";
            }
        }

        internal static string Manual
        {
            get
            {
                if (!Rus) { return "Manual"; }
                return "Помощь";
            }
        }

        internal static string About
        {
            get
            {
                if (!Rus) { return "About"; }
                return "О программе";
            }
        }

        internal static string Settings
        {
            get
            {
                if (!Rus) { return "Settings"; }
                return "Настройки";
            }
        }

        internal static string Activation
        {
            get
            {
                if (!Rus) { return "Unregistered"; }
                return "Регистрация";
            }
        }

        /// <summary>
        /// The embedded \n characters split the text into lines when shown; the English text has
        /// two lines and the Russian text three.
        /// </summary>
        internal static string RemindToActivate
        {
            get
            {
                if (!Rus) { return "To upgrade to ValsaRia Pro, please purchase a license key on our site.\nIf you already have a license key, insert it in the field below and then press Activate."; }
                return "Чтобы снять ограничение на количество заметок,\nпожалуйста, приобретите ключ на нашем сайте.\nЕсли у вас уже есть ключ, введите его ниже и нажмите Активировать.";
            }
        }

        internal static string ThanksForActivation
        {
            get
            {
                if (!Rus) { return "Thank you for registration!\nYour key is:"; }
                return "Спасибо за регистрацию!\nВаш лицензионный ключ:";
            }
        }

        internal static string View
        {
            get
            {
                if (!Rus) { return "View"; }
                return "Вид";
            }
        }

        internal static string Operations
        {
            get
            {
                if (!Rus) { return "Operations"; }
                return "Операции";
            }
        }

        internal static string Program
        {
            get
            {
                if (!Rus) { return "Program"; }
                return "Программа";
            }
        }

        internal static string Toolbarname
        {
            get
            {
                if (!Rus) { return "ValsaRia toolbar"; }
                return "Панель ValsaRia ";
            }
        }

        internal static string Pin
        {
            get
            {
                if (!Rus) { return "Pin"; }
                return "Закрепить";
            }
        }

        /// <summary>
        /// Contains a {0} placeholder, so it needs string.Format before display: formatting with
        /// Book1.xlsx gives Do you want to save the changes you made to Book1.xlsx?
        /// </summary>
        internal static string SavingPrompt
        {
            get
            {
                if (!Rus) { return "Do you want to save the changes you made to {0}?"; }
                return "Сохранить изменения в {0}?";
            }
        }

        internal static string DeletingPrompt
        {
            get
            {
                if (!Rus) { return "Are you sure you want to delete this note (attachment)?"; }
                return "Вы точно хотите удалить эту заметку?";
            }
        }

        /// <summary>
        /// Ends with a line break followed by a label and a trailing space, so the last change time
        /// can be appended directly after it to complete the question.
        /// </summary>
        internal static string CrushedFileDetected
        {
            get
            {
                if (!Rus) { return "ValsaRia has detected note saving crush, would you like to restore note?\r\n Note last change time "; }
                return "ValsaRia обнаружило ошибку упаковки заметки, восстановить заметку?\r\n Дата последнего изменения заметки ";
            }
        }

        /// <summary>
        /// Shown by Extensions.IsEditMode whenever the command bar control it looks up is missing
        /// or disabled, which that method treats as Excel being in cell-edit mode.
        /// </summary>
        internal static string YouCantWorkWhileEditing
        {
            get
            {
                if (!Rus) { return "You can’t work with notes while editing cells"; }
                return "Вы не можете управлять заметками во время редактирования ячеек";
            }
        }

        /// <summary>
        /// Confirmation text ending in a question mark; the caller handles the answer.
        /// </summary>
        internal static string DeleteTemplate
        {
            get
            {
                if (!Rus) { return "Delete selected template ?"; }
                return "Удалить выбранный шаблон ?";
            }
        }

        internal static string FromTemplate
        {
            get
            {
                if (!Rus) { return "from template"; }
                return "по шаблону";
            }
        }

        internal static string TemplateAdded
        {
            get
            {
                if (!Rus) { return "New template has been added"; }
                return "Новый шаблон добавлен";
            }
        }

        internal static string TemplateError
        {
            get
            {
                if (!Rus) { return "An error was occured while creating the template"; }
                return "Возникла ошибка при создании шаблона";
            }
        }

        /// <summary>
        /// Only the caption of this option; the option's value is not read or kept here.
        /// </summary>
        internal static string DisplayWordToolBar
        {
            get
            {
                if (!Rus) { return "Display Word ribbon"; }
                return "Показывать меню Word";
            }
        }
    }
}
