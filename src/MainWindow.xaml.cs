/*
 * Acts as the main window of a desktop client that collects XML report files, stores them in a
 * local SQLite database as a package, sends pending packages and tracks the replies. The
 * constructor creates the database file if it is absent and settles the current organization. It
 * then runs ReadResponse, which stores new reply archives from the web service and calls
 * ChangeStatus to set package statuses from them, and UpdatePackages, which reloads the bound
 * Packages list. Sending turns each plain ContentControl row in stackPanelDocument into a Document
 * row, once Check has loaded each file as XML. All of them share one GUID with a new Package row,
 * and SendWindow opens while any package of the organization is still unsent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Data.Common;
using Ionic.Zip;
using System.Net;
using System.ComponentModel;
using CheckReportClient.XML;

namespace CheckReportClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for Packages. UpdatePackages replaces it as a whole and never changes it in
        /// place, so bindings learn of changes only through the PropertyChanged event raised there.
        /// </summary>
        List<Database.Package> packages;

        #region Свойства
        /// <summary>
        /// The setter raises no notification, so code that assigns it must call
        /// OnPropertyChanged("Packages") itself, as UpdatePackages does.
        /// </summary>
        public List<Database.Package> Packages
        {
            get { return packages; }
            set { packages = value; }
        }

        #endregion
        #region Конструкторы
        public MainWindow()
        {
            InitializeComponent();
            #region Создаем базу данных при первом запуске
            // On first run the SQLite file at Classes.Settings.Location is absent, so the four
            // tables are created before any context opens it. If creation fails, CreateDatabase
            // only shows a message and the constructor goes on.
            if (!File.Exists(Classes.Settings.Location))
                CreateDatabase();
            #endregion

            using (Database.ReportContext db = new Database.ReportContext())
            {
                #region Выбор и создание орагнизации

                // Exactly one stored organization is picked automatically. With none or several,
                // OrgWindow is shown, and on a true result it is expected to have set
                // Classes.Settings.CurrentOrganization, which the title line reads.
                if (db.Organizations.Count() == 1)
                {
                    Classes.Settings.CurrentOrganization = db.Organizations.First();
                }
                else
                {
                    //Создаем новый элемент
                    Windows.OrgWindow orgWindow = new Windows.OrgWindow();

                    //Переходим на него
                    bool? result = orgWindow.ShowDialog();

                    //Вернулись с результатом
                    if (result == false)
                    {
                        // Cancelling the organization dialog closes the window, and the return
                        // keeps ReadResponse and UpdatePackages from running without a current
                        // organization.
                        this.Close();
                        return;
                    }
                }

                this.Title = "Система добазовой проверки отчетности в ПФР - " + Classes.Settings.CurrentOrganization.FULLNAME;
                // Replies are fetched and statuses recomputed before the list is loaded, so the
                // first display already shows current statuses.
                ReadResponse();
                UpdatePackages();
                #endregion
            }
        }
        #endregion
        #region Методы

        #region Обновление данных

        /// <summary>
        /// Обновляет список загруженных документовообротов
        /// </summary>
        private void UpdatePackages()
        {
            // Keeps packages whose ID_SENDER equals the current organization's INS, newest first.
            // The first ToList brings the rows into memory so that DateTime.Parse on the
            // DATE_SENDED text runs in C# rather than in the query.
            using (Database.ReportContext db = new Database.ReportContext())
            {
                //Изменяем список пакетов
                Packages = db.Packages.Where(x => x.ID_SENDER == Classes.Settings.CurrentOrganization.INS).ToList().OrderByDescending(x => DateTime.Parse(x.DATE_SENDED)).ToList();
                // Needed because the Packages setter does not notify; this makes the bound grid
                // read the new list.
                OnPropertyChanged("Packages");
            }
        }

        #endregion
        #region Работа с базой данных

        /// <summary>
        /// Создает новый файл базы данных
        /// </summary>
        private void CreateDatabase()
        {
            // Any failure while creating the file or the tables is caught here and shown in a
            // message box, so the caller continues either way.
            try
            {
                // Creates an empty database file, and the four CREATE TABLE statements below then
                // run one after another on a single connection and command.
                System.Data.SQLite.SQLiteConnection.CreateFile(Classes.Settings.Location);
                System.Data.SQLite.SQLiteConnectionStringBuilder builder = new System.Data.SQLite.SQLiteConnectionStringBuilder();
                builder.DataSource = Classes.Settings.Location;

                using (System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(builder.ConnectionString))
                {
                    connection.Open();
                    using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(connection))
                    {

                        //Создание таблицы с орагнизациями
                        command.CommandText = @"CREATE TABLE `Organizations` (`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `FULLNAME`	TEXT NOT NULL, `INN`	TEXT NOT NULL, `INS`	TEXT NOT NULL, `PFR`	TEXT NOT NULL);";
                        // Organizations supplies INS, written as ID_SENDER of packages, and
                        // FULLNAME, which ReadResponse matches against NAME_SENDER.
                        command.ExecuteNonQuery();

                        //Создание таблицы с документами
                        command.CommandText = @"CREATE TABLE `Documents` (`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `ID_WORKFLOW`	TEXT NOT NULL, `FILEBIN`	BLOB NOT NULL, `DOCTYPE`	TEXT NOT NULL, `DOCNAME`	TEXT NOT NULL);";
                        // A document is tied to its package only through ID_WORKFLOW holding the
                        // package GUID; no foreign key is declared.
                        command.ExecuteNonQuery();

                        //Создание таблицы с пакетами
                        command.CommandText = @"CREATE TABLE `Packages` (	`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `GUID`	TEXT NOT NULL, `ID_SENDER`	TEXT NOT NULL, `NAME_SENDER`	TEXT NOT NULL, `DATE_SENDED`	TEXT NOT NULL, `STATUS`	TEXT NOT NULL, `RESULT`	TEXT);";
                        // DATE_SENDED is text written as "dd.MM.yyyy HH:mm:ss" and parsed back by
                        // UpdatePackages. RESULT is the only nullable column and is filled only
                        // when a protocol is read.
                        command.ExecuteNonQuery();

                        //Создание таблицы с ответными сообщениями
                        command.CommandText = @"CREATE TABLE `ReceiveMessages` (`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `GUID`	TEXT NOT NULL, `FILEBIN`	BLOB NOT NULL, `ID_TRANSACTION`	TEXT NOT NULL);";
                        // Each reply archive is kept whole in FILEBIN and keyed by workflow GUID
                        // and transaction type; ReadResponse adds at most one row per such pair.
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                    connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                //Ошибка при создании файла базы данных
                MessageBox.Show("Не удалось создать файл базы данных\n" + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
        #endregion
        #region Добавление и очистка документов

        //Выбор и добавление документа
        private void buttonSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // No filter is set on the dialog, so any file can be chosen; Check rejects non-XML
            // files only at send time.
            var dialog = new Microsoft.Win32.OpenFileDialog();

            if (dialog.ShowDialog() == true)
            {
                //Нажата кнопка открыть файл
                var grid = (sender as Control).Parent as Grid;
                // The sender must sit in the same Grid as the path TextBox.
                // TextBox_MouseLeftButtonDown passes the TextBox itself as sender, whose parent is
                // that same Grid.
                grid.Children.OfType<TextBox>().First().Text = dialog.FileName;
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            //Нажата кнопка закрытия
            var grid = (sender as Button).Parent as Grid;

            // Each document row is a ContentControl whose template holds the grid. The row that
            // contains the clicked button's grid is removed, and break ends the loop right after
            // the collection changes.
            foreach (ContentControl cc in stackPanelDocument.Children.OfType<ContentControl>())
            {
                if (cc.IsAncestorOf(grid))
                {
                    stackPanelDocument.Children.Remove(cc);
                    break;
                }
            }
        }

        private void buttonAddFile_Click(object sender, RoutedEventArgs e)
        {
            //Добавление нового файла
            var contextMenu = this.FindResource("contextMenuAddFile") as ContextMenu;
            // buttonDocumentAdd expects a MenuItem sender whose Tag names the document type of the
            // row to add.
            contextMenu.IsOpen = true;
        }
        #endregion   
        #region Работа с докуметоборотом

        /// <summary>
        /// Изменяет текущее юридическое лицо
        /// </summary>
        private void buttonChangeOrg_Click(object sender, RoutedEventArgs e)
        {
            //Нажата кнопка смены организации
            //Создаем новый элемент
            Windows.OrgWindow orgWindow = new Windows.OrgWindow();

            //Переходим на него
            bool? result = orgWindow.ShowDialog();

            //Вернулись с результатом
            if(result == true)
            {
                // After the organization changes, replies for the new organization are fetched,
                // and the list is reloaded so it shows the updated statuses.
                UpdatePackages();
                ReadResponse();
                UpdatePackages();
                // The title is rebuilt because the current organization has changed.
                this.Title = "Система добазовой проверки отчетности в ПФР - " + Classes.Settings.CurrentOrganization.FULLNAME;
            }
        }
        #endregion  
        #region Отправка и проверка документов

        /// <summary>
        /// Генерирует новый GUID
        /// </summary>
        /// <returns></returns>
        private string NewGuid()
        {
            // Gives 32 hex digits with no dashes. The value serves as the package GUID and as
            // ID_WORKFLOW of every document in it.
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        //Отправка документа на сервер
        private void buttonSendFiles_Click(object sender, RoutedEventArgs e)
        {
            #region Добавляем документооборот
            try
            {
                // The exact-type test below counts only plain ContentControl rows and skips
                // derived controls, such as the checkbox mentioned below. With no such rows,
                // nothing is added, but the sending block still runs.
                var cc = stackPanelDocument.Children.OfType<ContentControl>().ToList();

                //Есть выбранный файл
                if (cc.Where(x => x.GetType() == typeof(ContentControl)).Count() != 0)
                {
                    // Every file is checked before any row is written. Each document is then saved
                    // at once with its own SaveChanges, and the Package row is written only after
                    // the loop.
                    if (Check() == false)
                        return;

                    //Генерируем GUID
                    string guid = NewGuid();

                    //Добавляем документы
                    using (Database.ReportContext db = new Database.ReportContext())
                    {
                        // Walks the same snapshot of rows that Check has just validated.
                        for (int i = 0; i < cc.Count(); i++)
                        {
                            //Если это чечкбокс для начала документооборота
                            if (cc[i].GetType() != typeof(ContentControl))
                                continue;

                            //Получаем путь к файлу из textbox
                            string filePath = (System.Windows.Media.VisualTreeHelper.GetChild(cc[i], 0) as Grid).Children.OfType<TextBox>().First().Text;

                            //Открыли файл, смотрим, что записать в бинарные данные
                            // If the file vanished after Check, this throws and the outer catch
                            // reports it.
                            byte[] file = File.ReadAllBytes(filePath);

                            //Создали документ
                            var doc = new Database.Document();
                            // All documents of one submission share this GUID with the package,
                            // which is how DocWindow and the reply handling find them.
                            doc.ID_WORKFLOW = guid;
                            doc.Filebin = file;
                            // The Tag was copied from the chosen menu item when the row was added
                            // in buttonDocumentAdd, and it becomes the document type.
                            doc.DocType = cc[i].Tag.ToString();
                            // Only the file name is stored; the directory is dropped.
                            doc.DocName = System.IO.Path.GetFileName(filePath);

                            //Добавили
                            db.Documents.Add(doc);
                            db.SaveChanges();

                        }

                        //Создали пакет
                        Database.Package package = new Database.Package();
                        package.GUID = guid;
                        package.ID_SENDER = Classes.Settings.CurrentOrganization.INS;
                        package.NAME_SENDER = Classes.Settings.CurrentOrganization.FULLNAME;
                        package.DATE_SENDED = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                        package.STATUS = "Не отправлено";

                        //Добавили
                        db.Packages.Add(package);
                        // The package is saved with status "Не отправлено", the value the sending
                        // block below looks for.
                        db.SaveChanges();

                    }

                    // Reloads the list so the new package shows at once, before any sending.
                    UpdatePackages();
                }
            }
            catch (Exception exep)
            {
                // Ошибка при записи данных
                MessageBox.Show("Не удалось записать выбранные документы в базу данных.\n" + "Причина: " + exep.Message);
            }
            #endregion
            #region Если есть докумaенты на отправку, то отправляем
            // A fresh context is used, so this query sees the rows saved above.
            using (Database.ReportContext db = new Database.ReportContext())
            {
                // Sending runs whenever a package of the current organization is still
                // "Не отправлено", even if nothing new was added just now or adding failed.
                if (db.Packages.Where(x => x.STATUS == "Не отправлено" && x.ID_SENDER == Classes.Settings.CurrentOrganization.INS).Count() > 0)
                {
                    // Errors from SendWindow are shown in a message box, and the list is reloaded
                    // whether sending worked or not.
                    try
                    {
                        Windows.SendWindow send = new Windows.SendWindow();
                        send.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Не удалось отправить документы.\nПричина: " + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    UpdatePackages();
                }
            }           
            #endregion
        }

        /// <summary>
        /// Проверить файлы на соответствие формату
        /// </summary>
        /// <returns></returns>
        private bool Check()
        {
            // Holds the path currently being loaded, so the XmlException handler can name the file
            // that failed.
            string title = "";
            try
            {
                // Reads the same rows as buttonSendFiles_Click and applies the same exact-type
                // filter.
                var cc = stackPanelDocument.Children.OfType<ContentControl>().ToList();
                //Проверка файлов на соответствие формату

                //Сначала проверить все файлы на соответствие формату xml
                for (int i = 0; i < cc.Count(); i++)
                {
                    //Если это чечкбокс для начала документооборота
                    if (cc[i].GetType() != typeof(ContentControl))
                        continue;
                    //Получаем путь к файлу из textbox
                    string path = (System.Windows.Media.VisualTreeHelper.GetChild(cc[i], 0) as Grid).Children.OfType<TextBox>().First().Text;
                    title = path;

                    System.Xml.XmlDocument file = new System.Xml.XmlDocument();
                    // With a null XmlResolver no external DTDs or entities are fetched while
                    // loading. Only well-formedness is tested here, not a schema.
                    file.XmlResolver = null;

                    // A malformed file raises XmlException and a missing path raises
                    // FileNotFoundException. Any other exception is not caught here and reaches
                    // the catch in buttonSendFiles_Click.
                    file.Load(path);
                }

                // Returns true only if every document row loaded; with no document rows the loop
                // is empty and the result is also true.
                return true;
            }
            catch (System.Xml.XmlException)
            {
                // FileInfo is used here only to cut the path down to the file name for the
                // message.
                System.IO.FileInfo fi = new System.IO.FileInfo(title);
                MessageBox.Show("Файл " + fi.Name + " не соответствует формату XML", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            catch (FileNotFoundException)
            {
                // Returns false, so the caller writes nothing to the database.
                MessageBox.Show("Выбранный файл не найден", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local before the null check keeps an unsubscribe between
            // the check and the call from causing a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        //При клике выбираем с помощью диалогового окна файл
        private void TextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking opens the file dialog only when the box is empty; once a path is set,
            // clicks do nothing.
            if ((sender as TextBox).Text == "")
                buttonSelectFile_Click(sender, new RoutedEventArgs());
        }

        private void buttonFormDSVadd_Click(object sender, RoutedEventArgs e)
        {
        }

        //Добавление документа
        private void buttonDocumentAdd(object sender, RoutedEventArgs e)
        {
            //Нажали на кнопку добавления документа
            string tag = (sender as MenuItem).Tag.ToString();

            // A false result from CheckTypeWorkflow cancels adding the row.
            if (CheckTypeWorkflow(tag) == false)
                return;
            ContentControl contentControl = new ContentControl();
            // The style supplies the template (Grid, TextBox, buttons) that other handlers reach
            // through Parent and VisualTreeHelper.GetChild(cc, 0).
            contentControl.Style = this.FindResource("contentControlStyle") as Style;
            contentControl.Tag = tag;
            stackPanelDocument.Children.Add(contentControl);
        }

        private bool CheckTypeWorkflow(string tag)
        {
            bool res = true;

            var cc = stackPanelDocument.Children.OfType<ContentControl>().Where(x => x.GetType() == typeof(ContentControl)).ToList();

            List<string> error = new List<string>();

            if (error.Count > 0)
                res = false;
            return res;
        }

        /// <summary>
        /// Нажали на кнопку обновить
        /// </summary>
        private void buttonCheckResponse_Click(object sender, RoutedEventArgs e)
        {
            // Manual refresh: pulls replies from the server, recomputes statuses, then reloads the
            // list.
            ReadResponse();
            UpdatePackages();
        }

        /// <summary>
        /// Чтение всех ответных сообщений с сервера
        /// </summary>
        private void ReadResponse()
        {
            // Only WebException is caught; a broken archive or a missing description entry leaves
            // this method as an exception. Packages are picked by NAME_SENDER equal to the
            // organization's FULLNAME and skip those with status "Есть протокол". ChangeStatus
            // runs even when the server is unreachable, using the messages already stored.
            try
            {
                // Читаем то что уже пришло
                //Хранилище данных на сервере
                WebService.CheckReportWebService webService = new WebService.CheckReportWebService();

                //Чтение ответных сообщений в базу данных
                using (Database.ReportContext db = new Database.ReportContext())
                {
                    //Для каждого пакета с ответными сообщениями
                    foreach (var package in db.Packages.Where(x => x.STATUS != "Есть протокол" && x.NAME_SENDER == Classes.Settings.CurrentOrganization.FULLNAME).ToList())
                    {
                        // Смотрим, что пришло (.zip)
                        // One package may return several reply archives.
                        List<byte[]> zipStreams = webService.ReadResult(package.GUID).ToList();

                        // ReadResult can return several archives for one package. Those already
                        // stored are skipped by the duplicate check below.
                        foreach(var zipM in zipStreams)
                        {
                            //Десериализация пакета описания
                            пакет packageDescription;
                            //Открыли zip архив
                            var zip = ZipFile.Read(new MemoryStream(zipM));

                            //Нашли файл пакета описания в архиве
                            var ms = new MemoryStream();
                            // First throws if the archive has no packageDescription.xml entry.
                            zip.Entries.First(x => x.FileName == "packageDescription.xml").OpenReader().CopyTo(ms);

                            // CopyTo leaves the position at the end, so the stream must be rewound
                            // before the serializer can read it.
                            ms.Seek(0, System.IO.SeekOrigin.Begin);


                            //Десериализуем его
                            packageDescription = (пакет)DeserializeObject(ms, typeof(пакет));

                            //Проверяем отсутствие данного сообщения в базе данных
                            if (db.ReceiveMessages.Where(x => x.GUID == packageDescription.идентификаторДокументооборота && x.Id_Transaction == packageDescription.типТранзакции).Count() == 0)
                            {
                                // The duplicate key comes from the description inside the archive,
                                // not from package.GUID. For example, polling again and getting
                                // the same "протокол" reply adds no second row.
                                Database.ReceiveMessage rm = new Database.ReceiveMessage();
                                rm.GUID = packageDescription.идентификаторДокументооборота;
                                rm.FileBin = zipM;
                                rm.Id_Transaction = packageDescription.типТранзакции;

                                //Добавляем запись
                                db.ReceiveMessages.Add(rm);
                                // Saving after each message lets the Count query for the next
                                // archive in the same batch see it.
                                db.SaveChanges();
                            }
                        }
                    }                    
                }
            }
            catch (WebException)
            {
                // Only a message is shown; statuses are still recomputed from stored replies.
                MessageBox.Show("Не удалось соединиться с сервером для проверки результатов.\nПожалуйста, попробуйте позже", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            //Изменяем статусы документооборотов
            ChangeStatus();
        }

        /// <summary>
        /// Изменяет статусы документооборотов по ответным сообщениям
        /// </summary>
        private void ChangeStatus()
        {
            // Unlike ReadResponse, this pass is not limited to the current organization: every
            // package without status "Есть протокол" is checked again.
            using (Database.ReportContext db = new Database.ReportContext())
            {
                //Бежим по всем документоборотам не с протоколом
                foreach (var package in db.Packages.Where(x => x.STATUS != "Есть протокол").ToList())
                {
                    //Смотрим ответные сообщения
                    var messages = db.ReceiveMessages.Where(x => x.GUID == package.GUID).ToList();
                    
                    #region Если есть протокол, то определяем его тип
                    // A "протокол" reply sets "Есть протокол" plus RESULT; otherwise
                    // "подтверждениеПолучения" sets "Есть подтверждение". The
                    // "уведомлениеОбОшибке" test below runs after either branch and overwrites the
                    // status. For example, a confirmation plus an error notice ends as "Ошибка".
                    if (messages.Where(x => x.Id_Transaction == "протокол").Count() > 0)
                    {
                        //Есть протокол

                        //Устанавливаем статус "Есть протокол" и тип результата
                        db.Packages.Where(x => x.GUID == package.GUID).First().STATUS = "Есть протокол";

                        // If several protocol messages exist, only the first one is read.
                        var item = messages.First(x => x.Id_Transaction == "протокол");

                        //Чиатем пакет описания, находим имя файла протокольного в пакете
                        var zip = ZipFile.Read(new MemoryStream(item.FileBin));

                        var ms = new MemoryStream();

                        // The stored archive has the same layout ReadResponse relied on, with
                        // packageDescription.xml at its root.
                        zip.Entries.First(x => x.FileName == "packageDescription.xml").OpenReader().CopyTo(ms);

                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                        //Десериализуем его
                        var packageDescription = (пакет)DeserializeObject(ms, typeof(пакет));

                        // The protocol file name comes from the description's document entry of
                        // type "протокол"; First throws if there is none.
                        var protocolName = packageDescription.документ.First(x => x.типДокумента == "протокол").содержимое.имяФайла;


                        //Читаем протокольный файл в пакете
                        var ms2 = new MemoryStream();

                        // The protocol file is itself a zip nested in the reply archive, so it is
                        // copied out and rewound before being opened.
                        zip.Entries.First(x => x.FileName == protocolName).OpenReader().CopyTo(ms2);
                        ms2.Seek(0, System.IO.SeekOrigin.Begin);

                        var zip2 = ZipFile.Read(ms2);

                        var ms3 = new MemoryStream();

                        // The first entry of the inner archive is taken to be the protocol XML.
                        zip2.Entries.First().OpenReader().CopyTo(ms3);

                        ms3.Seek(0, System.IO.SeekOrigin.Begin);


                        //Десериализуем его
                        var protocol = (протокол)DeserializeObject(ms3, typeof(протокол));

                        //Смотрим, что в нем
                        //Читаем, положительный ли он
                        if (protocol.являетсяПоложительным)
                        {
                            //Положительный
                            db.Packages.Where(x => x.GUID == package.GUID).First().RESULT = "Положительный";
                        }
                        else
                        {
                            //Отрицательный
                            db.Packages.Where(x => x.GUID == package.GUID).First().RESULT = "Отрицательный";
                        }

                        // Status and RESULT are saved together, so the package drops out of later
                        // passes, which skip "Есть протокол".
                        db.SaveChanges();
                    }
                    #endregion
                    else if (messages.Where(x => x.Id_Transaction == "подтверждениеПолучения").Count() > 0)
                    {
                            //Есть подтверждение
                            db.Packages.Where(x => x.GUID == package.GUID).First().STATUS = "Есть подтверждение";

                            db.SaveChanges();
                    }

                    // This runs after the protocol and confirmation checks on purpose, so an error
                    // notice sets "Ошибка" even when a protocol was also recorded.
                    if (messages.Where(x => x.Id_Transaction == "уведомлениеОбОшибке").Count() > 0)
                    {
                        // Есть ошибки
                        db.Packages.Where(x => x.GUID == package.GUID).First().STATUS = "Ошибка";

                        db.SaveChanges();
                    }
                }
                // UpdatePackages opens its own context and reloads the list after all statuses are
                // saved.
                UpdatePackages();
            }
        }

        /// <summary>
        /// Десериалиация объекта
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="type"></param>
        private object DeserializeObject(MemoryStream ms, Type type)
        {
            // A new serializer is built on each call. The stream must already be at position 0,
            // which every caller ensures with Seek.
            var xml = new System.Xml.Serialization.XmlSerializer(type);
            return xml.Deserialize(System.Xml.XmlReader.Create(ms));
        }

        #endregion

        private void buttonLookDocs_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue is null when no row is selected in the grid.
            if(packageDataGrid.SelectedValue == null)
            {
                MessageBox.Show("Пожалуйста, выберите документооборот из таблицы", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // DocWindow receives the package GUID, which also serves as ID_WORKFLOW of the
                // package's documents.
                Database.Package package = packageDataGrid.SelectedValue as Database.Package;

                Windows.DocWindow docWindow = new Windows.DocWindow(package.GUID);
                docWindow.ShowDialog();
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help window without blocking, unlike the dialogs above, and passes this
            // window to its constructor.
            Windows.HelpWindow helpWindow = new Windows.HelpWindow(this);
            helpWindow.Show();
        }

        private void buttonZenvevan_Click(object sender, RoutedEventArgs e)
        {
            // Starts Internet Explorer as a separate process with a fixed site address.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("iexplore.exe", "www.vendor-portal.example"));
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the window without blocking, so the main window stays usable.
            Windows.EbsWindow ebsWindow = new Windows.EbsWindow();

            ebsWindow.Show();
        }
        #endregion
    }
}
