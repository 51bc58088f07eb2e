using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// Text of resources embedded in an assembly under a namespace, e.g. namespace
    /// "BelviLix.Plugins.Schemas.Json" and name "Pump.json".
    /// </summary>
    public static class EmbeddedResources
    {
        /// <summary>
        /// Empty when the assembly has no such resource.
        /// </summary>
        public static string Read(Assembly assembly, string nameSpace, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(nameSpace + "." + name))
            {
                if (stream == null)
                    return string.Empty;
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        public static IEnumerable<KeyValuePair<string, string>> Read(Assembly assembly, string nameSpace, List<string> names)
        {
            return names.Select(name => new KeyValuePair<string, string>(name, Read(assembly, nameSpace, name))).ToList();
        }
    }
}
