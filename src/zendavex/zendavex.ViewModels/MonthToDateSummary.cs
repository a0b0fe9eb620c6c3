/*
 * Holds twelve counters: a female and a male figure for each of three stages, screened,
 * pre-condition and condition, for hypertension and again for diabetes.
 */
namespace zendavex.ViewModels
{
    /// <summary>Uploaded screenings of a month, by sex.</summary>
    public class MonthToDateSummary
    {
        public int FemaleScreenedHypertension { get; set; }
        public int MaleScreenedHypertension { get; set; }
        public int FemalePreHypertensive { get; set; }
        public int MalePreHypertensive { get; set; }
        public int FemaleHypertensive { get; set; }
        public int MaleHypertensive { get; set; }
        /// <summary>
        /// The diabetes counters follow the same screened, pre and confirmed order as the
        /// hypertension ones above.
        /// </summary>
        public int FemaleScreenedDiabetes { get; set; }
        public int MaleScreenedDiabetes { get; set; }
        public int FemalePreDiabetic { get; set; }
        public int MalePreDiabetic { get; set; }
        public int FemaleDiabetic { get; set; }
        public int MaleDiabetic { get; set; }
    }
}
