/*
 * Entity for the Documents table: one sent file, linked to its package through ID_WORKFLOW.
 */
using System.ComponentModel.DataAnnotations;

namespace CheckReportClient.Database
{
    public class Document
    {
        [Key]
        public int ID { get; set; }
        public string ID_WORKFLOW { get; set; }
        public byte[] Filebin { get; set; }
        public string DocType { get; set; }
        public string DocName { get; set; }
    }
}
