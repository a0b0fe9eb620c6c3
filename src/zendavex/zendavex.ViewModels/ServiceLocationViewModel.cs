namespace zendavex.ViewModels
{
    /// <summary>A service location with its type code.</summary>
    public class ServiceLocationViewModel
    {
        public int MFLCode { get; set; }
        public string ServiceLocationTypeCode { get; set; }
        public string ServiceLocationName { get; set; }
    }
}
