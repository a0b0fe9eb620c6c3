using SQLite;

namespace zendavex.Models
{
    /// <summary>One login of a user; times are Julian day numbers.</summary>
    public class UserLogin
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserId { get; set; }
        public double LoginTime { get; set; }
        public int OnlineLogin { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int? ServiceLocationId { get; set; }
    }
}
