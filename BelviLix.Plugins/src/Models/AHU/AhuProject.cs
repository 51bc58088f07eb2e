using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// The air handling units of one selection, read from the selection software's result
    /// (DataContract XML).
    /// </summary>
    [DataContract(Name = "Project")]
    public class AhuProject : BaseModel
    {
        public AhuProject()
        {
            Ahus = new List<PluginAhu>();
        }

        [DataMember(Name = "Ahus")]
        public List<PluginAhu> Ahus { get; set; }

        /// <summary>
        /// Units and their components from the result text; null for no text.
        /// </summary>
        public static AhuProject DeserializeAhusAndComponents(string input, List<Type> knownTypes)
        {
            if (string.IsNullOrEmpty(input))
                return null;

            var serializer = new DataContractSerializer(typeof(AhuProject), (knownTypes ?? new List<Type>()).Concat(PluginAhu.GetKnownTypes()));
            using (var reader = XmlReader.Create(new StringReader(input)))
            {
                var project = (AhuProject)serializer.ReadObject(reader);
                project.Ahus = project.Ahus ?? new List<PluginAhu>();
                return project;
            }
        }

        /// <summary>
        /// Reads a result file (Windows-1252) and attaches the customer data to every unit and
        /// component. Any failure, a missing file included, gives null.
        /// </summary>
        public static AhuProject ConvertXmlToProject(string xmlFileName, AhuProject projectIn, List<Type> knownTypes, CustomerData customerData)
        {
            try
            {
                if (!File.Exists(xmlFileName))
                    return null;
                AhuProject project = DeserializeAhusAndComponents(File.ReadAllText(xmlFileName, Encoding.GetEncoding(1252)), knownTypes);
                if (project == null)
                    return null;
                foreach (PluginAhu ahu in project.Ahus)
                {
                    ahu.CustomerData = customerData;
                    ahu.Childs.ForEach(child => child.CustomerData = customerData);
                }
                return project;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
