using System.Xml.Serialization;

namespace CheckReportClient.XML
{
    /// <summary>
    /// Протокол проверки отчетности
    /// </summary>
    [XmlRoot("протокол")]
    public class протокол
    {
        [XmlAttribute]
        public bool являетсяПоложительным { get; set; }
    }

    /// <summary>
    /// Описание ошибки обработки пакета
    /// </summary>
    [XmlRoot("ошибка")]
    public class ошибка
    {
        [XmlElement("описание")]
        public string описание { get; set; }
    }
}
