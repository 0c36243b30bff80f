// Заглушка (stand-in) веб-сервиса оператора и адреса загрузки его сертификата. Настоящие серверы
// оператора здесь недоступны; эта программа написана по коду клиента (WebService.CheckReportWebService,
// SendWindow, MainWindow.ReadResponse и ChangeStatus, DocWindow) и отвечает так, как он читает.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using CheckReportClient.XML;
using Ionic.Zip;

namespace CheckReportClient.OperatorStub
{
    /// <summary>
    /// HTTP-сервер заглушки: SOAP 1.1 на /CheckReportWebService.asmx и сертификат на
    /// /download/report/TestService.cer
    /// </summary>
    public class OperatorServer : IDisposable
    {
        static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace tns = "http://tempuri.org/";

        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Ответные архивы по идентификатору документооборота, старые первыми
        /// </summary>
        readonly Dictionary<string, List<byte[]>> replies = new Dictionary<string, List<byte[]>>();

        /// <param name="prefix">Например, http://127.0.0.1:8731/</param>
        public OperatorServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            byte[] body;
            if (context.Request.HttpMethod == "GET" && path == "/download/report/TestService.cer")
            {
                body = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestService.cer"));
                context.Response.ContentType = "application/x-x509-ca-cert";
            }
            else if (context.Request.HttpMethod == "POST" && path == "/CheckReportWebService.asmx")
            {
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(soap + "Body").Elements().First();
                object result;
                if (call.Name == tns + "AddToOperator")
                    result = AddToOperator(Convert.FromBase64String((string)call.Element(tns + "filebin")));
                else if (call.Name == tns + "ReadResult")
                    result = ReadResult((string)call.Element(tns + "guid")).Select(x => new XElement(tns + "base64Binary", Convert.ToBase64String(x)));
                else
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                string name = call.Name.LocalName;
                var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
                    new XElement(soap + "Body", new XElement(tns + (name + "Response"), new XElement(tns + (name + "Result"), result))));
                body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
            }
            else
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        #region Операции веб-сервиса
        /// <summary>
        /// Принимает транспортный пакет и готовит ответы: подтверждение получения, затем протокол или
        /// уведомление об ошибке. Без читаемого описания пакета с идентификатором документооборота
        /// пакет не принимается.
        /// </summary>
        public bool AddToOperator(byte[] filebin)
        {
            ZipFile zip;
            пакет package;
            try
            {
                zip = ZipFile.Read(new MemoryStream(filebin));
                package = (пакет)Deserialize(zip["packageDescription.xml"], typeof(пакет));
            }
            catch (Exception)
            {
                return false;
            }
            if (string.IsNullOrEmpty(package.идентификаторДокументооборота))
                return false;

            пакетДокумент[] documents = package.документ ?? new пакетДокумент[0];
            List<string> missing = documents.Select(x => x.содержимое == null ? null : x.содержимое.имяФайла)
                .Where(x => string.IsNullOrEmpty(x) || !zip.ContainsEntry(x)).ToList();

            var answers = new List<byte[]> { Reply(package, "подтверждениеПолучения", ТипДокументооборота.СведенияПФР) };
            answers.Add(missing.Count == 0 ? Protocol(package, documents) : ErrorNotice(package, missing));
            lock (replies)
            {
                if (!replies.ContainsKey(package.идентификаторДокументооборота))
                    replies[package.идентификаторДокументооборота] = new List<byte[]>();
                replies[package.идентификаторДокументооборота].AddRange(answers);
            }
            return true;
        }

        /// <summary>
        /// Ответные архивы по документообороту, старые первыми; пусто для неизвестного
        /// </summary>
        public byte[][] ReadResult(string guid)
        {
            lock (replies)
            {
                List<byte[]> list;
                return guid != null && replies.TryGetValue(guid, out list) ? list.ToArray() : new byte[0][];
            }
        }
        #endregion

        #region Ответные сообщения
        /// <summary>
        /// Протокол: положительный, если в пакете одно описаниеСведений и хотя бы один документ,
        /// и все они сжаты и зашифрованы
        /// </summary>
        private static byte[] Protocol(пакет package, пакетДокумент[] documents)
        {
            bool positive = documents.Count(x => x.типДокумента == "описаниеСведений") == 1 && documents.Length > 1
                && documents.All(x => x.сжат && x.зашифрован);
            var page = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>Протокол</title></head><body>");
            page.AppendFormat("<h1>Протокол проверки документооборота {0}</h1><ul>", WebUtility.HtmlEncode(package.идентификаторДокументооборота));
            foreach (var document in documents)
                page.AppendFormat("<li>{0}: {1}</li>", WebUtility.HtmlEncode(document.типДокумента), WebUtility.HtmlEncode(document.содержимое.имяФайла));
            page.AppendFormat("</ul><p>Результат: {0}</p></body></html>", positive ? "положительный" : "отрицательный");

            return Reply(package, "протокол", ТипДокументооборота.СведенияПФР,
                Document("протокол", Zip("protocol.xml", Serialize(new протокол { являетсяПоложительным = positive }))),
                Document("протоколПриложение", Zip("protocol.htm", Encoding.UTF8.GetBytes(page.ToString()))));
        }

        private static byte[] ErrorNotice(пакет package, List<string> missing)
        {
            var error = new ошибка { описание = "В транспортном пакете нет файлов: " + string.Join(", ", missing) };
            return Reply(package, "уведомлениеОбОшибке", ТипДокументооборота.ОшибкаОбработкиПакета,
                Document("описаниеОшибки", Serialize(error)));
        }

        private static KeyValuePair<пакетДокумент, byte[]> Document(string type, byte[] content)
        {
            string name = Guid.NewGuid().ToString("N") + ".bin";
            var document = new пакетДокумент { идентификаторДокумента = Guid.NewGuid().ToString("N"), типДокумента = type, содержимое = new пакетДокументСодержимое { имяФайла = name } };
            return new KeyValuePair<пакетДокумент, byte[]>(document, content);
        }

        /// <summary>
        /// Ответный архив: packageDescription.xml и файлы документов
        /// </summary>
        private static byte[] Reply(пакет received, string transaction, ТипДокументооборота type, params KeyValuePair<пакетДокумент, byte[]>[] documents)
        {
            var description = new пакет
            {
                идентификаторДокументооборота = received.идентификаторДокументооборота,
                типДокументооборота = type,
                типДокументооборотаSpecified = true,
                типТранзакции = transaction,
                версияФормата = received.версияФормата,
                датаВремяПоступления = DateTime.Now,
                датаВремяПоступленияSpecified = true,
                документ = documents.Select(x => x.Key).ToArray()
            };
            using (var zip = new ZipFile())
            {
                zip.AddEntry("packageDescription.xml", Serialize(description));
                foreach (var document in documents)
                    zip.AddEntry(document.Key.содержимое.имяФайла, document.Value);
                var stream = new MemoryStream();
                zip.Save(stream);
                return stream.ToArray();
            }
        }

        private static byte[] Zip(string name, byte[] content)
        {
            using (var zip = new ZipFile())
            {
                zip.AddEntry(name, content);
                var stream = new MemoryStream();
                zip.Save(stream);
                return stream.ToArray();
            }
        }
        #endregion

        private static byte[] Serialize(object o)
        {
            var stream = new MemoryStream();
            new XmlSerializer(o.GetType()).Serialize(stream, o);
            return stream.ToArray();
        }

        private static object Deserialize(ZipEntry entry, Type type)
        {
            using (Stream stream = entry.OpenReader())
                return new XmlSerializer(type).Deserialize(stream);
        }
    }
}
