namespace zendavex.ViewModels
{
    /// <summary>One blood pressure reading of a screening.</summary>
    public class BPReading
    {
        public int BpSystolic { get; set; }
        public int BpDiastolic { get; set; }
        public int BpSequence { get; set; }
    }
}
