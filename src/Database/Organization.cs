/*
 * Plain data record for an organization, holding a full name and three string codes under an
 * integer key.
 */
using System.ComponentModel.DataAnnotations;

namespace CheckReportClient.Database
{
    public class Organization
    {
        /// <summary>
        /// Key marks ID as the primary key.
        /// </summary>
        [Key]
        public int ID { get; set; }
        public string FULLNAME { get; set; }
        public string INN { get; set; }
        public string INS { get; set; }
        public string PFR { get; set; }
    }
}
