/*
 * Runs the program's CheckReportWebService against an OperatorServer in the same process. extern
 * alias keeps the program's assembly and the OperatorServer assembly apart, so each using names
 * exactly one of them. Each test instance starts a server on the scheme, host and port of the
 * service's Url and closes it in Dispose. The tests build a transport archive, send it with
 * AddToOperator, read the replies with ReadResult and unpack them.
 */
extern alias program;
extern alias stub;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ionic.Zip;
using program::CheckReportClient.WebService;
using program::CheckReportClient.XML;
using stub::CheckReportClient.OperatorStub;
using Xunit;

namespace CheckReportClient.Tests
{
    /// <summary>
    /// Отправка и чтение ответов через CheckReportWebService, как его создает программа (адрес из
    /// App.config), и заглушку оператора в этом процессе
    /// </summary>
    public class WebServiceTests : IDisposable
    {
        readonly CheckReportWebService service = new CheckReportWebService();
        readonly OperatorServer server;

        public WebServiceTests()
        {
            server = new OperatorServer(new Uri(service.Url).GetLeftPart(UriPartial.Authority) + "/");
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Транспортный пакет, как его собирает SendWindow.worker_DoWork; шифрование есть только в
        /// Windows, поэтому вместо зашифрованных байтов - сам архив документа
        /// </summary>
        private static byte[] TransportPackage(string guid, bool withReportFile)
        {
            var zip = new ZipFile();
            var pk = new пакет
            {
                СКЗИ = new пакетСКЗИ { типСКЗИ = ТипСКЗИ.КриптоПро },
                отправитель = new пакетОтправитель { идентификаторСубъекта = "087-001-000123", типСубъекта = ТипСубъекта.АбонентСЭД, типСубъектаSpecified = true },
                системаОтправителя = new пакетСистемаОтправителя { идентификаторСубъекта = "EBS", типСубъекта = ТипСубъекта.Провайдер, типСубъектаSpecified = true },
                получатель = new пакетПолучатель { идентификаторСубъекта = "087-001", типСубъекта = ТипСубъекта.ОрганПФР, типСубъектаSpecified = true },
                версияФормата = "1.1",
                датаВремяПоступления = DateTime.Now,
                датаВремяПоступленияSpecified = true,
                идентификаторДокументооборота = guid,
                типДокументооборота = ТипДокументооборота.СведенияПФР,
                типДокументооборотаSpecified = true,
                типТранзакции = "сведения",
                документ = new пакетДокумент[2]
            };
            var ds = new описаниеСведений { датаВремяОтправки = DateTime.Now, регистрационныйНомерОрганизации = "087-001-000123" };
            // имяФайла names the file inside the report's inner archive, not the entry name in the
            // transport package.
            ds.описаниеПачек = new[] { new ТипОписаниеПачекПачка { идентификаторДокумента = "d1", имяФайла = "szvm.xml" } };

            string reportFile = "szvm.bin";
            // Without this entry the description still names szvm.bin but the archive lacks it.
            // OperatorServer then answers with an error notice that lists that name.
            if (withReportFile)
                zip.AddEntry(reportFile, Zip("szvm.xml", new byte[] { 0x3C, 0x61, 0x2F, 0x3E }));
            pk.документ[0] = new пакетДокумент { идентификаторДокумента = "d1", типДокумента = "СЗВ-М", сжат = true, сжатSpecified = true, зашифрован = true, зашифрованSpecified = true, содержимое = new пакетДокументСодержимое { имяФайла = reportFile } };

            string dataFile = Guid.NewGuid().ToString("N") + ".bin";
            // The outer entry name is random; OperatorServer checks only that an entry with this
            // name exists.
            zip.AddEntry(dataFile, Zip(Guid.NewGuid().ToString("N") + ".bin", Serialize(ds)));
            // OperatorServer gives a positive protocol only when exactly one document has type
            // описаниеСведений, there are more than one document, and every document is marked
            // compressed and encrypted. With the report file included, this package meets all
            // three.
            pk.документ[1] = new пакетДокумент { идентификаторДокумента = "d2", типДокумента = "описаниеСведений", типСодержимого = "xml", сжат = true, сжатSpecified = true, зашифрован = true, зашифрованSpecified = true, содержимое = new пакетДокументСодержимое { имяФайла = dataFile } };

            // Entries are looked up by name, so adding the description last does not matter.
            zip.AddEntry("packageDescription.xml", Serialize(pk));
            var toSend = new MemoryStream();
            zip.Save(toSend);
            return toSend.ToArray();
        }

        private static byte[] Zip(string name, byte[] content)
        {
            var zip = new ZipFile();
            zip.AddEntry(name, content);
            var stream = new MemoryStream();
            zip.Save(stream);
            return stream.ToArray();
        }

        private static byte[] Serialize(object o)
        {
            var stream = new MemoryStream();
            new XmlSerializer(o.GetType()).Serialize(stream, o);
            return stream.ToArray();
        }

        /// <summary>
        /// Чтение файла из архива и десериализация, как в MainWindow и DocWindow
        /// </summary>
        private static T Read<T>(ZipFile zip, string name)
        {
            var ms = new MemoryStream();
            // First throws if no entry has that name. CopyTo leaves the stream at its end, so the
            // next line rewinds it before deserializing.
            zip.Entries.First(x => x.FileName == name).OpenReader().CopyTo(ms);
            ms.Seek(0, SeekOrigin.Begin);
            return (T)new XmlSerializer(typeof(T)).Deserialize(System.Xml.XmlReader.Create(ms));
        }

        [Fact]
        public void SentPackageGetsConfirmationAndPositiveProtocol()
        {
            string guid = Guid.NewGuid().ToString("N");
            // An unknown workflow has no replies yet, so an empty result is expected.
            Assert.Empty(service.ReadResult(guid));

            Assert.True(service.AddToOperator(TransportPackage(guid, true)));

            // Как ReadResponse: тип ответа - из packageDescription.xml
            var replies = service.ReadResult(guid).Select(x => ZipFile.Read(new MemoryStream(x))).ToList();
            var descriptions = replies.Select(x => Read<пакет>(x, "packageDescription.xml")).ToList();
            Assert.All(descriptions, x => Assert.Equal(guid, x.идентификаторДокументооборота));
            // OperatorServer stores the confirmation before the protocol, and ReadResult returns
            // the oldest reply first, so index 1 holds the protocol.
            Assert.Equal(new[] { "подтверждениеПолучения", "протокол" }, descriptions.Select(x => x.типТранзакции));

            // Как ChangeStatus: файл документа "протокол" - архив, первый файл в нем - протокол
            var protocolZip = replies[1];
            // The entry name is random, so it is taken from the reply's own description.
            string protocolName = descriptions[1].документ.First(x => x.типДокумента == "протокол").содержимое.имяФайла;
            var inner = new MemoryStream();
            protocolZip.Entries.First(x => x.FileName == protocolName).OpenReader().CopyTo(inner);
            inner.Seek(0, SeekOrigin.Begin);
            var innerZip = ZipFile.Read(inner);
            // The inner archive holds the protocol XML as its only entry, so the first entry is
            // that file.
            Assert.True(Read<протокол>(innerZip, innerZip.Entries.First().FileName).являетсяПоложительным);
        }

        [Fact]
        public void PackageWithoutNamedFileGetsErrorNotice()
        {
            string guid = Guid.NewGuid().ToString("N");
            Assert.True(service.AddToOperator(TransportPackage(guid, false)));

            // Как DocWindow.buttonProtocolLook_Click
            var reply = ZipFile.Read(new MemoryStream(service.ReadResult(guid).Last()));
            var description = Read<пакет>(reply, "packageDescription.xml");
            Assert.Equal("уведомлениеОбОшибке", description.типТранзакции);
            Assert.Equal(ТипДокументооборота.ОшибкаОбработкиПакета, description.типДокументооборота);
            string errorName = description.документ.First(x => x.типДокумента == "описаниеОшибки").содержимое.имяФайла;
            // описание joins the missing file names with commas, so the name left out of the
            // archive appears in it.
            Assert.Contains("szvm.bin", Read<ошибка>(reply, errorName).описание);
        }
    }
}
