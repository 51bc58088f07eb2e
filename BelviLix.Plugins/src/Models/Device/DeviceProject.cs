/*
 * Wraps a list of plugin devices in a "Project" root for XML and data-contract serialization.
 * GetKnownTypes supplies the device types the serializer needs. SerializeDevices and
 * DeserializeDevices convert the project to and from an XML string, and ConvertXmlToProject reads
 * a file, deserializes it and attaches customer data to every device. Both constructors and the
 * deserializing callback run InitializeProperties, so Devices and Properties start as empty
 * objects rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Models.Device
{
    [DataContract(Name = "Project")]
    [XmlType("Project")]
    public class DeviceProject : BaseModel
    {
        // Default constructor needed for serialization
        public DeviceProject()
        {
            InitializeProperties();
        }

        public DeviceProject(string id)
            : base(id)
        {
            InitializeProperties();
        }

        [DataMember(Name = "Devices")]
        [XmlElement("Devices")]
        public List<PluginDevice> Devices { get; set; }

        /// <summary>
        /// Builds the type list for the serializer: every type reported by
        /// PluginDevice.GetKnownTypes, followed by DeviceProject itself.
        /// </summary>
        public static List<System.Type> GetKnownTypes()
        {
            var knownTypes = new List<System.Type>();
            knownTypes.AddRange(PluginDevice.GetKnownTypes());
            knownTypes.Add(typeof(DeviceProject));

            return knownTypes;
        }

        /// <summary>
        /// When output is null on entry, the method returns false and leaves output unchanged, so
        /// callers must pass a non-null string. Otherwise output is replaced with the XML and the
        /// method returns true.
        /// </summary>
        public static bool SerializeDevices(ref string output, DeviceProject project)
        {
            if (output == null)
            {
                return false;
            }

            // Serialize the devices to an XML string

            output = XmlSerializeUtils.SerializeObject(project, GetKnownTypes().ToArray());

            return true;
        }

        public static DeviceProject DeserializeDevices(string input, List<System.Type> knownTypes)
        {
            if (input == null)
            {
                return null;
            }

            var obj = XmlSerializeUtils.DeserializeObject<DeviceProject>(input, knownTypes.ToArray());

            return obj;
        }

        /// <summary>
        /// A missing file leaves xmlData empty, and that empty text is still deserialized. Any
        /// exception from reading or deserializing is swallowed and the result becomes null, so
        /// null stands for every failure.
        /// </summary>
        public static DeviceProject ConvertXmlToProject(string xmlFileName, DeviceProject projectIn, List<System.Type> knownTypes, CustomerData customerData)
        {
            DeviceProject project = null;

            try
            {
                string xmlData = string.Empty;
                if (System.IO.File.Exists(xmlFileName))
                {
                    xmlData = System.IO.File.ReadAllText(xmlFileName, System.Text.Encoding.GetEncoding(1252));
                }

                // Deserialize

                project = DeserializeDevices(xmlData, knownTypes);

                if (project != null)
                {
                    foreach (PluginDevice dev in project.Devices)
                    {
                        dev.CustomerData = customerData;
                    }
                }
            }
            catch (System.Exception)
            {
                project = null;
            }

            return project;
        }

        /// <summary>
        /// DataContractSerializer creates instances without running a constructor, so this callback
        /// rebuilds Properties and Devices before any members are read in.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            this.InitializeProperties();    
        }
        
        private void InitializeProperties()
        {
            this.Properties = new ModelProperties();
            this.Devices = new List<PluginDevice>();
        }
    }
}
