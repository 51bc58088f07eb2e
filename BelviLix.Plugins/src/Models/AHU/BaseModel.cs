using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Base of the serialised plugin models: an id and free named properties.
    /// </summary>
    [DataContract]
    public class BaseModel
    {
        public BaseModel()
        {
            ID = Guid.NewGuid().ToString();
        }

        public BaseModel(string id)
        {
            ID = id;
        }

        [DataMember]
        [XmlElement("ID")]
        public string ID { get; set; }

        [DataMember]
        [XmlElement("Properties")]
        public ModelProperties Properties { get; set; } = new ModelProperties();
    }

    /// <summary>
    /// Named values of a model, stored as text (invariant culture).
    /// </summary>
    [CollectionDataContract(ItemName = "Property")]
    public class ModelProperties : List<ModelProperty>
    {
        public string GetPropertyValue(string name, string defaultValue)
        {
            ModelProperty property = Find(p => p.Name == name);
            return property != null ? property.Value : defaultValue;
        }

        /// <summary>
        /// The value converted to T; the default of T when the property is missing.
        /// </summary>
        public T GetPropertyValue<T>(string name)
        {
            ModelProperty property = Find(p => p.Name == name);
            if (property == null || property.Value == null)
                return default(T);
            return (T)Convert.ChangeType(property.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SetPropertyValue(string name, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            ModelProperty property = Find(p => p.Name == name);
            if (property == null)
                Add(new ModelProperty { Name = name, Value = text });
            else
                property.Value = text;
        }
    }

    [DataContract]
    public class ModelProperty
    {
        [DataMember] [XmlAttribute("name")] public string Name { get; set; }

        [DataMember] [XmlAttribute("value")] public string Value { get; set; }
    }

    /// <summary>
    /// A document property of a model; Type selects how the plugin handles it.
    /// </summary>
    [DataContract]
    public class DocumentProperty
    {
        [DataMember] public string Name { get; set; }

        [DataMember] public string Type { get; set; }

        [DataMember] public string Value { get; set; }
    }

    /// <summary>
    /// What an update does to a unit or component.
    /// </summary>
    public enum UpdateActions
    {
        Insert,
        Create,
        Update,
        Replace,
        Delete
    }
}
