/*
 * SQLite row holding one person's contact details: name, office location, department, email,
 * telephone, mobile, office hours and other info, with ID auto-assigned on insert.
 */
using SQLite;

namespace zero
{
    public class Operson
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Name { get; set; }
        public string Officelocation { get; set; }
        public string Dept { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        public string Officehours { get; set; }
        public string Otherinfo { get; set; }
    }
}
