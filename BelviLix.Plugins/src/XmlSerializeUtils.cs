using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BelviLix.Plugins
{
    /// <summary>
    /// XmlSerializer round trips of the plugin models. The extra types are the known derived types
    /// that may stand where a base type is declared.
    /// </summary>
    public static class XmlSerializeUtils
    {
        public static string SerializeObject<T>(T obj, Type[] extraTypes = null)
        {
            var serializer = new XmlSerializer(obj.GetType(), extraTypes ?? new Type[0]);
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T DeserializeObject<T>(string xml, Type[] extraTypes = null)
        {
            var serializer = new XmlSerializer(typeof(T), extraTypes ?? new Type[0]);
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
