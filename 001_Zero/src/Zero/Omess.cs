/*
 * SQLite row for one menu entry: day, session, items, extras, dining hall, auto-numbered ID.
 */
using SQLite;

namespace zero
{
    public class Omess
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Day { get; set; }
        public string Session { get; set; }
        public string Items { get; set; }
        public string Extras { get; set; }
        public string DiningHall { get; set; }
    }
}
