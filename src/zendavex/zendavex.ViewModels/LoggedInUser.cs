/*
 * Holds the logged-in user, read back by GetUserVM after login; FirstName, UserId and CanEnroll
 * are passed on as dashboard intent extras.
 */
namespace zendavex.ViewModels
{
    /// <summary>The user who logged in.</summary>
    public class LoggedInUser
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public bool ChangePasswordNextLogin { get; set; }
        public bool CanEnroll { get; set; }
    }
}
