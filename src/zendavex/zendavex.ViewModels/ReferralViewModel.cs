namespace zendavex.ViewModels
{
    /// <summary>A referral as the API serves it; ReferredOn is a date as text.</summary>
    public class ReferralViewModel
    {
        public int ClientId { get; set; }
        public string PhoneNumber { get; set; }
        public string VoucherNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ReferredOn { get; set; }
        public int MFLCode { get; set; }
    }
}
