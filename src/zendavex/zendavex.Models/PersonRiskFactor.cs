using SQLite;

namespace zendavex.Models
{
    /// <summary>Risk factors of a client; each answer is 1 (yes) or 0 (no).</summary>
    public class PersonRiskFactor
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public int AlcoholUse { get; set; }
        public int TobaccoUse { get; set; }
        public int HealthyDiet { get; set; }
        public int PhysicalActivity { get; set; }
    }
}
