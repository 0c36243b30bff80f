/*
 * Entity for the Packages table; GUID matches Documents.ID_WORKFLOW, DATE_SENDED is stored as text
 * and RESULT may stay null.
 */
using System.ComponentModel.DataAnnotations;

namespace CheckReportClient.Database
{
    public class Package
    {
        [Key]
        public int ID { get; set; }
        public string GUID { get; set; }
        public string ID_SENDER { get; set; }
        public string NAME_SENDER { get; set; }
        public string DATE_SENDED { get; set; }
        public string STATUS { get; set; }
        public string RESULT { get; set; }
    }
}
