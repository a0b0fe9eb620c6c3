using SQLite;

namespace zendavex.Models
{
    /// <summary>A role held by a user.</summary>
    public class UserRole
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserId { get; set; }
        public int RoleId { get; set; }
    }
}
