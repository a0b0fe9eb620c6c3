using SQLite;

namespace zendavex.Models
{
    /// <summary>A screening encounter; dates are Julian day numbers, IsComplete 0 = being screened, 1 = ready for upload, 2 = uploaded, 3 = refused.</summary>
    public class Encounter
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public int ServiceLocationId { get; set; }
        public decimal EncounterDate { get; set; }
        public decimal StartTime { get; set; }
        public decimal EndTime { get; set; }
        public int UserId { get; set; }
        public int SectionId { get; set; }
        public int IsComplete { get; set; }
    }
}
