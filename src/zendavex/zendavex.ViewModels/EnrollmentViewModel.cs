/*
 * Carries an enrolment toward storage. ReferralManager.SaveEnrollment replaces MFLCode with the
 * code looked up from LocationId before saving, so callers need only set LocationId.
 */
using System;

namespace zendavex.ViewModels
{
    /// <summary>The enrolment of a referred client at a facility.</summary>
    public class EnrollmentViewModel
    {
        public int ClientId { get; set; }
        public DateTime EnrollmentDate { get; set; }
        public string JulianEnrollmentDate { get; set; }
        public int MFLCode { get; set; }
        public int LocationId { get; set; }
        public string PatientFileNumber { get; set; }
        public string UserName { get; set; }
    }
}
