/*
 * Maps one SQLite table row holding six text fields, keyed by an integer.
 */
using SQLite;

namespace zero
{

    public class Obus
    {
        /// <summary>
        /// SQLite fills this key on insert, and AutoIncrement keeps it from reusing earlier values.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }


        public string Header { get; set; }

        public string Schedule { get; set; }


        public string Route { get; set; }


        public string Time { get; set; }


        public string Busno { get; set; }



        public string Via { get; set; }


    }
}
