namespace zendavex.ViewModels
{
    /// <summary>Records uploaded, refused and ready for upload.</summary>
    public class UploadStatistics
    {
        public int CompletedUpload { get; set; }
        public int FailedUpload { get; set; }
        public int ReadyToUpload { get; set; }
    }
}
