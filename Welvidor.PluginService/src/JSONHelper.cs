using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Welvidor.PluginService
{
    public class JsonHelper
    {
        /// <summary>
        /// JSON serialization/deserialization
        /// </summary>
        /// <typeparam name="T">JSON serialization/deserialization target type</typeparam>
        /// <param name="t">JSON serialization/deserialization content</param>
        /// <returns>JSON serialization/deserialization content</returns>
        public static string JsonSerializer<T>(T t)
        {
            // Uses the runtime type of t, so subtypes serialise with their own contracts. A null t
            // throws here.
            DataContractJsonSerializer ds = new DataContractJsonSerializer(t.GetType());
            MemoryStream ms = new MemoryStream();
            ds.WriteObject(ms, t);
            // The output is decoded as UTF-8, which matches DataContractJsonSerializer's default
            // encoding.
            string json_str = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return json_str;
        }

        /// <summary>
        /// JSON serialization/deserialization
        /// </summary>
        /// <typeparam name="T">JSON serialization/deserialization target type</typeparam>
        /// <param name="jsonString">JSON serialization/deserialization content</param>
        /// <returns>JSON serialization/deserialization content</returns>
        public static T JsonDeserialize<T>(string jsonString)
        {
            // Deserialises by the declared T, unlike JsonSerializer. The input string is read as
            // UTF-8.
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            T obj = (T)ds.ReadObject(ms);
            return obj;
        }
    }
}
