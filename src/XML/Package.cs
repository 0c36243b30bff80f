/*
 * Maps packageDescription.xml to XmlSerializer classes. The root пакет holds the cryptography
 * tool, three participants and the documents, and each document points by имяФайла at an entry in
 * the same archive. The program, OperatorServer and the tests all read and write these classes, so
 * renaming an element or attribute changes the exchanged XML. A value-type attribute paired with a
 * ...Specified flag is written only when that flag is true, and on reading the flag shows whether
 * the attribute was present.
 */
using System;
using System.Xml.Serialization;

namespace CheckReportClient.XML
{
    /// <summary>
    /// Описание транспортного пакета (packageDescription.xml)
    /// </summary>
    [XmlRoot("пакет")]
    public class пакет
    {
        [XmlElement("СКЗИ")]
        public пакетСКЗИ СКЗИ { get; set; }
        [XmlElement("отправитель")]
        public пакетОтправитель отправитель { get; set; }
        [XmlElement("системаОтправителя")]
        public пакетСистемаОтправителя системаОтправителя { get; set; }
        [XmlElement("получатель")]
        public пакетПолучатель получатель { get; set; }
        [XmlElement("документ")]
        public пакетДокумент[] документ { get; set; }

        [XmlAttribute]
        public string идентификаторДокументооборота { get; set; }
        /// <summary>
        /// Written only when типДокументооборотаSpecified is true; when the attribute is missing,
        /// reading leaves the default СведенияПФР and the flag false.
        /// </summary>
        [XmlAttribute]
        public ТипДокументооборота типДокументооборота { get; set; }
        [XmlIgnore]
        public bool типДокументооборотаSpecified { get; set; }
        [XmlAttribute]
        public string типТранзакции { get; set; }
        [XmlAttribute]
        public string версияФормата { get; set; }
        /// <summary>
        /// Written in xs:dateTime form and only when датаВремяПоступленияSpecified is true.
        /// </summary>
        [XmlAttribute]
        public DateTime датаВремяПоступления { get; set; }
        [XmlIgnore]
        public bool датаВремяПоступленияSpecified { get; set; }
    }

    public class пакетСКЗИ
    {
        /// <summary>
        /// Has no Specified partner, so it is always written, with КриптоПро as both default and
        /// only value.
        /// </summary>
        [XmlAttribute]
        public ТипСКЗИ типСКЗИ { get; set; }
    }

    /// <summary>
    /// Участник документооборота: отправитель, его система или получатель
    /// </summary>
    public abstract class пакетСубъект
    {
        [XmlAttribute]
        public string идентификаторСубъекта { get; set; }
        [XmlAttribute]
        public ТипСубъекта типСубъекта { get; set; }
        [XmlIgnore]
        public bool типСубъектаSpecified { get; set; }
    }

    /// <summary>
    /// Add nothing to пакетСубъект; separate types let each property carry its own element name.
    /// </summary>
    public class пакетОтправитель : пакетСубъект { }

    public class пакетСистемаОтправителя : пакетСубъект { }

    public class пакетПолучатель : пакетСубъект { }

    public class пакетДокумент
    {
        [XmlElement("содержимое")]
        public пакетДокументСодержимое содержимое { get; set; }

        [XmlAttribute]
        public string идентификаторДокумента { get; set; }
        [XmlAttribute]
        public string типДокумента { get; set; }
        [XmlAttribute]
        public string типСодержимого { get; set; }
        /// <summary>
        /// Written as true or false only when сжатSpecified is set; a missing attribute reads back
        /// as false.
        /// </summary>
        [XmlAttribute]
        public bool сжат { get; set; }
        [XmlIgnore]
        public bool сжатSpecified { get; set; }
        [XmlAttribute]
        public bool зашифрован { get; set; }
        [XmlIgnore]
        public bool зашифрованSpecified { get; set; }
    }

    public class пакетДокументСодержимое
    {
        [XmlAttribute]
        public string имяФайла { get; set; }
    }

    public enum ТипСКЗИ
    {
        КриптоПро
    }

    /// <summary>
    /// Member names are written as they stand, in Cyrillic, because no XmlEnum attributes rename
    /// them.
    /// </summary>
    public enum ТипСубъекта
    {
        АбонентСЭД,
        Провайдер,
        ОрганПФР
    }

    public enum ТипДокументооборота
    {
        СведенияПФР,
        ОшибкаОбработкиПакета
    }
}
