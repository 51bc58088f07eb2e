using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Device
{
    /// <summary>
    /// A device of a device project, as a web application designs it. The host platform installs
    /// it (Install is overridden there).
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class PluginDevice : BaseModel, IStatistics
    {
        [XmlIgnore] public CustomerData CustomerData { get; set; }

        [DataMember] public string Name { get; set; }

        [DataMember] public string ClassName { get; set; }

        [DataMember] public string FamilyKey { get; set; }

        [DataMember] public string ProductCode { get; set; }

        [DataMember] public string UserCode { get; set; }

        [DataMember] public string SystemID { get; set; }

        /// <summary>
        /// Name of the device's product database file in the application temp folder.
        /// </summary>
        [DataMember] public string DatabaseFileName { get; set; }

        /// <summary>
        /// Handle of the drawing element the device replaces, if any.
        /// </summary>
        [DataMember] public string ReplaceableElement { get; set; }

        public static List<Type> GetKnownTypes()
        {
            return new List<Type> { typeof(PluginDevice) };
        }

        /// <summary>
        /// The base has no platform to install on.
        /// </summary>
        public virtual bool Install()
        {
            return false;
        }

        public virtual string GetPlatform()
        {
            return string.Empty;
        }

        public virtual string GetPlatformVersion()
        {
            return string.Empty;
        }

        public string StatisticsProductClass()
        {
            return ClassName;
        }

        public string StatisticsCustomClass()
        {
            return string.Empty;
        }
    }
}
