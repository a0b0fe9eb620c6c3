using SQLite;

namespace zendavex.Models
{
    /// <summary>Whether a client is known to have a condition (hypertension, diabetes) and is on treatment; 1 or 0.</summary>
    public class PersonCurrentTreatment
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public string ConditionName { get; set; }
        public int KnownToHaveCondition { get; set; }
        public int CurrentlyOnTreatment { get; set; }
    }
}
