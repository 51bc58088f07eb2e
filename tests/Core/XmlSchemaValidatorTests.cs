/*
 * Validates a small hood project XML against schemas embedded in ProductXmlSchemaValidator, chosen
 * by name. The template's {0} fills the hood's top_level, so a number passes and the text "high"
 * fails. The tests also show that a schema name is accepted with or without the .xsd extension. An
 * unknown name fails with a fixed message, and so does an empty name in the list.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Schemas.Xml;
using Xunit;

namespace Plugins.Tests.Core
{
    public class XmlSchemaValidatorTests
    {
        private const string Project =
            "<project id=\"P1\"><hoods><hood_data id=\"H1\"><name>Kitchen</name><top_level>{0}</top_level>" +
            "<height_levels><bottom_level>2500</bottom_level></height_levels>" +
            "<properties><property id=\"a\" value=\"1\" visibility=\"true\" /></properties>" +
            "<hood_objects><instance><id>1</id></instance></hood_objects></hood_data></hoods>" +
            "<hood_products><air_device><class>dExtractType</class></air_device></hood_products></project>";

        /// <summary>
        /// The validator reports problems through the ref message, which starts empty on each call;
        /// the passing test hands that message to Assert as its failure text.
        /// </summary>
        private static bool Validate(string xml, List<string> schemas, out string message)
        {
            message = string.Empty;
            return new ProductXmlSchemaValidator().ValidateWithEmbeddedSchemas(xml, schemas, ref message);
        }

        [Fact]
        public void HoodProjectPassesTheEmbeddedSchemas()
        {
            Assert.True(Validate(string.Format(Project, 3000), new List<string> { "HoodProjectSchema.xsd", "CommonSchema" }, out string message), message);
        }

        [Fact]
        public void WrongValueIsReportedWithItsLine()
        {
            Assert.False(Validate(string.Format(Project, "high"), new List<string> { "HoodProjectSchema.xsd", "CommonSchema.xsd" }, out string message));
            Assert.Contains("top_level", message);
            Assert.Contains("Line number", message);
        }

        [Fact]
        public void UnknownOrMissingSchemasFail()
        {
            Assert.False(Validate(string.Format(Project, 1), new List<string> { "NoSuchSchema" }, out string message));
            Assert.Equal("Unknown XML schema definitions.", message);
            // An empty name fails validation even when a known schema is listed beside it.
            Assert.False(Validate(string.Format(Project, 1), new List<string> { "CommonSchema", "" }, out message));
        }
    }
}
