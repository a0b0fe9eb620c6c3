/*
 * Stores a user filled in after a successful online login, so that later logins without a network
 * can check the name and password against this row.
 */
using SQLite;

namespace zendavex.Models
{
    /// <summary>An app user, kept for offline login.</summary>
    public class User
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public bool LockoutEnabled { get; set; }
        public bool ChangePasswordNextLogin { get; set; }
    }
}
