using SQLite;

namespace zendavex.Models
{
    /// <summary>A client referred to this facility, as the API serves it; ReferredOn is a Julian day number.</summary>
    public class FacilityReferral
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Unique]
        public int ClientId { get; set; }
        public string PhoneNumber { get; set; }
        public string VoucherNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public decimal ReferredOn { get; set; }
        public string ReferredByNames { get; set; }
        public string ReferredByPhoneNumber { get; set; }
        public int ReferralComplete { get; set; }
        public int MFLCode { get; set; }
    }
}
