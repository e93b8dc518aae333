/*
 * Validates XML text or a stream against an XSD file and the schemas it includes, collecting
 * readable error messages. Each IsValid call resets the instance's fields and gathers schema paths
 * with RecurseSchemaIncludes. It adds those paths to the reader settings under the target
 * namespace, then reads every node so the validation handler can push errors onto _errors. Errors
 * on attributes are stored first without an element name, and the next Read, signalled by
 * _processedAttributeErr, adds the name. GetInvalidMessages returns the errors of the last IsValid
 * call on the same instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Linq;
using System;
using Zero.Extension;

namespace Zero
{
    public class XmlSchemaValidator
    {
        private readonly string _xmlNamespace;
        private readonly string _xsdPath;
        /// <summary>
        /// A stack keeps the newest error, the one an attribute message needs an element name for,
        /// on top.
        /// </summary>
        private readonly Stack<string> _errors = new Stack<string>();
        private readonly List<string> _xsdFiles = new List<string>();
        /// <summary>
        /// False between an attribute error being pushed and the next Read, which patches the
        /// element name into that error.
        /// </summary>
        private bool _processedAttributeErr = true;

        /// <summary>
        /// With the one-argument constructor the namespace stays null, so Schemas.Add takes each
        /// schema's own targetNamespace.
        /// </summary>
        public XmlSchemaValidator(string path, string targetNamespace)
        {
            _xsdPath = path;
            _xmlNamespace = targetNamespace;
        }

        public XmlSchemaValidator(string path)
        {
            _xsdPath = path;
        }

        public bool IsValid(string xml)
        {
            // Both lists and the flag are reset here so messages and schema files from a previous
            // call never carry over.
            _xsdFiles.Clear();
            _errors.Clear();
            _processedAttributeErr = true;
            try
            {
                // Null input returns false without touching the schema files.
                if (xml == null)
                {
                    return false;
                }
                var settings = new XmlReaderSettings();
                RecurseSchemaIncludes(_xsdPath); 
                _xsdFiles.Each(xsd =>
                {
                    settings.Schemas.Add(_xmlNamespace, xsd);
                });

                settings.ValidationType = ValidationType.Schema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                settings.ValidationEventHandler += settings_ValidationEventHandler;

                
                using (var reader = System.Xml.XmlReader.Create(new StringReader(xml), settings))
                {
                    while (reader.Read())
                    {
                        // Example: "[Line:5] msg" becomes "[Line:5][Element:Item] msg", with the
                        // name taken from the node the reader has just moved to.
                        if (!_processedAttributeErr)
                        {
                            string errStr = _errors.Pop();
                            int idx = errStr.IndexOf(']');
                            _errors.Push(errStr.Insert(idx + 1, "[Element:" + reader.Name + "]"));
                            _processedAttributeErr = true;
                        }
                    }
                }
                // True only when the handler pushed nothing during the read.
                return _errors.Count <= 0;
            }
            catch (Exception ex)
            {
                // Any failure, including an unreadable schema file or malformed XML, is rethrown
                // as XmlException with the original as its inner exception.
                throw new XmlException("Unable to validate XML with schema: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 递归获取所有需要验证的xsd文件
        /// </summary>
        /// <param name="xsdFile"></param>
        private void RecurseSchemaIncludes(string xsdFile)
        {
            // A file already reached, through another include path or a cycle of includes, is not
            // followed again.
            xsdFile = Path.GetFullPath(xsdFile);
            if (_xsdFiles.Contains(xsdFile))
            {
                return;
            }
            _xsdFiles.Add(xsdFile);
            var schemaSet = new XmlSchemaSet();
            // Loading the file into a separate set exposes its xs:include entries for walking.
            schemaSet.Add(null, xsdFile);
            foreach (XmlSchema sch in schemaSet.Schemas())
            {
                if (sch.Includes?.Count > 0)
                {
                    foreach (XmlSchemaObject includeObj in sch.Includes)
                    {
                        var include = (XmlSchemaInclude)includeObj;
                        if (!string.IsNullOrWhiteSpace(include.SchemaLocation))
                        {
                            // Include locations are resolved relative to the including file's
                            // directory, the working directory for a file given without one.
                            var fileDirName = Path.GetDirectoryName(xsdFile);
                            // Path.Combine returns SchemaLocation unchanged when that location is
                            // already absolute.
                            if (!string.IsNullOrWhiteSpace(fileDirName))
                            {
                                var includePath = Path.Combine(fileDirName, include.SchemaLocation);
                                RecurseSchemaIncludes(includePath);
                            }
                        }
                    }
                }
            }

            // Moved last, after the files it includes.
            _xsdFiles.Remove(xsdFile);
            // Example: if A includes B, the list ends as [B, A]. In a cycle A→B→A, the repeated A
            // returns early and the result is still [B, A].
            _xsdFiles.Add(xsdFile);
        }

        public bool IsValid(Stream stream)
        {
            _xsdFiles.Clear();
            _errors.Clear();
            _processedAttributeErr = true;
            try
            {
                // Reading Length and setting Position need a seekable stream. A zero-length stream
                // returns false.
                if (stream == null || stream.Length == 0)
                {
                    return false;
                }

                // Rewinds so that a stream already read or written by the caller is validated from
                // its start.
                stream.Position = 0;

                var settings = new XmlReaderSettings();
                
                RecurseSchemaIncludes(_xsdPath);
                _xsdFiles.Each(xsd =>
                {
                    settings.Schemas.Add(_xmlNamespace, xsd);
                });

                settings.ValidationType = ValidationType.Schema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                settings.ValidationEventHandler += settings_ValidationEventHandler;


                using (var reader = System.Xml.XmlReader.Create(stream, settings))
                {
                    while (reader.Read())
                    {
                        if (!_processedAttributeErr)
                        {
                            string errStr = _errors.Pop();
                            int idx = errStr.IndexOf(']');
                            _errors.Push(errStr.Insert(idx + 1, "[Element:" + reader.Name + "]"));
                            _processedAttributeErr = true;
                        }
                    }
                }
                return _errors.Count <= 0;
            }
            catch (Exception ex)
            {
                throw new XmlException("Unable to validate XML with schema: " + ex.Message, ex);
            }
        }

        public IEnumerable<string> GetInvalidMessages()
        {
            // Returns a copy in pop order, so the latest error comes first.
            return _errors.ToList();
        }

        private void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Events with no exception, or not raised by an XmlReader, are ignored and do not make
            // the document invalid.
            if (e.Exception == null) return;
            
            var reader = sender as XmlReader;
            if (reader == null) return;

            string err;
            if (reader.NodeType == XmlNodeType.Attribute)
            {
                _processedAttributeErr = false;
                err = $"[Line:{e.Exception.LineNumber}] {e.Message}";
            }
            else
            {
                err = "[Line:" + e.Exception.LineNumber.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(3, '0')
                        + "][Element:" + reader.Name + "] " + e.Message;
            }

            _errors.Push(err);
        }

    }
}
