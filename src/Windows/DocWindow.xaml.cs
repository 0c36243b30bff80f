/*
 * Loads the stored documents and received protocol packages for one workflow key from
 * ReportContext, and shows them in two lists the user can open. Opening a document decodes its
 * bytes, re-indents them as XML and types the text into a newly started Notepad through Win32
 * calls. Opening a protocol reads the package zip and deserializes packageDescription.xml into a
 * пакет. A protocol package has its appendix archive written as an .htm file under a Протоколы
 * folder next to Settings.Location and opened in Internet Explorer. An error package has its
 * description shown in Notepad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Data.SQLite;
using CheckReportClient.Database;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Data.Entity;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CheckReportClient.Classes;
using CheckReportClient.XML;
using Ionic.Zip;
using System.Timers;
using System.Xml.Serialization;

namespace CheckReportClient.Windows
{
    /// <summary>
    /// Логика взаимодействия для DocWindow.xaml
    /// </summary>
    public partial class DocWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// DependencyProperty для строки с содержимым документа
        /// </summary>
        public static readonly DependencyProperty stringResultDP = DependencyProperty.Register("StringResult", typeof(string), typeof(Window));
        /// <summary>
        /// Строка, для привязки на xaml
        /// </summary>
        public string StringResult
        {
            get
            {
                return (string)GetValue(DocWindow.stringResultDP);
            }

            set
            {
                SetValue(DocWindow.stringResultDP, value);
            }
        }


        /// <summary>
        /// Список документов, для привязки на xaml
        /// </summary>
        List<Document> docs;
        /// <summary>
        /// The setter raises no PropertyChanged, so the constructor raises it by name after each
        /// assignment.
        /// </summary>
        public List<Document> Docs
        {
            get { return docs; }
            set
            {
                docs = value;
            }
        }

        /// <summary>
        /// Список протоколов, для привязки на xaml
        /// </summary>
        List<ReceiveMessage> receive;
        public List<ReceiveMessage> Receive
        {
            get { return receive; }
            set
            {
                receive = value;
            }
        }

        /// <summary>
        /// Строка с результатом
        /// </summary>
        List<string> result;
        public List<string> Result { get => result; set => result = value; }


        #region IPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Imports

        /// <summary>
        /// FindWindowEx finds a child window by class name; SetWindowText sets a title; SendMessage
        /// passes a string as lParam, used below to fill Notepad's edit control.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter,
            string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        static extern int SetWindowText(IntPtr hWnd, string text);

        [DllImport("User32.dll")]
        static extern Int32 SendMessage(IntPtr hWnd, int uMsg, int wParam, string lParam);


        #endregion

        /// <summary>
        /// Конструктор окна
        /// </summary>
        /// <param name="GUID">Aссоциативный кллюч для получения документов</param>
        public DocWindow(string GUID)
        {
            InitializeComponent();
            using (ReportContext db = new ReportContext())
            {
                Docs = db.Documents.Where(x => x.ID_WORKFLOW == GUID).ToList();
                OnPropertyChanged("Docs");
                Receive = db.ReceiveMessages.Where(x => x.GUID == GUID).ToList();
                OnPropertyChanged("Receive");
            }
        }

        /// <summary>
        /// Открыть документ
        /// </summary>
        /// <param name="sender">Откуда пришел вызов</param>
        /// <param name="e">Параметры вызова</param>
        private void buttonLook_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is no document to show.
            if (lboxDocs.SelectedIndex == -1)
                return;
            Document selectdoc = lboxDocs.SelectedValue as Document;
            // The bytes are decoded with Encoding.Default, so any encoding named in the XML
            // declaration plays no part in decoding.
            StringResult = System.Text.Encoding.Default.GetString(selectdoc.Filebin);
            // Parse throws if the text is not well-formed XML; ToString then returns it indented.
            XDocument doc = XDocument.Parse(StringResult);
            StringResult = doc.ToString();
            Process process = Process.Start(new ProcessStartInfo("notepad.exe"));
            if (process != null)
            {
                // Waits until Notepad is idle so that MainWindowHandle and its Edit child exist
                // before they are used.
                process.WaitForInputIdle();
                if (!string.IsNullOrEmpty(selectdoc.DocName)) SetWindowText(process.MainWindowHandle, selectdoc.DocName);
                if (!string.IsNullOrEmpty(StringResult))
                {
                    IntPtr editHandle = FindWindowEx(process.MainWindowHandle, IntPtr.Zero, "Edit", null);
                    // 0xC is WM_SETTEXT, which replaces the whole text of the Edit control with
                    // the string.
                    SendMessage(editHandle, 0xC, 0, StringResult);
                }
            }
        }

        /// <summary>
        /// Закрыть окно
        /// </summary>
        /// <param name="sender">Откуда пришел вызов</param>
        /// <param name="e">Параметры вызова</param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Открыть протокол
        /// </summary>
        /// <param name="sender">Откуда пришел вызов</param>
        /// <param name="e">Параметры вызова</param>
        private void buttonProtocolLook_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is no protocol to open.
            if (lboxProtocol.SelectedIndex == -1) return;
            var selectprot = lboxProtocol.SelectedValue as ReceiveMessage;


            ZipFile сжатыйФайл = ZipFile.Read(new MemoryStream(selectprot.FileBin));
            MemoryStream открытыйФайл = new MemoryStream();
            // First throws if the package has no packageDescription.xml entry.
            сжатыйФайл.Entries.First(x => x.FileName == "packageDescription.xml").OpenReader().CopyTo(открытыйФайл);
            // CopyTo leaves the position at the end, so the stream is rewound before the XML
            // reader reads it.
            открытыйФайл.Seek(0, SeekOrigin.Begin);
            var описаниеПакета =
                    DeserializeObject(открытыйФайл, typeof(XML.пакет)) as XML.пакет;
            // Protocols are matched on the transaction type string, while the error case below is
            // matched on the workflow type enum.
            if (описаниеПакета.типТранзакции == "протокол")
            {
               
                if (описаниеПакета.документ.Count(x => x.типДокумента == "протоколПриложение") > 0)
                {
                    string protPril = описаниеПакета.документ.First(x => x.типДокумента == "протоколПриложение").содержимое.имяФайла;
                    MemoryStream открытыйФайл1 = new MemoryStream();
                    сжатыйФайл.Entries.First(x => x.FileName == protPril).OpenReader().CopyTo(открытыйФайл1);
                    открытыйФайл1.Seek(0, SeekOrigin.Begin);
                    // The appendix entry is itself a zip; its first entry is taken as the HTML
                    // content.
                    ZipFile сжатыйФайл1 = ZipFile.Read(открытыйФайл1);
                    MemoryStream открытыйФайл2 = new MemoryStream();
                    сжатыйФайл1.Entries.First().OpenReader().CopyTo(открытыйФайл2);
                    открытыйФайл2.Seek(0, SeekOrigin.Begin);
                    FileInfo fileInfo = new FileInfo(Settings.Location);
                    DirectoryInfo optimDirInfo = fileInfo.Directory;
                    // For example, with Settings.Location at C:\App\app.cfg the folder is
                    // C:\App\Протоколы.
                    string protocolDir = Path.GetFullPath(optimDirInfo.FullName + @"\Протоколы");
                    // The file name is the workflow identifier plus .htm, e.g. abc gives
                    // C:\App\Протоколы\abc.htm.
                    string protocolFile = Path.GetFullPath(Path.Combine(protocolDir,
                            описаниеПакета.идентификаторДокументооборота + ".htm"));
                    // If the identifier holds path parts such as ..\ that resolve outside
                    // Протоколы, nothing is written or opened.
                    if (!IsInsideDirectory(protocolDir, protocolFile))
                        return;
                    if (!Directory.Exists(protocolDir))
                        Directory.CreateDirectory(protocolDir);
                    // An existing file is not overwritten, so a protocol opened before is shown
                    // from the copy already on disk.
                    if (!File.Exists(protocolFile))
                        File.WriteAllBytes(protocolFile,
                            открытыйФайл2.ToArray());
                    // The path is quoted so that spaces in it reach the browser as one argument.
                    Process.Start(new ProcessStartInfo("iexplore.exe",
                            "\"" + protocolFile + "\""));

                }

            }
            else if (описаниеПакета.типДокументооборота == ТипДокументооборота.ОшибкаОбработкиПакета)
            {
                // Only an error package carrying an описаниеОшибки document is shown; otherwise
                // the click does nothing.
                if (описаниеПакета.документ.Count(x => x.типДокумента == "описаниеОшибки") > 0)
                {
                    string errorName = описаниеПакета.документ.First(x => x.типДокумента == "описаниеОшибки").содержимое.имяФайла;
                    MemoryStream ошибка = new MemoryStream();
                    сжатыйФайл.Entries.First(x => x.FileName == errorName).OpenReader().CopyTo(ошибка);
                    ошибка.Seek(0, SeekOrigin.Begin);
                    // The error entry is rewound and deserialized the same way as the package
                    // description.
                    var err = DeserializeObject(ошибка, typeof(XML.ошибка)) as XML.ошибка;
                    Process process = Process.Start(new ProcessStartInfo("notepad.exe"));
                    if (process != null)
                    {
                        process.WaitForInputIdle();
                        // Notepad's title is set to the transaction type, and its text to the
                        // error description.
                        if (!string.IsNullOrEmpty(описаниеПакета.типТранзакции)) SetWindowText(process.MainWindowHandle, описаниеПакета.типТранзакции);
                        if (!string.IsNullOrEmpty(err.описание))
                        {
                            IntPtr editHandle = FindWindowEx(process.MainWindowHandle, IntPtr.Zero, "Edit", null);
                            SendMessage(editHandle, 0xC, 0, err.описание);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trimming then appending one separator keeps C:\A\ from matching C:\AB\x.htm, and the
        /// length check rejects the folder itself. For C:\App\Протоколы and C:\App\Протоколы\x.htm,
        /// the root is C:\App\Протоколы\, the prefix matches ignoring case, and the path is longer,
        /// so the result is true.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string filePath)
        {
            string root = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            return filePath.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                && filePath.Length > root.Length;
        }

        /// <summary>
        /// Reads from the stream's current position, which is why callers rewind first; DTDs are
        /// refused and no resolver is set, so external entities are not loaded. The result is an
        /// object that callers cast with as.
        /// </summary>
        private object DeserializeObject(MemoryStream ms, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(ms, readerSettings))
            {
                return serializer.Deserialize(reader);
            }
        }

    }
}
