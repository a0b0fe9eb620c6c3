using SQLite;

namespace zendavex.Models
{
    /// <summary>A screened client; Sex is male or female.</summary>
    public class Person
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int YoB { get; set; }
        public string Sex { get; set; }
    }
}
