using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Schemas.Xml
{
    /// <summary>
    /// Validates product XML against XSD files embedded as resources in this assembly.
    /// </summary>
    public class ProductXmlSchemaValidator
    {
        /// <summary>
        /// Method validates product xml data against xsd schemas. Schemas are loaded from the dll.
        /// </summary>
        /// <param name="xml">Product data in XML format.</param>
        /// <param name="schemas">Xsd schema definitions, eg. "Wall.xsd", "Wall" or "Wall, Pipe".</param>
        /// <param name="message">Error message.</param>
        /// <returns></returns>
        public bool ValidateWithEmbeddedSchemas(string xml, List<string> schemas, ref string message)
        {
            try
            {
                // Rejects a null list, an empty list, or any null or empty name before any
                // resource is loaded.
                if (schemas == null || !schemas.Any() || schemas.Count(string.IsNullOrEmpty) > 0)
                {
                    throw new Exception("Unknown XML schema definitions.");
                }

                // "Wall" becomes "Wall.xsd". A name that already has any extension is kept as it
                // is.
                var schemaNames = new List<string>();
                foreach (string schemaName in schemas)
                {
                    // Note, must add .xsd type to schema because file type is needed to identify schemas.
                    if (!Path.HasExtension(schemaName))
                        schemaNames.Add(schemaName + ".xsd");
                    else
                        schemaNames.Add(schemaName);
                }

                // Names with no matching resource are skipped silently. The call fails only when
                // none of the names resolve.
                var schemaSet = GetXmlSchemaSet(schemaNames);
                if (schemaSet.Count == 0)
                    throw new Exception("Unknown XML schema definitions.");

                var xDoc = XDocument.Parse(xml);
                // Errors are raised as exceptions by ValidationEventHandler, so reaching the end
                // of the try means the document passed.
                xDoc.Validate(schemaSet, ValidationEventHandler);
            }
            catch (XmlSchemaValidationException exc)
            {
                message = $"{exc.Message} {Environment.NewLine} Line number: {exc.LineNumber}, at position: {exc.LinePosition}";
                return false;
            }
            catch (Exception exc)
            {
                message = exc.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method validates product xml data against xsd schemas. Schemas are loaded from the dll.
        /// This method uses type dependent list of schema names.
        /// </summary>
        /// <param name="xml">Product data in XML format.</param>
        /// <param name="message">Result message.</param>
        /// <returns></returns>
        public bool ValidateWithEmbeddedSchemas(string xml, ref string message)
        {
            return ValidateWithEmbeddedSchemas(xml, CustomerSpecificData.SchemaNames, ref message);
        }

        private XmlSchemaSet GetXmlSchemaSet(List<string> schemas)
        {
            var schemaSet = new XmlSchemaSet();
            foreach (string schemaName in schemas)
            {
                // The resource name is this class's namespace plus the file name, e.g.
                // "BelviLix.Plugins.Schemas.Xml.Wall.xsd". The .xsd file must sit in that
                // namespace folder.
                using (Stream xsdStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + "." + schemaName))
                {
                    if (xsdStream == null)
                    {
                        continue;
                    }
                    var schema = XmlSchema.Read(xsdStream, null);
                    schemaSet.Add(schema);
                }
            }

            return schemaSet;
        }

        /// <summary>
        /// TryParse always parses "Error" here, so every validation event throws, whatever its
        /// severity.
        /// </summary>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (Enum.TryParse(nameof(XmlSeverityType.Error), out XmlSeverityType type))
                if (type == XmlSeverityType.Error) throw new XmlSchemaValidationException(e.Message);
        }
    }
}
