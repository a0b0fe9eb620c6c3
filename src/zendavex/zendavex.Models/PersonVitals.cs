using SQLite;

namespace zendavex.Models
{
    /// <summary>Height (cm) and weight (kg) taken at an encounter.</summary>
    public class PersonVitals
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public int EncounterId { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Height { get; set; }
    }
}
