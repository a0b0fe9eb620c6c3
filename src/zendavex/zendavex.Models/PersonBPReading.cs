using SQLite;

namespace zendavex.Models
{
    /// <summary>One blood pressure reading; ScreeningDate is a Julian day number.</summary>
    public class PersonBPReading
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public decimal ScreeningDate { get; set; }
        public int ScreeningSequence { get; set; }
        public int BPS { get; set; }
        public int BPD { get; set; }
    }
}
