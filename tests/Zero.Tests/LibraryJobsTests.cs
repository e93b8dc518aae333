/*
 * Runs one test per job of the Zero helper library, each feeding small fixed inputs and asserting
 * the exact output. The jobs are serialization, XML reading and XSD validation, SQL filter text,
 * object mapping, collection, string and date extensions, file staging, units, hashing and the
 * ReturnMessage envelope. Parcel and ParcelView are the shared models, and ParcelView carries a
 * subset of Parcel's properties so that mapping can be checked. Tests that write to disk each
 * create a fresh temp subdirectory, so no test sees another test's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;
using Zero;
using Zero.Extension;
using Zero.IO;
using Zero.Query;
using Zero.Utilities;
using Zero.Web;

namespace Zero.Tests
{
    /// <summary>
    /// Covers a reference type, a value type, a nullable, a date and an array, which are the
    /// property kinds that serialization and mapping must handle.
    /// </summary>
    public class Parcel
    {
        public string Name { get; set; }
        public int Pieces { get; set; }
        public decimal? Weight { get; set; }
        public DateTime Sent { get; set; }
        public string[] Tags { get; set; }
    }

    /// <summary>
    /// Has the same names and types as Parcel but no Sent or Tags, so mapping has to copy only the
    /// matching properties.
    /// </summary>
    public class ParcelView
    {
        public string Name { get; set; }
        public int Pieces { get; set; }
        public decimal? Weight { get; set; }
    }

    /// <summary>One test for each job of the helper library.</summary>
    public class LibraryJobsTests
    {
        [Fact]
        public void Serialization_RoundTripsJsonXmlAndBinary()
        {
            var parcel = new Parcel { Name = "box", Pieces = 2, Sent = new DateTime(2024, 3, 5, 8, 9, 10) };

            var json = SerializerHelper.JsonSerialize(parcel);
            // Dates are written as "yyyy-MM-dd HH:mm:ss", with no "T" separator and no fraction.
            Assert.Contains("\"Sent\":\"2024-03-05 08:09:10\"", json);
            Assert.Equal(2, SerializerHelper.JsonDeserialize<Parcel>(json).Pieces);
            Assert.True(SerializerHelper.IsValidJson(json));

            // Name is null, yet this serializer still writes it as an empty element.
            var xml = SerializerHelper.XmlSerializeIncludeNullValue(new Parcel { Pieces = 1 });
            Assert.Contains("<Name />", xml);
            Assert.Equal(1, SerializerHelper.XmlDeserialize<Parcel>(xml).Pieces);

            Assert.NotEmpty(SerializerHelper.ToByteArray("box"));
            Assert.Equal("box", SerializerHelper.DeepClone(parcel).Name);
        }

        [Fact]
        public void XmlReading_ReadsElementsAttributesAndTypes()
        {
            var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Parcel><Name kind=\"b\">box</Name><Pieces>3</Pieces></Parcel>";
            // The resolver is disposable, so the using block releases it once the reads are done.
            using (var resolver = ZeroXmlResolver.ResolveXml(xml, "p.xml"))
            {
                Assert.Equal("Parcel", resolver.GetDocumentName());
                Assert.Equal("box", resolver.GetElementValue("Name"));
                Assert.Equal("b", resolver.GetAttributeValue("Name", "kind"));
                Assert.Equal(3, resolver.Deserialize<Parcel>().Pieces);
            }
            // The regex read returns the inner text as a string, here "3", with no type
            // conversion.
            Assert.Equal("3", ZeroXmlResolver.GetXmlElementTextByRegex(xml, "Pieces"));
        }

        [Fact]
        public void XsdValidation_FollowsIncludes()
        {
            // Both schemas go into one temp directory so that the relative include in root.xsd
            // finds types.xsd next to it.
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "types.xsd"),
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:simpleType name=\"count\"><xs:restriction base=\"xs:int\"><xs:minInclusive value=\"1\"/></xs:restriction></xs:simpleType></xs:schema>");
            File.WriteAllText(Path.Combine(dir, "root.xsd"),
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:include schemaLocation=\"types.xsd\"/><xs:element name=\"Pieces\" type=\"count\"/></xs:schema>");
            var validator = new XmlSchemaValidator(Path.Combine(dir, "root.xsd"));

            Assert.True(validator.IsValid("<Pieces>2</Pieces>"));
            // The value 0 breaks the minInclusive of 1 that is defined only in the included
            // schema, which proves the include was read. The failure then leaves messages to read.
            Assert.False(validator.IsValid("<Pieces>0</Pieces>"));
            Assert.NotEmpty(validator.GetInvalidMessages());
        }

        [Fact]
        public void SqlFilters_BuildTheWhereText()
        {
            var areas = new List<FilterRelationArea>
            {
                new FilterRelationArea(new[] { new ZeroDataFilter("Name", "bo"), new ZeroDataFilter("Pieces", 2, FilterComparision.GE) }),
                new FilterRelationArea(new[] { new ZeroDataFilter("Open", true) }, DataFilterRelation.OutOr),
            };

            // Trace: the first area ANDs its filters as p0 and p1, with GE written as ">=". OutOr
            // joins the second area to the first with OR, and parameter numbers carry on across
            // areas, so Open gets p2.
            Assert.Equal("((Name = @p0 AND Pieces >= @p1) OR (Open = @p2))", areas.GeneratorDataFilterSQL());

            var query = new SQLQueryData().WithFrom("Parcel").WithWhere("WHERE a = 1").WithOrderBy("ORDER BY a");
            // The With methods strip the leading keyword and keep the space after it. Select
            // defaults to "*" when not set.
            Assert.Equal(("*", " a = 1", " a"), (query.Select, query.Where, query.OrderBy));
        }

        [Fact]
        public void ObjectMapping_CopiesMatchingProperties()
        {
            var parcel = new Parcel { Name = "box", Pieces = 2, Weight = 1.5M };

            // Values are copied by matching property names. The list overload maps each element
            // into a new list.
            var view = parcel.MapTo<ParcelView>();
            Assert.Equal(("box", 2, 1.5M), (view.Name, view.Pieces, view.Weight.Value));

            var views = new List<Parcel> { parcel }.MapTo<List<ParcelView>>();
            Assert.Equal("box", Assert.Single(views).Name);

            // ToKeyValue renders values as strings, so Pieces 2 becomes "2". ChangeType to a
            // nullable int parses "5" into 5.
            Assert.Equal("2", ObjectExtension.ToKeyValue(parcel)["Pieces"]);
            Assert.Equal(5, ObjectExtension.ChangeType("5", typeof(int?)));
        }

        [Fact]
        public void CollectionsAndDictionaries()
        {
            // Five items in groups of 2 give sizes 2, 2 and 1, with the remainder in the last
            // group.
            var groups = Enumerable.Range(1, 5).SplitByCount(2);
            Assert.Equal(new[] { 2, 2, 1 }, groups.Values.Select(g => g.Count));

            var list = new List<string> { "a" };
            // Returns false and adds nothing when the item is already present.
            Assert.False(list.AddIfNotContains("a"));
            Assert.True(list.AddIfNotContains("b"));

            var dic = new Dictionary<string, string> { { "a", "1" } };
            // The stored "1" is converted to the type of the default, an int. A missing key gives
            // back the default, 7.
            Assert.Equal(1, dic.TryGetOptional("a", 0));
            Assert.Equal(7, dic.TryGetOptional("x", 7));
            // UnionEx adds the new key, giving 2 entries. TryGetRequired throws
            // ArgumentOutOfRangeException for a missing key.
            Assert.Equal(2, dic.UnionEx(new Dictionary<string, string> { { "b", "2" } }).Count);
            Assert.Throws<ArgumentOutOfRangeException>(() => dic.TryGetRequired("x"));
        }

        [Fact]
        public void StringsGuidsDatesStreamsExceptions()
        {
            // Tabs and line breaks collapse to single spaces and the space before "." is dropped.
            // "one two" is 7 characters and fits in 8, so "three." starts a new line.
            Assert.Equal(new[] { "one two", "three." }, "one\ttwo\r\n three .".SplitByWorld(8));
            // Reads the leading digits and ignores the rest.
            Assert.Equal(12, "12ab".TryGetInt());

            Assert.Equal(42u, GuidExtension.ToInt(GuidExtension.ToGuid(42u)));
            // ToEndDate moves to 23:59:59.998 on the same day. May falls in quarter 2. ToVietnam
            // turns 00:00 UTC into 07:00.
            Assert.Equal(new DateTime(2024, 3, 5, 23, 59, 59, 998), new DateTime(2024, 3, 5, 10, 0, 0).ToEndDate());
            Assert.Equal(2, new DateTime(2024, 5, 1).GetQuarter());
            Assert.Equal(new DateTime(2024, 3, 5, 7, 0, 0), new DateTime(2024, 3, 5, 0, 0, 0, DateTimeKind.Utc).ToVietnam());

            Assert.Equal("abc", "abc".ToStream(Encoding.UTF8).ReadToEnd());
            var inner = new InvalidOperationException("inner");
            // Follows InnerException down to the deepest one and returns that same instance.
            Assert.Same(inner, new Exception("outer", new Exception("middle", inner)).GetInnerMostException());
        }

        [Fact]
        public void FileStoreAndStaging_RetryAfterTheNextSuccess()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            var saved = ZeroFileHelper.SaveFileByDateHierarchy("hello", root, "a.txt");
            Assert.Equal("hello", File.ReadAllText(saved));
            // The saved path begins with root followed by the current year.
            Assert.StartsWith(Path.Combine(root, DateTime.Now.Year.ToString()), saved);

            var handled = new List<string>();
            // The handler throws, the exception reaches the caller, and the message stays stored
            // as one file under root/orders.
            Assert.Throws<InvalidOperationException>(() =>
                ZeroFileHelper.Staging(root, "orders", "first", (string m) => throw new InvalidOperationException()));
            Assert.Single(Directory.GetFiles(Path.Combine(root, "orders")));

            // The next successful call handles its own message first ("second"), then retries the
            // stored "first" and deletes its file.
            ZeroFileHelper.Staging(root, "orders", "second", (string m) => handled.Add(m));
            Assert.Equal(new[] { "second", "first" }, handled);
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "orders")));

            // A text stored without a handler is handled as it was given.
            ZeroFileHelper.Staging(root, "orders", "third");
            // This handler call handles "fourth" first and then the stored "third".
            ZeroFileHelper.Staging(root, "orders", "fourth", (string m) => handled.Add(m));
            Assert.Equal(new[] { "second", "first", "fourth", "third" }, handled);
        }

        [Fact]
        public void AssemblyPathsFromTheProjectFolder()
        {
            var assembly = typeof(LibraryJobsTests).Assembly;
            // The path is resolved from the project folder, so it ends in Zero.Tests/bin. A file
            // that doesn't exist makes GetFilePath throw ZeroException.
            var dir = assembly.GetAbsolutePath("bin");
            Assert.EndsWith(Path.Combine("Zero.Tests", "bin"), dir);
            Assert.Throws<ZeroException>(() => assembly.GetFilePath("missing.txt"));
        }

        [Fact]
        public void UnitsHashesAndSimilarity()
        {
            // 10 kg gives 22.0 lb. 1 CBM gives 1000/6, about 166.67, compared at 0 decimal places.
            Assert.Equal(22.0M, UnitConversionHelper.KG2LB(10M));
            Assert.Equal(1000M / 6, UnitConversionHelper.CalIATAVolumeWeightByCBM(1M).Value, 0);

            // The hash is 22 characters long. ["a","b"] and ["ab"] hash differently, so the items
            // are not simply joined into one string.
            var hash = ZeroHelper.ComputeShortHash(new[] { "a", "b" });
            Assert.Equal(22, hash.Length);
            Assert.NotEqual(hash, ZeroHelper.ComputeShortHash(new[] { "ab" }));
            // Parallel vectors give a cosine of 1, checked to 4 decimal places.
            Assert.Equal(1f, ZeroHelper.CosineSimilarity(new[] { 1f, 2f }, new[] { 2f, 4f }), 4);
        }

        [Fact]
        public void ReturnMessageEnvelopes()
        {
            // OKData sets Status to true and keeps the value in Data. Fail sets Status to false
            // and keeps the text in ErrorMsg.
            var ok = ReturnMessage.OKData(5);
            Assert.True(ok.Status);
            Assert.Equal(5, ok.Data);

            var fail = ReturnMessage.Fail("bad");
            Assert.False(fail.Status);
            Assert.Equal("bad", fail.ErrorMsg);
        }
    }
}
