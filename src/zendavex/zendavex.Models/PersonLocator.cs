/*
 * Stores how to reach a person again, keyed to them by PersonId; NationalId is null when none was
 * given.
 */
using SQLite;

namespace zendavex.Models
{
    /// <summary>How to find a client again.</summary>
    public class PersonLocator
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PersonId { get; set; }
        public string PhoneNumber { get; set; }
        public int? NationalId { get; set; }
        public string OpdNumber { get; set; }
    }
}
