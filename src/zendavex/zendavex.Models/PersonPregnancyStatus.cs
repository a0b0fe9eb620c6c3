using SQLite;

namespace zendavex.Models
{
    /// <summary>Pregnancy status (YES/NO) of a woman screened.</summary>
    public class PersonPregnancyStatus
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public string PregnancyStatus { get; set; }
    }
}
