/*
 * Pins the edge rules that the helper jobs rest on, asserting exact outputs for tricky inputs. One
 * group covers how each filter kind and area relation is written as SQL, with parameter numbering,
 * null handling and date ranges. Another covers XML cleanup, schema includes resolved from the
 * current directory (including cycles), serializer settings, file replacement and path cleanup.
 * The rest cover dictionary overwrite, weight rounding, mapping, UTC offsets, string cleaning and
 * partial stream reads. The Where helper builds a single area, so each expected string has one
 * outer pair of parentheses and parameters starting at @p0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zero;
using Zero.Data;
using Zero.Extension;
using Zero.IO;
using Zero.Query;
using Zero.Utilities;

namespace Zero.Tests
{
    /// <summary>The rules and error paths that the helper jobs rest on.</summary>
    public class LibraryRulesTests
    {
        /// <summary>
        /// Wraps the filters in one default area and returns only the generated WHERE text.
        /// </summary>
        private static string Where(params ZeroDataFilter[] filters)
        {
            return new FilterRelationArea(filters).GeneratorDataFilterSQL();
        }

        [Fact]
        public void NumericFilters_EmitTheirComparison()
        {
            // The string "<5" with kind "numeric" takes its operator from the value's prefix. "IN"
            // with a comma list writes the numbers inline and not as parameters. "$100" stays a
            // single parameter, and a null with "=" becomes IS NULL.
            Assert.Equal("(Age != @p0)", Where(new ZeroDataFilter("Age", 3, FilterComparision.NotEqual)));
            Assert.Equal("(Age < @p0)", Where(new ZeroDataFilter("Age", "<5", "numeric", "")));
            Assert.Equal("(Age IN (1,2,3))", Where(new ZeroDataFilter("Age", "1,2,3", "numeric", "IN")));
            Assert.Equal("(Price = @p0)", Where(new ZeroDataFilter("Price", "$100", "numeric", "")));
            Assert.Equal("(Age IS NULL)", Where(new ZeroDataFilter("Age", null, "numeric", "=")));
            // Keeps only the digits and the decimal point, so "x1.5" gives "1.5".
            Assert.Equal("1.5", "x1.5".RemainNumeric());
        }

        [Fact]
        public void StringFilters_KeepComparisonsAndLikeOnlyForEqualOrPattern()
        {
            // String filters keep !=, > and <. With Equal, a value containing "%" is written as
            // LIKE. A lower-case "in" is accepted, and its values are quoted inline.
            Assert.Equal("(Name != @p0)", Where(new ZeroDataFilter("Name", "bo", FilterComparision.NotEqual)));
            Assert.Equal("(Name > @p0)", Where(new ZeroDataFilter("Name", "bo", FilterComparision.GT)));
            Assert.Equal("(Name < @p0)", Where(new ZeroDataFilter("Name", "bo", FilterComparision.LT)));
            Assert.Equal("(Name LIKE @p0)", Where(new ZeroDataFilter("Name", "b%", FilterComparision.Equal)));
            Assert.Equal("(Name IN ('a','b'))", Where(new ZeroDataFilter("Name", "a,b", "string", "in")));
        }

        [Fact]
        public void Areas_JoinByTheirRelation_AndSkipEmptyStatements()
        {
            // Trace: B's empty value is skipped but still uses up p1, so C is p2. InnerOr ORs C
            // and D inside the area and ANDs the area to what came before. Or ORs both inside and
            // between areas. Two filters on the date field G become BETWEEN. Each join wraps
            // everything to its left in new parentheses.
            var areas = new List<FilterRelationArea>
            {
                new FilterRelationArea(new[] { new ZeroDataFilter("A", 1), new ZeroDataFilter("B", "") }),
                new FilterRelationArea(new[] { new ZeroDataFilter("C", 2), new ZeroDataFilter("D", 3) }, DataFilterRelation.InnerOr),
                new FilterRelationArea(new[] { new ZeroDataFilter("E", 4), new ZeroDataFilter("F", 5) }, DataFilterRelation.Or),
                new FilterRelationArea(new[] { new ZeroDataFilter("G", new DateTime(2024, 1, 1)), new ZeroDataFilter("G", new DateTime(2024, 1, 2)) }),
            };

            Assert.Equal("((((A = @p0) AND (C = @p2 OR D = @p3)) OR (E = @p4 OR F = @p5)) AND (G BETWEEN @p6 AND @p7))",
                areas.GeneratorDataFilterSQL());
            // The upper bound of the date range is moved to the end of its day, 23:59:59.998.
            Assert.Equal(new DateTime(2024, 1, 2, 23, 59, 59, 998), areas[3].SQLStatements[1].JustifiedValue);
        }

        [Fact]
        public void DateFilters_NullIsNull_AndThreeOnOneFieldAreRefused()
        {
            // A null with "!=" on a date becomes IS NOT NULL.
            Assert.Equal("(Born IS NOT NULL)", Where(new ZeroDataFilter("Born", null, "date", "!=")));
            var d = new DateTime(2024, 1, 1);
            // Two filters on one date field make a range, but a third is refused with a plain
            // Exception.
            Assert.Throws<Exception>(() => Where(new ZeroDataFilter("G", d), new ZeroDataFilter("G", d), new ZeroDataFilter("G", d)));
        }

        [Fact]
        public void SqlQueryData_StripsOnlyALeadingKeywordInAnyCase()
        {
            // Only a leading keyword is removed, in any letter case. "somewhere", "Nowhere" and
            // "Border" contain the keywords and are left alone.
            var query = new SQLQueryData().WithWhere("where Place = 'somewhere' AND Note = 'Nowhere'").WithOrderBy("order by Border desc");
            Assert.Equal(" Place = 'somewhere' AND Note = 'Nowhere'", query.Where);
            Assert.Equal(" Border desc", query.OrderBy);
        }

        [Fact]
        public void WherePart_NullComparison_KeepsTheLeftOperandsParameters()
        {
            // Comparing with a null parameter becomes IS NULL. The null parameter is dropped,
            // while the left side keeps its parameter 5.
            var part = WherePart.Concat(WherePart.Concat(WherePart.IsSql("a"), "+", WherePart.IsParameter(0, 5)), "=", WherePart.IsParameter(1, null));
            Assert.Equal("((a + @0) IS NULL)", part.Sql);
            Assert.Equal(new object[] { 5 }, part.ToParameters());
        }

        [Fact]
        public void Xml_InvalidCharactersAreRemoved()
        {
            // Control characters U+0001 and U+001F are removed. Tab and newline are allowed in XML
            // and are kept.
            Assert.Equal("<a>bc</a>", ZeroXmlResolver.RemoveXmlInvalidCharacters("<a>b\u0001c\u001F</a>"));
            Assert.Equal("<a>b\tc\n</a>", ZeroXmlResolver.RemoveXmlInvalidCharacters("<a>b\tc\n</a>"));
        }

        [Fact]
        public void Xml_NamespacesRemoved_AttributesKept()
        {
            // Drops both the prefixes and the xmlns declaration but keeps the ordinary attributes.
            var xml = ZeroXmlResolver.RemoveNamespacePrefix("<p:Order xmlns:p=\"urn:o\" id=\"9\"><p:Item n=\"1\">x</p:Item></p:Order>");
            Assert.Contains("<Order id=\"9\">", xml);
            Assert.Contains("<Item n=\"1\">x</Item>", xml);
        }

        [Fact]
        public void Xsd_GivenWithoutADirectory_FollowsIncludes_AndIncludesThatIncludeEachOther()
        {
            // The test changes the process's current directory, and the finally block restores it
            // even when an assertion fails.
            var before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            try
            {
                File.WriteAllText("types.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:simpleType name=\"Pos\"><xs:restriction base=\"xs:int\"><xs:minInclusive value=\"1\"/></xs:restriction></xs:simpleType></xs:schema>");
                File.WriteAllText("root.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:include schemaLocation=\"types.xsd\"/><xs:element name=\"N\" type=\"Pos\"/></xs:schema>");
                // The schema is named without a directory, so its include has to resolve against
                // the current directory.
                var validator = new XmlSchemaValidator("root.xsd");
                Assert.True(validator.IsValid("<N>2</N>"));
                Assert.False(validator.IsValid("<N>0</N>"));

                // types.xsd now includes root.xsd back, a cycle. Building the validator still
                // succeeds and validation still works.
                File.WriteAllText("types.xsd", File.ReadAllText("types.xsd").Replace("<xs:simpleType", "<xs:include schemaLocation=\"root.xsd\"/><xs:simpleType"));
                Assert.True(new XmlSchemaValidator("root.xsd").IsValid("<N>2</N>"));
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
        }

        /// <summary>
        /// Other can point back to a parent, which lets the JSON test build a reference loop.
        /// </summary>
        public class Node
        {
            public string Name { get; set; }
            public Node Other { get; set; }
        }

        /// <summary>
        /// Holds a filled list, a list left null and an array, to show how each is written to XML.
        /// </summary>
        public class Labels
        {
            public List<string> Tags { get; set; }
            public List<string> Empty { get; set; }
            public string[] Codes { get; set; }
        }

        [Fact]
        public void Xml_WrittenInTheGivenEncoding_AndStringListsFilled()
        {
            // The requested encoding applies to the output, and the returned string still holds
            // "é" as a character.
            Assert.Contains("<Name>é</Name>", SerializerHelper.XmlSerialize(new Node { Name = "é" }, Encoding.Unicode));
            var xml = SerializerHelper.XmlSerializeIncludeNullValue(new Labels { Tags = new List<string> { "a" }, Codes = new[] { "c" } });
            Assert.Contains("<string>a</string>", xml);
            Assert.Contains("<string>c</string>", xml);
            // The null list is written as an element with one empty <string /> child, indented by
            // four spaces.
            Assert.Contains("<Empty>\n    <string />", xml.Replace("\r", ""));
        }

        [Fact]
        public void Json_ReferenceLoopsAreSkipped()
        {
            var parent = new Node { Name = "p", Other = new Node { Name = "c" } };
            parent.Other.Other = parent;
            // The child's link back to the parent is left out, not followed forever.
            Assert.Equal("{\"Name\":\"p\",\"Other\":{\"Name\":\"c\"}}", SerializerHelper.JsonSerialize(parent));
        }

        [Fact]
        public void Files_SaveReplacesTheFile_AndMoveCleansTheDirectoryNameFirst()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(root, "f.txt"), "LONG OLD CONTENT");
            // The new content is shorter than the old, so passing proves the file was replaced and
            // not overwritten in place with the old tail left over.
            ZeroFileHelper.SaveFile(new MemoryStream(Encoding.UTF8.GetBytes("new")), root, "f.txt");
            Assert.Equal("new", File.ReadAllText(Path.Combine(root, "f.txt")));

            // The "\0" in the target directory name becomes "_" before the move.
            var moved = ZeroFileHelper.MoveFileToDateHierarchy(Path.Combine(root, "f.txt"), Path.Combine(root, "a\0b"));
            Assert.StartsWith(Path.Combine(root, "a_b"), moved);
            Assert.Equal("new", File.ReadAllText(moved));
        }

        [Fact]
        public void Collections_SetValueKeepsWhenAsked_AndGroupKeysStartAtZero()
        {
            var dic = new Dictionary<string, string> { { "a", "1" } };
            // With overwrite false, the existing "1" stays for both the value and the pair
            // overloads. The default call overwrites and converts 4 to "4".
            dic.SetValue("a", 2, false);
            dic.SetValue(new KeyValuePair<string, string>("a", "3"), false);
            Assert.Equal("1", dic["a"]);
            dic.SetValue("a", 4);
            Assert.Equal("4", dic["a"]);

            // Five items split into 3 groups are keyed 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(1, 5).SplitByGroup(3).Keys);
        }

        [Fact]
        public void Units_ChargeableWeight_RoundsByTheWholePart_AndKeepsAnExactHalf()
        {
            // 13.5, 1.5 and 12.5 are exact halves and stay as they are. 1.7 becomes 2 and 1.2
            // becomes 1.
            Assert.Equal(new[] { 13.5, 1.5, 12.5, 2, 1 }, new double?[] { 13.5, 1.5, 12.5, 1.7, 1.2 }.Select(UnitConversionHelper.FormatChargeableWeight));
        }

        [Fact]
        public void Mapping_MapPublicToReadsTheSource_AndGuardsNulls()
        {
            // Values are read from the argument into the receiver, so "old" is replaced by "box".
            // The call returns the receiver.
            var view = new ParcelView { Name = "old" }.MapPublicTo(new Parcel { Name = "box", Pieces = 4 });
            Assert.Equal(("box", 4), (view.Name, view.Pieces));

            // A null target type and a null list both throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ObjectExtension.ChangeType("1", null));
            Assert.Throws<ArgumentNullException>(() => ((List<string>)null).AddIfNotContains("a"));
        }

        [Fact]
        public void Dates_ConvertByUtcOffset_AndRefuseOutOfRange()
        {
            var utc = new DateTime(2024, 1, 15, 0, 0, 0, DateTimeKind.Utc);
            // An offset of -5 turns 00:00 UTC into 19:00 on the day before. In July, -8 still
            // moves the time by exactly 8 hours, so it is applied as a fixed offset.
            Assert.Equal(new DateTime(2024, 1, 14, 19, 0, 0), utc.ToUTC(-5));
            Assert.Equal(new DateTime(2025, 7, 14, 7, 30, 0), new DateTime(2025, 7, 14, 15, 30, 0, DateTimeKind.Utc).ToUTC(-8));
            Assert.Equal(new DateTime(2015, 6, 1, 19, 0, 0), new DateTime(2015, 6, 1, 12, 0, 0, DateTimeKind.Utc).ToVietnam());
            // An offset of +13 is outside the accepted range and throws ZeroException.
            Assert.Throws<ZeroException>(() => utc.ToUTC(13));
        }

        [Fact]
        public void Strings_CleanSplitAndParse()
        {
            // Runs of whitespace become one space, the ends are trimmed, and the space before the
            // comma goes. With only RemoveTab, double spaces and newlines stay.
            Assert.Equal("a b, c", "  a \t b ,\n c ".CleanString());
            Assert.Equal("a  b\n", "a  b\n".CleanString(StringCleanerOption.RemoveTab));
            Assert.Equal(new[] { "ab cd", "ef" }, "ab cd ef".SplitByWorld(5));
            // A word exactly as long as the limit fits on its own line. Text of only whitespace
            // gives no lines.
            Assert.Equal(new[] { "abcdef", "gh" }, "abcdef gh".SplitByWorld(6));
            // Short ASCII text, 3 or 2 characters, survives the round trip through a Guid.
            Assert.Equal("dog", GuidExtension.ASCIIToString(GuidExtension.ToGuid("dog").Value));
            Assert.Equal("hi", GuidExtension.ASCIIToString(GuidExtension.ToGuid("hi").Value));
            Assert.Empty(" ".SplitByWorld(4));
            // Leading digits that overflow an int give null and not a number.
            Assert.Null("99999999999ab".TryGetInt());
        }

        /// <summary>
        /// Returns at most 2 bytes per Read call, so any reader must loop until it has everything.
        /// </summary>
        private class Trickle : MemoryStream
        {
            public Trickle(byte[] bytes) : base(bytes) { }
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 2));
            public override int Read(Span<byte> buffer) => base.Read(buffer.Slice(0, Math.Min(buffer.Length, 2)));
        }

        [Fact]
        public void Streams_ToBytesReadsUntilFull()
        {
            // The 5 bytes arrive as 2, 2 and 1, so ToBytes has to keep reading until the buffer is
            // full.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, new Trickle(new byte[] { 1, 2, 3, 4, 5 }).ToBytes());
        }
    }
}
