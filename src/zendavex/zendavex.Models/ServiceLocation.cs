using SQLite;

namespace zendavex.Models
{
    /// <summary>A place where users log in and screen.</summary>
    public class ServiceLocation
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ServiceLocationTypeId { get; set; }
        public int MFLCode { get; set; }
        public string ServiceLocationName { get; set; }
    }
}
