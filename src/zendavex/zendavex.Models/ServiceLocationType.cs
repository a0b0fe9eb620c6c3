using SQLite;

namespace zendavex.Models
{
    /// <summary>A kind of service location, e.g. Health Facility.</summary>
    public class ServiceLocationType
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string LocationTypeName { get; set; }
        public string LocationTypeCode { get; set; }
    }
}
