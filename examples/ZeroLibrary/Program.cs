// A short tour of the helper library: each job once, on its own small input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zero;
using Zero.Extension;
using Zero.IO;
using Zero.Query;
using Zero.Utilities;
using Zero.Web;

/// <summary>
/// Sample data for the serializers and the source object for the MapTo call.
/// </summary>
public class Parcel
{
    public string Name { get; set; }
    public int Pieces { get; set; }
}

/// <summary>
/// Has the same property names and types as Parcel and serves as MapTo's target type.
/// </summary>
public class ParcelView
{
    public string Name { get; set; }
    public int Pieces { get; set; }
}

public static class Program
{
    public static void Main()
    {
        var parcel = new Parcel { Name = "box", Pieces = 2 };
        // CreateTempSubdirectory makes a fresh folder under the temp path with this prefix, and
        // nothing here deletes it afterwards.
        var work = Directory.CreateTempSubdirectory("zero-library").FullName;

        Console.WriteLine("json:   " + SerializerHelper.JsonSerialize(parcel));
        // An empty Parcel leaves Name null, and the newlines are removed so the XML prints on one
        // line.
        Console.WriteLine("xml:    " + SerializerHelper.XmlSerializeIncludeNullValue(new Parcel()).Replace(Environment.NewLine, ""));
        Console.WriteLine("binary: " + SerializerHelper.ToByteArray(parcel.Name).Length + " bytes");

        using (var xml = ZeroXmlResolver.ResolveXml("<Parcel><Name kind=\"b\">box</Name></Parcel>", "p.xml"))
            Console.WriteLine("xml:    Name=" + xml.GetElementValue("Name") + " kind=" + xml.GetAttributeValue("Name", "kind"));

        // The schema types Pieces as xs:int, so the sample "x" is expected to fail validation;
        // First() throws if no message was collected.
        File.WriteAllText(Path.Combine(work, "p.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Pieces\" type=\"xs:int\"/></xs:schema>");
        var validator = new XmlSchemaValidator(Path.Combine(work, "p.xsd"));
        Console.WriteLine("xsd:    <Pieces>x</Pieces> valid=" + validator.IsValid("<Pieces>x</Pieces>") + " " + validator.GetInvalidMessages().First());

        // Two areas of filters, the second marked OutOr; GeneratorDataFilterSQL turns the whole
        // list into one SQL condition.
        var areas = new List<FilterRelationArea>
        {
            new FilterRelationArea(new[] { new ZeroDataFilter("Name", "bo%"), new ZeroDataFilter("Pieces", 2, FilterComparision.GE) }),
            new FilterRelationArea(new[] { new ZeroDataFilter("Open", true) }, DataFilterRelation.OutOr),
        };
        Console.WriteLine("where:  " + areas.GeneratorDataFilterSQL());

        Console.WriteLine("map:    " + SerializerHelper.JsonSerialize(parcel.MapTo<ParcelView>()));
        Console.WriteLine("groups: " + string.Join(" | ", Enumerable.Range(1, 5).SplitByCount(2).Values.Select(g => g.JoinAsString0(","))));
        Console.WriteLine("words:  " + string.Join(" | ", "one\ttwo\r\n three .".SplitByWorld(8)) + "; quarter of May: " + new DateTime(2024, 5, 1).GetQuarter());

        ZeroFileHelper.Staging(work, "orders", "message", (string m) => Console.WriteLine("staged: handled " + m));
        // Whatever folder the program was launched from, the current directory becomes the output
        // folder before GetAbsolutePath runs.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory); // a path inside the project folder
        Console.WriteLine("path:   " + typeof(Program).Assembly.GetAbsolutePath("bin"));
        // 10M is a decimal literal.
        Console.WriteLine("units:  10 kg = " + UnitConversionHelper.KG2LB(10M) + " lb; hash " + ZeroHelper.ComputeShortHash(new[] { "a", "b" }));
        Console.WriteLine("reply:  " + SerializerHelper.JsonSerialize(ReturnMessage.OKData(5)));
    }
}
