/*
 * Static lookup tables for complaint categories and their subcategories, shared app-wide and
 * mutable because none are readonly. Category names act as keys everywhere, so spellings such as
 * "Acedamic" and "Canteen & Stores" must match exactly across all four tables.
 */
using System.Collections.Generic;

namespace zero
{
    class CMScat
    {
        public CMScat()
        {
        }
        public static List<string> Category = new List<string> { "Mess", "Hostel", "Transport", "Canteen & Stores", "Acedamic"
        , "Other"};
        /// <summary>
        /// Maps each name to its position in Category as a string, e.g. "Transport" gives "2"; the
        /// indexer throws KeyNotFoundException for any unlisted name.
        /// </summary>
        public static Dictionary<string, string> Category_Index = new Dictionary<string, string> { { "Mess", "0" }, { "Hostel", "1"
        }, {"Transport", "2" }, {"Canteen & Stores", "3" }, { "Acedamic", "4" },  {"Other","5" } };

        /// <summary>
        /// Each list ends with "Other", so every category has at least one choice.
        /// </summary>
        public static Dictionary<string, List<string>> SubCategory = new Dictionary<string, List<string>> { { "Acedamic", new List<string> {"Courses", "Exams", "Fee", "Registration",
            "Other"} }, { "Mess", new List<string>{ "Cleanliness", "Food Shortage", "Staff behaviour", "Other"} },
            { "Hostel", new List<string> { "Cleaning","Civil Complaints","Electic Complaints", "Facilities", "Other"}},
            { "Transport", new List<string> { "Staff behaviour","Schedulue", "Saftey","Timeliness", "Other"}},
            { "Canteen & Stores", new List<string> { "Hair Saloon" ,"Stationary shop", "Cafeteria (dry - puffs n drinks)" ,"Canteen (wet - chinese n other)","Fruit Juice",
            "Other" } }, {"Other",new List<string> { "Other" }} };

        /// <summary>
        /// Five lists, equal in content to the SubCategory values for Mess, Hostel, Transport,
        /// Canteen &amp; Stores and Other, in that order.
        /// </summary>
        public static List<List<string>> SubCategory1 = new List<List<string>> { new List<string>{ "Cleanliness", "Food Shortage", "Staff behaviour", "Other"},
        new List<string> { "Cleaning","Civil Complaints","Electic Complaints", "Facilities", "Other"},
            new List<string> { "Staff behaviour","Schedulue", "Saftey","Timeliness", "Other"},
            new List<string> { "Hair Saloon" ,"Stationary shop", "Cafeteria (dry - puffs n drinks)" ,"Canteen (wet - chinese n other)","Fruit Juice",
            "Other" }, new List<string> { "Other" }
        };
    }
}
