/*
 * Sends every unsent report package of the current organization to a web service, one at a time.
 * When the window has rendered, it counts the unsent packages, sets the progress bar to that count
 * and starts a background worker. For each package, the worker zips and encrypts each document and
 * a data description with a downloaded certificate. It adds a plain package description, uploads
 * the archive and marks the package as sent. When the work ends, the completion handler disposes
 * the worker, and its Disposed handler closes the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Xml.Serialization;
using CheckReportClient.Classes;
using CheckReportClient.Crypto;
using CheckReportClient.Database;
using CheckReportClient.XML;
using CheckReportClient.WebService;
using Ionic.Zip;
using System.Windows.Controls;
using System.Collections.Generic;

namespace CheckReportClient.Windows
{
    /// <summary>
    /// Логика взаимодействия для SendWindow.xaml
    /// </summary>
    public partial class SendWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created and started in Window_ContentRendered. The Closing handler reads it to request
        /// cancellation.
        /// </summary>
        private BackgroundWorker worker;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backs the Text property, which the progress handler sets to a text like "3 из 10" (3 of
        /// 10).
        /// </summary>
        public static readonly DependencyProperty textDP = DependencyProperty.Register("Text", typeof(string), typeof(Window));

        public string Text
        {
            get
            {
                return (string)GetValue(textDP);
            }
            set
            {
                SetValue(textDP, value);
            }
        }

        public SendWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the window is drawn. The count it queries uses the same filter as the loop in
        /// worker_DoWork, so the progress bar's Maximum matches the number of packages the loop
        /// will visit.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            using (ReportContext context = new ReportContext())
            {
                pbSend.Maximum = context.Packages.Where(x => x.STATUS == "Не отправлено" && x.ID_SENDER == Settings.CurrentOrganization.INS).Count();
            }
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.Disposed += new EventHandler(worker_Disposed);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Any early return here still raises RunWorkerCompleted, which closes the window. Packages
        /// already uploaded keep their sent status, and the rest stay unsent for the next run.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            X509Certificate2 cert = FindCertificate();

            if (cert == null)
                return;
            try
            {
                using (ReportContext context = new ReportContext())
                {
                    if (!context.Packages.Any())
                        return;
                    int i = 0;
                    // ToList loads the whole batch first, so the loop does not hold an open query
                    // while it saves status changes through the same context.
                    foreach (Package p in context.Packages.Where(x => x.STATUS == "Не отправлено" && x.ID_SENDER == Settings.CurrentOrganization.INS).ToList())
                    {
                        // Cancellation is checked only between packages, so a package that has
                        // started is finished before the loop stops.
                        if (worker.CancellationPending)
                            return;
                        i++;
                        (sender as BackgroundWorker).ReportProgress(i);
                        ZipFile zip = new ZipFile();
                        List<Document> docs = context.Documents.Where(x => x.ID_WORKFLOW == p.GUID).ToList();
                        пакет pk = FormPackageDescription(p.GUID);
                        if (pk == null)
                            return;
                        // Holds one entry per document plus one for the data description. With 2
                        // documents the length is 3: indices 0 and 1 are the documents and index 2
                        // is the description.
                        pk.документ = new пакетДокумент[docs.Count + 1];
                        описаниеСведений ds = FormDataDescription();
                        if (ds == null)
                            return;
                        ds.описаниеПачек = new ТипОписаниеПачекПачка[docs.Count];
                        // Each document is first zipped on its own, and then the zip bytes are
                        // encrypted with the certificate. This is why every entry is flagged as
                        // both compressed and encrypted.
                        for (int j = 0; j < docs.Count; j++ )
                        {
                            ZipFile doczip = new ZipFile();
                            doczip.AddEntry(docs[j].DocName, docs[j].Filebin);
                            MemoryStream zipStream = new MemoryStream();
                            doczip.Save(zipStream);
                            doczip.Dispose();
                            zipStream.Seek(0, SeekOrigin.Begin);
                            byte[] message;
                            CryptoError err;
                            Operations.EncryptBytes(zipStream.ToArray(), cert, out message, out err);
                            if (err != CryptoError.None)
                            {
                                MessageBox.Show("Ошибка шифрования данных.\nПроверьте, корректно ли установлен Крипто Про, или переустановите его", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                                worker.CancelAsync();
                                return;
                            }
                            // The encrypted file gets a random name in the outer archive. The
                            // original DocName is recorded only inside the encrypted data
                            // description.
                            string filename = NewGuid() + ".bin";
                            zip.AddEntry(filename, message);
                            // The same id links the batch entry in the data description to the
                            // document entry in the package description.
                            string id = NewGuid();
                            ds.описаниеПачек[j] = new ТипОписаниеПачекПачка();
                            ds.описаниеПачек[j].идентификаторДокумента = id;
                            ds.описаниеПачек[j].имяФайла = docs[j].DocName;
                            pk.документ[j] = new пакетДокумент();
                            pk.документ[j].зашифрован = true;
                            pk.документ[j].сжат = true;
                            pk.документ[j].идентификаторДокумента = id;
                            pk.документ[j].типДокумента = docs[j].DocType;
                            pk.документ[j].содержимое = new пакетДокументСодержимое();
                            pk.документ[j].содержимое.имяФайла = filename;
                            // With XmlSerializer, a value-type member is written only when its
                            // matching Specified flag is true. Without these flags, the encrypted
                            // and compressed flags would be left out of the XML.
                            pk.документ[j].зашифрованSpecified = true;
                            pk.документ[j].сжатSpecified = true;
                        }
                        ZipFile datazip = new ZipFile();
                        string datafilename = NewGuid() + ".bin";
                        // The data description, which now lists every document's name and id, goes
                        // through the same steps as a document: serialize, zip, then encrypt.
                        MemoryStream stream = SerializeObject(ds, typeof(описаниеСведений));
                        datazip.AddEntry(datafilename, stream.ToArray());
                        MemoryStream data_zipStream = new MemoryStream();
                        datazip.Save(data_zipStream);
                        datazip.Dispose();
                        data_zipStream.Seek(0, SeekOrigin.Begin);
                        byte[] dataMessage;
                        CryptoError dataerr;
                        Operations.EncryptBytes(data_zipStream.ToArray(), cert, out dataMessage, out dataerr);
                        if (dataerr != CryptoError.None)
                        {
                            MessageBox.Show("Ошибка шифрования данных.\nПроверьте, корректно ли установлен Крипто Про, или переустановите его", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                            worker.CancelAsync();
                            return;
                        }
                        string dataFilename = NewGuid() + ".bin";
                        zip.AddEntry(dataFilename, dataMessage);
                        string dataId = NewGuid();
                        // Fills the reserved last slot, which is index docs.Count.
                        pk.документ[pk.документ.Count() - 1] = new пакетДокумент();
                        pk.документ[pk.документ.Count() - 1].сжатSpecified = true;
                        pk.документ[pk.документ.Count() - 1].сжат = true;
                        pk.документ[pk.документ.Count() - 1].зашифрованSpecified = true;
                        pk.документ[pk.документ.Count() - 1].зашифрован = true;
                        pk.документ[pk.документ.Count() - 1].идентификаторДокумента = dataId;
                        pk.документ[pk.документ.Count() - 1].типДокумента = "описаниеСведений";
                        pk.документ[pk.документ.Count() - 1].типСодержимого = "xml";
                        pk.документ[pk.документ.Count() - 1].содержимое = new пакетДокументСодержимое();
                        pk.документ[pk.документ.Count() - 1].содержимое.имяФайла = dataFilename;
                        // The package description is added to the archive without encryption,
                        // under a fixed entry name.
                        MemoryStream pkgstream = SerializeObject(pk, typeof(XML.пакет));
                        zip.AddEntry("packageDescription.xml", pkgstream.ToArray());
                        // Builds the archive name from the sender id and the recipient id, joined
                        // by underscores with a new random id.
                        zip.Name = pk.отправитель.идентификаторСубъекта + "_" + pk.получатель.идентификаторСубъекта + "_" + NewGuid();

                        CheckReportWebService cr = new CheckReportWebService();
                        MemoryStream toSend = new MemoryStream();
                        zip.Save(toSend);
                        zip.Dispose();
                        toSend.Seek(0, SeekOrigin.Begin);
                        // A package's status changes only when the service returns true. Otherwise
                        // it stays unsent, and the loop moves on to the next package.
                        if (cr.AddToOperator(toSend.ToArray()))
                        {
                            context.Packages.First(x => x.GUID == p.GUID).STATUS = "Отправлено";
                            context.SaveChanges();
                        }
                    }
                    context.Dispose();
                }
            }
            catch(WebException)
            {
                MessageBox.Show("Не удалось соединиться с сервером. Пожалуйста, попробуйте позже", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                worker.CancelAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Не удалось отправить документы.\nПричина: " + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                worker.CancelAsync();
            }
        }

        /// <summary>
        /// Disposing the worker raises its Disposed event, so the window closes after every run,
        /// whether it succeeded, failed or was cancelled.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            worker.Dispose();
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, so the UI controls can be
        /// updated here directly.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbSend.Value = e.ProgressPercentage;
            Text = pbSend.Value.ToString() + " из " + pbSend.Maximum.ToString();
        }

        private void worker_Disposed(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns the stream with its position at the end. Callers use ToArray, which copies the
        /// whole buffer wherever the position is.
        /// </summary>
        private MemoryStream SerializeObject(object o, Type type)
        {
            MemoryStream memoryStream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(type);
            xs.Serialize(memoryStream, o);
            return memoryStream;
        }

        /// <summary>
        /// Stamps the description with the current local time and uses the organization's INS as
        /// its registration number. The batch list is added later by the caller.
        /// </summary>
        private описаниеСведений FormDataDescription()
        {
            try
            {
                описаниеСведений d = new описаниеСведений();
                d.датаВремяОтправки = DateTime.Now;
                d.регистрационныйНомерОрганизации = Settings.CurrentOrganization.INS;
                return d;
            }
            catch
            {
                MessageBox.Show("Не удалось создать файл описания пачек", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// Builds the package envelope. The sender is the current organization's INS, the sending
        /// system has a fixed id, the recipient is the organization's PFR code, and the workflow id
        /// is the package GUID. The caller adds the document list later.
        /// </summary>
        private пакет FormPackageDescription(string idWorkflow)
        {
            try
            {
                пакет p = new пакет();
                p.СКЗИ = new пакетСКЗИ();
                p.СКЗИ.типСКЗИ = ТипСКЗИ.КриптоПро;
                p.отправитель = new пакетОтправитель();
                p.отправитель.идентификаторСубъекта = Settings.CurrentOrganization.INS;
                p.отправитель.типСубъекта = ТипСубъекта.АбонентСЭД;
                p.отправитель.типСубъектаSpecified = true;
                p.системаОтправителя = new пакетСистемаОтправителя();
                p.системаОтправителя.идентификаторСубъекта = "EBS";
                p.системаОтправителя.типСубъекта = ТипСубъекта.Провайдер;
                p.системаОтправителя.типСубъектаSpecified = true;
                p.получатель = new пакетПолучатель();
                p.получатель.идентификаторСубъекта = Settings.CurrentOrganization.PFR;
                p.получатель.типСубъекта = ТипСубъекта.ОрганПФР;
                p.получатель.типСубъектаSpecified = true;
                p.версияФормата = "1.1";
                p.датаВремяПоступления = DateTime.Now;
                p.идентификаторДокументооборота = idWorkflow;
                p.типДокументооборота = ТипДокументооборота.СведенияПФР;
                p.типДокументооборотаSpecified = true;
                p.датаВремяПоступленияSpecified = true;
                p.типТранзакции = "сведения";
                return p;
            }
            catch
            {
                MessageBox.Show("Не удалось сформировать файл описания транспортого пакета", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// Downloads the certificate whose public key encrypts every file. The address comes from
        /// the CertificateUrl app setting, or a built-in fallback if that setting is missing.
        /// </summary>
        private X509Certificate2 FindCertificate()
        {
            try
            {
                Uri address = new Uri(System.Configuration.ConfigurationManager.AppSettings["CertificateUrl"] ?? "https://certs.example/download/report/TestService.cer");
                X509Certificate cert;
                using (WebClient client = new WebClient())
                {
                    cert = new X509Certificate(client.DownloadData(address));
                }
                return new X509Certificate2(cert);
            }
            catch (WebException)
            {
                MessageBox.Show("Не удалось загрузить сертификат. Пожалуйста, попробуйте позже", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            catch
            {
                MessageBox.Show("Сертификат не найден. Отправка файлов невозможна", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// Gives 32 hex characters without hyphens. These are used for file names, document ids and
        /// the archive name.
        /// </summary>
        private string NewGuid()
        {
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        /// <summary>
        /// Only requests cancellation. The worker stops at the next package boundary, and the
        /// window still closes.
        /// </summary>
        private void SendWind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (worker.IsBusy)
            {
                worker.CancelAsync();
            }
        }
    }
}
