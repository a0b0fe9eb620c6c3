/*
 * Flattens one encounter and the client's related records into a single object: identity and
 * locator, pregnancy, known conditions, vitals, risk factors, blood sugar, every blood pressure
 * reading and the referrals.
 */
using System;
using System.Collections.Generic;

namespace zendavex.ViewModels
{
    /// <summary>A whole screening encounter, as it is uploaded.</summary>
    public class ScreeningEncounterViewModel
    {
        public int ClientId { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Nullable like PersonLocator.NationalId, since the ID is optional at screening.
        /// </summary>
        public int? NationalId { get; set; }
        public string OpdNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int YoB { get; set; }
        public string Sex { get; set; }
        public string PregnancyStatus { get; set; }
        public int EncounterId { get; set; }
        public DateTime ScreeningDate { get; set; }
        public int MFLCode { get; set; }
        /// <summary>
        /// Yes/no answers are strings here, while PersonCurrentTreatment and PersonRiskFactor store
        /// them as 1 or 0.
        /// </summary>
        public string KnownHypertensive { get; set; }
        public string KnownHypertensiveTreatmentTypeCode { get; set; }
        public string KnownDiabetic { get; set; }
        public string KnownDiabeticTreatmentTypeCode { get; set; }
        /// <summary>
        /// Height and weight may be null, but BMI always has a value.
        /// </summary>
        public decimal? Height { get; set; }
        public decimal? Weight { get; set; }
        public decimal BMI { get; set; }
        public string TobaccoUse { get; set; }
        public string AlcoholUse { get; set; }
        public string HealthyDiet { get; set; }
        public string RoutineExcercise { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// These follow PersonBSReading: either hours and a result, or a reason why there was no
        /// test.
        /// </summary>
        public int? HoursAfterLastMeal { get; set; }
        public float? BloodSugarTestResult { get; set; }
        public string ReasonNoBloodSugarTest { get; set; }
        public List<BPReading> BpReadings { get; set; }
        public List<Refer> Referrals { get; set; }
    }
}
