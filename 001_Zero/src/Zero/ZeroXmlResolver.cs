/*
 * Parses an XML string into a DOM held by the instance and answers lookups on it: first or all
 * element contents by tag name, element counts, and attribute values. The string is also kept so
 * that it can be deserialized or checked against an XSD. Static helpers work on raw strings
 * without an instance: they strip characters XML forbids, rebuild a document with every element
 * reduced to its local name, and pull element text with a regex. Instance lookups need a parse
 * call first, because the DOM field is set only there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Zero
{
    public class ZeroXmlResolver : IDisposable
    {
        /// <summary>
        /// Stays null until a parse attempt runs. Every instance lookup dereferences it, so a parse
        /// call must come first and Dispose must come last.
        /// </summary>
        private XmlDocument _doc;

        public string EnCodingName { get; private set; }
        public string XmlContent { get; private set; }
        public string XmlFileName { get; private set; }

        public void Dispose()
        {
            _doc = null;
        }

        /// <summary>
        /// Throws ZeroException if the content cannot be parsed. The returned object then never
        /// reaches the caller.
        /// </summary>
        public static ZeroXmlResolver ResolveXml(string xmlContent, string xmlFileName)
        {
            var xmlResolver = new ZeroXmlResolver();
            xmlResolver.TryToResolveXml(xmlContent, xmlFileName);
            return xmlResolver;
        }

        public void TryToResolveXml(string xmlContent)
        {
            XmlContent = xmlContent;
            string ownError;
            if (!TryToResolveXml(xmlContent, out ownError))
                throw new ZeroException(ownError);
        }

        public void TryToResolveXml(string xmlContent, string xmlFileName)
        {
            XmlFileName = xmlFileName;
            TryToResolveXml(xmlContent);
        }

        public bool TryToResolveXml(string xmlContent, string xmlFileName, out string errorMsg)
        {
            XmlFileName = xmlFileName;
            return TryToResolveXml(xmlContent, out errorMsg);
        }

        /// <summary>
        /// XmlContent is set before parsing, so it holds the input even when this returns false. On
        /// failure the field holds a new empty document rather than the earlier one.
        /// </summary>
        public bool TryToResolveXml(string xmlContent, out string errorMsg)
        {
            XmlContent = xmlContent;
            errorMsg = null;

            try
            {
                _doc = new XmlDocument();
                // Clearing the resolver stops the parser from loading external DTDs or entities.
                _doc.XmlResolver = null;
                _doc.LoadXml(XmlContent);
                // EnCodingName is assigned only when a declaration is present. Otherwise it keeps
                // whatever it held before.
                if (_doc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                {
                    var xmlDeclaration = (XmlDeclaration) _doc.FirstChild;
                    EnCodingName = xmlDeclaration.Encoding;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMsg = "Parse the Xml content failure. ex=>" + ex.Message;
            }

            return false;
        }

        public void SetFileName(string fileName)
        {
            XmlFileName = fileName;
        }

        /// <summary>
        /// Removes control characters other than tab, LF and CR, plus U+FFFE and U+FFFF. XML 1.0
        /// does not allow any of these.
        /// </summary>
        public static string RemoveXmlInvalidCharacters(string xmlContent)
        {
            return
                Regex.Replace(xmlContent, @"[\x00-\x08\x0B\x0C\x0E-\x1F\uFFFE\uFFFF]", "");
        }

        public static string RemoveNamespacePrefix(string xmlContent, Encoding encoding = null)
        {
            var xDoc   = XDocument.Parse(xmlContent);
            var xDocNs = RemoveAllNamespaces(xDoc.Root);
            // If no encoding is given, the declared one is used. A missing declaration or "utf-8"
            // (any casing) becomes UTF-8 without a BOM.
            if (encoding == null)
            {
                if (string.IsNullOrWhiteSpace(xDoc.Declaration?.Encoding)
                    || string.Equals(xDoc.Declaration.Encoding, Encoding.UTF8.BodyName, StringComparison.OrdinalIgnoreCase))
                    encoding = new UTF8Encoding(false);
                else
                    encoding = Encoding.GetEncoding(xDoc.Declaration.Encoding);
            }

            var xNewDoc = new XDocument(xDocNs)
            {
                Declaration = xDoc.Declaration
            };
            // Closing the writer flushes it into the stream. MemoryStream.ToArray still works
            // after Close, and the bytes are decoded with the same encoding used to write them.
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms, encoding))
                {
                    xNewDoc.Save(writer);
                    writer.Close();
                    ms.Close();
                    var rlt = encoding.GetString(ms.ToArray());
                    return rlt;
                }
            }
        }

        /// <summary>
        /// Leaf elements keep their text value and all attributes. Elements with children drop
        /// xmlns declarations and carry over only child elements, each rebuilt recursively, so text
        /// placed directly beside child elements is not copied.
        /// </summary>
        private static XElement RemoveAllNamespaces(XElement xmlDocument)
        {
            if (!xmlDocument.HasElements)
            {
                XElement xElement = new XElement(xmlDocument.Name.LocalName);
                xElement.Value = xmlDocument.Value;

                foreach (XAttribute attribute in xmlDocument.Attributes())
                    xElement.Add(attribute);

                return xElement;
            }
            return new XElement(xmlDocument.Name.LocalName, xmlDocument.Attributes().Where(a => !a.IsNamespaceDeclaration),
                xmlDocument.Elements().Select(el => RemoveAllNamespaces(el)));
        }

        public string GetDocumentName()
        {
            return _doc.DocumentElement?.Name;
        }

        /// <summary>
        /// Returns null when no element has that qualified name. InnerXml includes any child
        /// markup, not only text.
        /// </summary>
        public string GetElementValue(string elementName)
        {
            var elements = _doc.GetElementsByTagName(elementName);
            return elements[0]?.InnerXml;
        }

        public string[] GetElementValues(string elementName)
        {
            return _doc.GetElementsByTagName(elementName).Cast<XmlNode>().Select(item => item.InnerXml).ToArray();
        }

        public string GetElementUppercaseValue(string elementName)
        {
            // ToUpper uses the current culture's casing rules.
            return GetElementValue(elementName)?.ToUpper();
        }

        public int GetElementCount(string elementName)
        {
            return _doc.GetElementsByTagName(elementName).Count;
        }

        /// <summary>
        /// Throws when the element is missing. Returns null when it has no attributes or none
        /// matches. Names are compared as qualified names, for example "xsi:type".
        /// </summary>
        public string GetAttributeValue(string elementName, string attrName)
        {
            var elError = _doc.GetElementsByTagName(elementName);
            var node = elError[0];
            if (node == null)
                throw new Exception($"{elementName} node is not exits");
            var attrNodeMap = node.Attributes;
            if (attrNodeMap == null || attrNodeMap.Count <= 0)
                return null;

            var value = attrNodeMap.Cast<XmlAttribute>().Where(attr => attr.Name == attrName).Select(attr => attr.Value)
                .FirstOrDefault();
            return value;
        }

        public string GetElementValue(string elementName, out Dictionary<string, object> attributes)
        {
            // The dictionary is never null. It stays empty when the element is missing or has no
            // attributes.
            attributes = new Dictionary<string, object>();
            var el     = _doc.GetElementsByTagName(elementName)[0];
            if (el == null)
                return null;
            if (el.Attributes != null && el.Attributes.Count > 0)
                foreach (XmlAttribute attr in el.Attributes)
                    attributes.Add(attr.Name, attr.Value);
            return el.InnerXml;
        }

        /// <summary>
        /// Works from the stored string and the declared encoding name, not from the parsed DOM.
        /// </summary>
        public T Deserialize<T>()
        {
            T obj = SerializerHelper.XmlDeserialize<T>(XmlContent, EnCodingName);
            return obj;
        }

        public void ValidateWithXsd(string xsdPath)
        {
            var validator = new XmlSchemaValidator(xsdPath);
            // On failure every validator message goes on its own line of a single exception.
            if (!validator.IsValid(XmlContent))
            {
                var sbInvalid = new StringBuilder();
                validator.GetInvalidMessages().ToList().ForEach(m => { sbInvalid.AppendLine(m); });
                throw new Exception(sbInvalid.ToString());
            }
        }

        [Obsolete("Use GetXmlElementTextByRegex instead")]
        public static string GetXmlElementText(string xml, string elementName, int? maxLength = null)
        {
            return GetXmlElementTextByRegex(xml, elementName, maxLength);
        }

        /// <summary>
        /// Matches only elements written without attributes, and "." stops at line breaks, so
        /// content must sit on one line. The element name goes into the pattern unescaped.
        /// </summary>
        public static string GetXmlElementTextByRegex(string xml, string elementName, int? maxLength = null)
        {
            if (string.IsNullOrWhiteSpace(xml) || string.IsNullOrWhiteSpace(elementName))
                return null;

            var firstElementValue =
                GetXmlElementTextsByRegex(xml, XmlElementRegPattern, elementName).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(firstElementValue))
            {
                // Keeps the text after the last '>'. For example, "<Name>a>b</Name>" gives "b",
                // and "<Name>Tom</Name>" with maxLength 2 gives "To".
                var elementText = firstElementValue.Split('>').Last();
                if (maxLength != null && maxLength < elementText.Length)
                    return elementText.Substring(0, (int)maxLength);
                return elementText;
            }
            return null;
        }

        public static string[] GetXmlElementTextsByRegex(string xml,
            string elementName)
        {
            return GetXmlElementTextsByRegex(xml, XmlElementRegPattern, elementName);
        }

        private static string[] GetXmlElementTextsByRegex(string xml, string pattern,
            string elementName)
        {
            var reg    = new Regex(elementName == null ? pattern : string.Format(pattern, elementName));
            var regRlt = reg.Matches(xml);
            if (regRlt.Count == 0)
                return new string[0];
            var result = new List<string>();
            // Group 0 always exists, so the check always passes. The last group is the capture
            // group of the pattern, here the element content.
            foreach (Match m in regRlt)
                if (m.Groups.Count > 0)
                    result.Add(m.Groups[m.Groups.Count - 1].Value);
            return result.ToArray();
        }

        /// <summary>
        /// The lazy capture stops at the first matching close tag. With nested same-name elements
        /// this cuts the content short.
        /// </summary>
        private const string XmlElementRegPattern = "<{0}>(.*?)</{0}>";
    }
}
