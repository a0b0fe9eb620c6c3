using SQLite;

namespace zendavex.Models
{
    /// <summary>A health facility that clients can be referred to.</summary>
    public class HealthFacility
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int MFLCode { get; set; }
        public string HealthFacilityName { get; set; }
    }
}
