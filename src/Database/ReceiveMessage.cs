/*
 * Entity for ReceiveMessages: one reply archive keyed by package GUID and transaction.
 */
using System.ComponentModel.DataAnnotations;

namespace CheckReportClient.Database
{
    public class ReceiveMessage
    {
        [Key]
        public int ID { get; set; }
        public string GUID { get; set; }
        public byte[] FileBin { get; set; }
        public string Id_Transaction { get; set; }
    }
}
