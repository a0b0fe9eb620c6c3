using SQLite;

namespace zendavex.Models
{
    /// <summary>A user role, e.g. CanEnroll.</summary>
    public class Role
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Unique]
        public string RoleName { get; set; }
    }
}
