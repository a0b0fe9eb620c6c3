namespace zendavex.ViewModels
{
    /// <summary>A role of a user, as the API gives it.</summary>
    public class UserRoleViewModel
    {
        public string Role { get; set; }
    }
}
