/*
 * A list of bus rows belonging to one schedule, named by that schedule.
 */
using System.Collections.ObjectModel;

namespace zero
{
   public class ObusGroup : ObservableCollection<Obus>
    {
     
        public string LongName { get; set; }
        public string ShortName { get; set; }
    }
}
