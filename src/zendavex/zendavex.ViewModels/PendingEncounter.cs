/*
 * Forms one row of the pending list, which PendingEncountersActivity hands to its list adapter.
 */
namespace zendavex.ViewModels
{
    /// <summary>An encounter not yet uploaded, with its HTN and diabetes status.</summary>
    public class PendingEncounter
    {
        public int PersonId { get; set; }
        public int EncounterId { get; set; }
        /// <summary>
        /// Text here, while the stored Encounter keeps its date as a decimal Julian day number.
        /// </summary>
        public string ScreeningDate { get; set; }
        public int SectionId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public int Age { get; set; }
        public string HTNStatus { get; set; }
        public string DBStatus { get; set; }
    }
}
