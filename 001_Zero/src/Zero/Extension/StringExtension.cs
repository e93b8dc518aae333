/*
 * Static string helpers that split text into pieces of limited length, pull out text between
 * delimiters or the first number, clean whitespace and control characters, and parse integers to
 * null instead of throwing. SplitByWorld first runs CleanString with its default flags and cuts
 * overlong words with SplitByLength. Split also falls back to SplitByLength when any word exceeds
 * the limit. SubstringSingle and SubstringMultiple pass their delimiters through Escape, and ToInt
 * and ToLong share precomputed digit counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zero.Extension{
    public static class StringExtension{
        /// <summary>
        /// Splits before each uppercase A–Z except at the start, so "HelloWorldX" gives "Hello",
        /// "World", "X".
        /// </summary>
        public static string[] SplitCamelCase(string source){
            return Regex.Split(source, @"(?<!^)(?=[A-Z])");
        }

        public static string TrimEndNewLine(this string source){
            return source.TrimEnd(Environment.NewLine.ToCharArray());
        }
        public static string TrimNewLine(this string source){
            return source.Trim(Environment.NewLine.ToCharArray());
        }
        /// <summary>
        /// Blank values never match; the value is trimmed, but entries are compared as they stand,
        /// ignoring case.
        /// </summary>
        public static bool Any(this IEnumerable<string> sources, string value){
            if (string.IsNullOrWhiteSpace(value)) return false;
            return sources.Any(str => string.Equals(str, value.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Takes the first number, optionally negative with an optional fraction: " abc-12.5kg"
        /// gives "-12.5", and "3." gives "3".
        /// </summary>
        public static string RemainNumeric(this string source){
            // Returns an empty string when no digit is found.
            return Regex.Match(source.Trim(), @"\-?[0-9]+(\.[0-9]+)?").Value;
        }
        /// <summary>
        /// Cuts the string into consecutive chunks of length characters, the last one shorter:
        /// "abcdefg" with 3 gives "abc", "def", "g".
        /// </summary>
        public static List<string> SplitByLength(this string str, int length){
            if (str.Length <= length) return new List<string>{ str };
            var re = new List<string>();
            var count = 0;
            while (true){
                var sub = str.Skip(count * length).Take(length).ToArray();
                if (!sub.Any()) break;
                re.Add(string.Concat(sub));
                count++;
            }

            return re;
        }
        /// <summary>
        /// Greedily packs words, split at spaces and newlines, into lines of at most length
        /// characters, joined again by single spaces.
        /// </summary>
        public static List<string> Split(this string str, int length){
            if (str.Length <= length) return new List<string>{ str };
            var re = new List<string>();
            var secs = str.Split(new[]{ " ", Environment.NewLine }, StringSplitOptions.None);
            if (secs.Any(c => c.Length > length)) return str.SplitByLength(length);
            var i = 0;
            while (i < secs.Length){
                var j = 1;
                while (i + j != secs.Length + 1)
                    if (secs.Skip(i).Take(j).Select(c => c.Length + 1).Sum() - 1 > length)
                        break;
                    else
                        j++;
                // The inner loop grows j until the next j words plus the spaces between them no
                // longer fit, or j passes the remaining count; stepping back gives the largest
                // fitting count. Every word fits alone, so i always advances: "aa bb cc" with 5
                // gives "aa bb", then "cc".
                j--;
                var skip = string.Join(" ", secs.Skip(i).Take(j));
                re.Add(skip);
                i += j;
            }

            return re;
        }
        private static readonly char[] RegexEscapeChars = { '^', '$', '.', '[', ']', '*', '\\', '?', '+', '{', '}', '|', '(', ')' };
        /// <summary>
        /// Only a single regex metacharacter is escaped; longer delimiters enter the pattern
        /// unchanged and act as regular expressions.
        /// </summary>
        private static string Escape(string str){
            if (str.Length == 1 && char.TryParse(str, out var c1) && RegexEscapeChars.Contains(c1)) return "\\" + str;
            return str;
        }
        public static string SubstringSingle(this string source, string startStr, string endStr){
            startStr = Escape(startStr);
            endStr = Escape(endStr);
            // The greedy run spans from the first start delimiter to the last end delimiter:
            // "<a><b>" with "<" and ">" gives "a><b"; no match gives an empty string.
            var regex = new Regex("(?<=(" + startStr + "))[.\\s\\S]*(?=(" + endStr + "))", RegexOptions.Singleline | RegexOptions.Multiline);
            return regex.Match(source).Value;
        }
        public static List<string> SubstringMultiple(this string source, string startStr, string endStr){
            startStr = Escape(startStr);
            endStr = Escape(endStr);
            // The lazy run stops at the nearest end delimiter, so "<a><b>" gives "a" and "b".
            var regex = new Regex("(?<=(" + startStr + "))[.\\s\\S]*?(?=(" + endStr + "))", RegexOptions.Singleline | RegexOptions.Multiline);
            var collect = regex.Matches(source);
            var re = new List<string>();
            foreach (Match m in collect) re.Add(m.Value);
            return re;
        }
        public static string ReplaceInvisible(this string source, string replacement = " "){
            // Replaces ASCII control characters other than tab, line feed and carriage return, one
            // replacement per character.
            return Regex.Replace(source, "[\\x00-\\x08\\x0B\\x0C\\x0E-\\x1F]", replacement);
        }
        /// <summary>
        /// Digit counts of the maximum values (10 for int, 19 for long) let longer strings be
        /// rejected before parsing.
        /// </summary>
        private static readonly int IntMaxValueLenght = int.MaxValue.ToString().Length;
        private static readonly int LongMaxValueLenght = long.MaxValue.ToString().Length;
        public static string TruncateAtWord(this string input, int length, bool appendDots = false){
            if (input == null || input.Length < length) return input;
            // Cuts at the last space at or before index length; with no space past index 0, cuts
            // at length itself.
            var iNextSpace = input.LastIndexOf(" ", length, StringComparison.Ordinal);
            var re = input.Substring(0, iNextSpace > 0 ? iNextSpace : length).Trim() ?? "";
            // With dots the result is at most length characters: "hello world foo" with 8 gives
            // "hello", or "hello..." when dots are added.
            return appendDots ? (re.Length + 3 >= length ? re.Substring(0, length - 3) : re) + "..." : re;
        }
        public static int? ToInt(this string source){
            if (string.IsNullOrWhiteSpace(source))
                return null;
            // Leading minus signs are ignored for this count; same-length overflows such as
            // "2147483648" still fail in TryParse.
            if (source.TrimStart('-').Length > IntMaxValueLenght)
                return null;

            var success = int.TryParse(source, out var value);
            return success ? value : default(int?);
        }
        public static long? ToLong(this string source){
            if (string.IsNullOrWhiteSpace(source))
                return null;
            if (source.TrimStart('-').Length > LongMaxValueLenght)
                return null;

            var success = long.TryParse(source, out var value);
            return success ? value : default(long?);
        }
        public static int? TryGetInt(this string source){
            if (string.IsNullOrWhiteSpace(source))
                return null;
            var numsAry = new List<char>();
            var str = source.Trim();
            // Collects digits only up to the first non-digit, so a leading sign stops it and "-5"
            // gives null.
            for (var i = 0; i < str.Length; i++){
                if (!char.IsDigit(str[i])){
                    break;
                }

                numsAry.Add(str[i]);
            }

            // Takes only the leading digits, so "12ab" gives 12; a digit run beyond int gives null.
            if (numsAry.Any() && int.TryParse(new string(numsAry.ToArray()), out var number)) return number;
            return null;
        }
        public static string CleanString(this string source, StringCleanerOption option = StringCleanerOption.RemoveMoreEmpty | StringCleanerOption.RemoveNewLine | StringCleanerOption.RemoveEmptyBeforePunctuation | StringCleanerOption.RemoveTab){
            if (string.IsNullOrEmpty(source)) return string.Empty;
            var value = source;
            // Tabs and newlines become spaces first so the collapse step merges them too: "a\t\tb
            // ,c" ends as "a b,c".
            if (option.HasFlag(StringCleanerOption.RemoveTab)) value = value.Replace('\t', ' ');
            if (option.HasFlag(StringCleanerOption.RemoveNewLine)) value = Regex.Replace(value, @"\r\n|\r|\n", " ");
            if (option.HasFlag(StringCleanerOption.RemoveMoreEmpty)) value = Regex.Replace(value, @" {2,}", " ").Trim();
            if (option.HasFlag(StringCleanerOption.RemoveEmptyBeforePunctuation)) value = Regex.Replace(value, @" +([,.;:!?])", "$1");
            return value;
        }
        public static string[] SplitByWorld(this string sentence, int lineMaxLength){
            var re = new List<string>();
            if (string.IsNullOrWhiteSpace(sentence)) return re.ToArray();
            var value = sentence.CleanString();
            if (value.Length == 0) return re.ToArray();
            if (value.Length <= lineMaxLength){
                re.Add(value);
                return re.ToArray();
            }

            var words = value.Split(new[]{ ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var wordList = new List<string>();
            foreach (var word in words) wordList.AddRange(word.SplitByLength(lineMaxLength));
            var sb = new StringBuilder();
            // Lines are packed greedily: "aaaa bb cc" with 5 gives "aaaa" and "bb cc".
            foreach (var word in wordList){
                // The +1 counts the joining space; a word on an empty line starts it.
                if (sb.Length > 0 && word.Length + sb.Length + 1 > lineMaxLength){
                    re.Add(sb.ToString());
                    sb.Clear();
                }

                sb.Append((sb.Length == 0 ? string.Empty : " ") + word);
            }

            if (sb.Length > 0) re.Add(sb.ToString());
            return re.ToArray();
        }
    }
}
