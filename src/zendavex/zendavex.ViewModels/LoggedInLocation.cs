namespace zendavex.ViewModels
{
    /// <summary>The service location a user logged in at.</summary>
    public class LoggedInLocation
    {
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public int MFLCode { get; set; }
        public string LocationType { get; set; }
    }
}
