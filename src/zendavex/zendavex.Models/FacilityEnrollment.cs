using SQLite;

namespace zendavex.Models
{
    /// <summary>The enrolment of a referred client; UploadStatus 0 = ready, 1 = uploaded, 2 = refused.</summary>
    public class FacilityEnrollment
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string FileNumber { get; set; }
        public decimal EnrollmentDate { get; set; }
        public int MFLCode { get; set; }
        public string UserName { get; set; }
        public int UploadStatus { get; set; }
    }
}
