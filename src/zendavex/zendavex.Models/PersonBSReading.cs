using SQLite;

namespace zendavex.Models
{
    /// <summary>A blood sugar reading (mmol/L), or the reason there is none.</summary>
    public class PersonBSReading
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public int EncounterId { get; set; }
        public int? HoursLastMeal { get; set; }
        public float? BloodSugarTestResult { get; set; }
        public string ReasonNoTest { get; set; }
    }
}
