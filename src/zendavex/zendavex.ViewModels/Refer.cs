/*
 * Describes one referral inside a screening upload; ScreeningEncounterViewModel.Referrals holds a
 * list of them.
 */
namespace zendavex.ViewModels
{
    /// <summary>A referral of a screening.</summary>
    public class Refer
    {
        public int MFLCode { get; set; }
        public string FacilityName { get; set; }
        public string ReferralType { get; set; }
        public string VoucherNumber { get; set; }
    }
}
