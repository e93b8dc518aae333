using System;
using System.Collections.Generic;
using Xunit;
using Zero;
using Zero.Extension;
using Zero.Query;

namespace Zero.Tests
{
    /// <summary>The rules and error paths that the helper jobs rest on.</summary>
    public class LibraryRulesTests
    {
        private static string Where(params ZeroDataFilter[] filters)
        {
            return new FilterRelationArea(filters).GeneratorDataFilterSQL();
        }

        [Fact]
        public void NumericFilters_EmitTheirComparison()
        {
            Assert.Equal("(Age != @p0)", Where(new ZeroDataFilter("Age", 3, FilterComparision.NotEqual)));
            Assert.Equal("(Age < @p0)", Where(new ZeroDataFilter("Age", "<5", "numeric", "")));
            Assert.Equal("(Age IN (1,2,3))", Where(new ZeroDataFilter("Age", "1,2,3", "numeric", "IN")));
            Assert.Equal("1.5", "x1.5".RemainNumeric());
        }

        [Fact]
        public void StringFilters_KeepComparisonsAndLikeOnlyForEqualOrPattern()
        {
            Assert.Equal("(Name != @p0)", Where(new ZeroDataFilter("Name", "bo", FilterComparision.NotEqual)));
            Assert.Equal("(Name > @p0)", Where(new ZeroDataFilter("Name", "bo", FilterComparision.GT)));
            Assert.Equal("(Name < @p0)", Where(new ZeroDataFilter("Name", "bo", FilterComparision.LT)));
            Assert.Equal("(Name LIKE @p0)", Where(new ZeroDataFilter("Name", "b%", FilterComparision.Equal)));
            Assert.Equal("(Name IN ('a','b'))", Where(new ZeroDataFilter("Name", "a,b", "string", "in")));
        }

        [Fact]
        public void Areas_JoinByTheirRelation_AndSkipEmptyStatements()
        {
            var areas = new List<FilterRelationArea>
            {
                new FilterRelationArea(new[] { new ZeroDataFilter("A", 1), new ZeroDataFilter("B", "") }),
                new FilterRelationArea(new[] { new ZeroDataFilter("C", 2), new ZeroDataFilter("D", 3) }, DataFilterRelation.InnerOr),
                new FilterRelationArea(new[] { new ZeroDataFilter("E", 4), new ZeroDataFilter("F", 5) }, DataFilterRelation.Or),
                new FilterRelationArea(new[] { new ZeroDataFilter("G", new DateTime(2024, 1, 1)), new ZeroDataFilter("G", new DateTime(2024, 1, 2)) }),
            };

            Assert.Equal("(A = @p0) AND (C = @p2 OR D = @p3) OR (E = @p4 OR F = @p5) AND (G BETWEEN @p6 AND @p7)",
                areas.GeneratorDataFilterSQL());
            Assert.Equal(new DateTime(2024, 1, 2, 23, 59, 59, 998), areas[3].SQLStatements[1].JustifiedValue);
        }

        [Fact]
        public void DateFilters_ThreeOnOneFieldAreRefused()
        {
            var d = new DateTime(2024, 1, 1);
            Assert.Throws<Exception>(() => Where(new ZeroDataFilter("G", d), new ZeroDataFilter("G", d), new ZeroDataFilter("G", d)));
        }

        [Fact]
        public void SqlQueryData_StripsKeywordsInAnyCase()
        {
            var query = new SQLQueryData().WithWhere("where a = 1").WithOrderBy("order by a desc");
            Assert.Equal(" a = 1", query.Where);
            Assert.Equal(" a desc", query.OrderBy);
        }

        [Fact]
        public void Xml_InvalidCharactersAreRemoved()
        {
            Assert.Equal("<a>bc</a>", ZeroXmlResolver.RemoveXmlInvalidCharacters("<a>b\u0001c\u001F</a>"));
            Assert.Equal("<a>b\tc\n</a>", ZeroXmlResolver.RemoveXmlInvalidCharacters("<a>b\tc\n</a>"));
        }

        [Fact]
        public void Mapping_MapPublicToReadsTheSource_AndGuardsNulls()
        {
            var view = new ParcelView { Name = "old" }.MapPublicTo(new Parcel { Name = "box", Pieces = 4 });
            Assert.Equal(("box", 4), (view.Name, view.Pieces));

            Assert.Throws<ArgumentNullException>(() => ObjectExtension.ChangeType("1", null));
            Assert.Throws<ArgumentNullException>(() => ((List<string>)null).AddIfNotContains("a"));
        }

        [Fact]
        public void Dates_ConvertByUtcOffset_AndRefuseOutOfRange()
        {
            var utc = new DateTime(2024, 1, 15, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal(new DateTime(2024, 1, 14, 19, 0, 0), utc.ToUTC(-5));
            Assert.Throws<ZeroException>(() => utc.ToUTC(13));
        }

        [Fact]
        public void Strings_CleanAndSplit()
        {
            Assert.Equal("a b, c", "  a \t b ,\n c ".CleanString());
            Assert.Equal("a  b\n", "a  b\n".CleanString(StringCleanerOption.RemoveTab));
            Assert.Equal(new[] { "ab cd", "ef" }, "ab cd ef".SplitByWorld(5));
            Assert.Empty(" ".SplitByWorld(4));
        }
    }
}
