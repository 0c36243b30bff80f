/*
 * Gives the XmlSerializer shape of the описаниеСведений document. The document lists пачка
 * entries, and each one pairs a document identifier with a file name. The send time and the
 * organization registration number are written as attributes.
 */
using System;
using System.Xml.Serialization;

namespace CheckReportClient.XML
{
    /// <summary>
    /// Описание сведений: перечень пачек документов, отправленных в пакете
    /// </summary>
    [XmlRoot("описаниеСведений")]
    public class описаниеСведений
    {
        /// <summary>
        /// XmlArray and XmlArrayItem produce a wrapper element описаниеПачек holding one пачка
        /// element per array item.
        /// </summary>
        [XmlArray("описаниеПачек")]
        [XmlArrayItem("пачка")]
        public ТипОписаниеПачекПачка[] описаниеПачек { get; set; }

        [XmlAttribute]
        public DateTime датаВремяОтправки { get; set; }
        [XmlAttribute]
        public string регистрационныйНомерОрганизации { get; set; }
    }

    public class ТипОписаниеПачекПачка
    {
        [XmlAttribute]
        public string идентификаторДокумента { get; set; }
        [XmlAttribute]
        public string имяФайла { get; set; }
    }
}
