using SQLite;

namespace zendavex.Models
{
    /// <summary>A referral of a client to a health facility.</summary>
    public class PersonReferral
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public int MFLCode { get; set; }
        public string VoucherNumber { get; set; }
        public string ReferredForCode { get; set; }
    }
}
