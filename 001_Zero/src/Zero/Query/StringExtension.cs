/*
 * String helpers for assembling SQL pieces: joining sequences with commas, line breaks or a chosen
 * connector, wrapping or bracketing a single name, and qualifying names with a prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zero.Query
{
    static  class StringExtension
    {


        /// <summary>
        /// An empty sequence yields null; otherwise each item is prefixed with a comma and all
        /// leading commas are trimmed, so ["a","b"] gives "a,b".
        /// </summary>
        public static string ToCommaStr(this  IEnumerable<string>  arrs)
        {
            var strArrays = arrs as string[] ?? arrs.ToArray();
            if (!strArrays.Any())
             {
                 return null;
             }

            
            string result = null;
             foreach (var item in strArrays)
             {
                result += "," + item;
             }

             return  result.TrimStart(new []{','});

        }
        /// <summary>
        /// A null list yields null and an empty one an empty string; items are joined with
        /// Environment.NewLine.
        /// </summary>
        public static string ToWordWrap(this IEnumerable<string> list)
        {
            if (list==null)
            {
                return null;
            }
            string result=String.Empty;
            foreach (var item in list)
            {
                if (result==String.Empty)
                {
                    result += item;
                }
                else
                {
                    result += Environment.NewLine + item;
                }
            }
            return result;
        }


        public static string WrapWith(this string source,char connector)
        {
            return connector + source + connector;
        }
        /// <summary>
        /// Blank items are skipped, and an empty input or all-blank items give null; example: ["a",
        /// " ", "b"] with "," gives "a,b".
        /// </summary>
        public static string WrapWith(this IEnumerable<string> source, string connector="")
        {
            var sources = source as string[] ?? source.ToArray();
            if (!sources.Any())
            {
                return null;
            }
            string result=null; 
               

         foreach (var item in sources)
         {
             if (string.IsNullOrWhiteSpace(item))
             {
                 continue;
             }

             if (result==null)
             {
                 result = item;
             }
             else
             {
                 result += connector + item;
             }
         }
            return result;
        }


         /// <summary>
         /// The name is lower-cased with the invariant culture before wrapping: "Name" becomes
         /// "[name]".
         /// </summary>
         public static string AddBracket(this string str)
         {
             return "[" + str.ToLowerInvariant() + "]";
         }

         /// <summary>
         /// Returns a new array and leaves the source unchanged; example: ["id"] with prefix "t"
         /// gives ["t.id"].
         /// </summary>
         public static IList<string> AddPrefix(this IList<string> source, string prefix)
         {
             var strs = new string[source.Count];
             for (var i = 0; i < source.Count; i++)
             {
                 strs[i] = prefix + "." + source[i];
             }
             return strs;
         }
    }
}
