using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// An air handling unit, or a component of one (IsComponent), as the selection software
    /// returns it: product data, connections and the components (Childs). The host platform
    /// installs it (Install is overridden there).
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class PluginAhu : BaseModel, IStatistics
    {
        private static readonly string[] DuctOrder = { "outdoor", "supply", "extract", "exhaust" };

        [IgnoreDataMember] public CustomerData CustomerData { get; set; }

        [DataMember] public string ParentID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string VariantName { get; set; }
        [DataMember] public string ProductCode { get; set; }
        [DataMember] public string ClassName { get; set; }
        [DataMember] public string Manufacturer { get; set; }
        [DataMember] public string Vendor { get; set; }
        [DataMember] public string McDbId { get; set; }
        [DataMember] public string McDbVariantId { get; set; }
        [DataMember] public string CloudClientId { get; set; }
        [DataMember] public string CloudClientKey { get; set; }
        [DataMember] public string CloudClientGuid { get; set; }
        [DataMember] public string DxfFileName { get; set; }
        [DataMember] public string SystemID { get; set; } = "-1";
        [DataMember] public string SystemTypeID { get; set; }
        [DataMember] public double Airflow { get; set; }
        [DataMember] public double InstallationHeightMm { get; set; }
        [DataMember] public bool IsComponent { get; set; }
        [DataMember] public UpdateActions UpdateAction { get; set; } = UpdateActions.Insert;

        [DataMember] public List<PluginAhu> Childs { get; set; } = new List<PluginAhu>();
        [DataMember] public List<AhuConnection> Connections { get; set; } = new List<AhuConnection>();

        /// <summary>
        /// System of a component per air side (supply, outdoor, extract, exhaust); "-1" is none.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> ComponentSystemIDs { get; set; } = NoComponentSystems();

        public static List<Type> GetKnownTypes()
        {
            return new List<Type> { typeof(PluginAhu), typeof(AhuConnection) };
        }

        /// <summary>
        /// The base has no platform to install on.
        /// </summary>
        public virtual bool Install()
        {
            return false;
        }

        /// <summary>
        /// Same product: code, class and the same connections by code and medium, so the unit can
        /// be updated in place instead of replaced.
        /// </summary>
        public bool Compare(PluginAhu other)
        {
            if (other == null || ProductCode != other.ProductCode || ClassName != other.ClassName ||
                Connections.Count != other.Connections.Count)
                return false;
            return Connections.All(c => other.Connections.Exists(o => o.SystemTypeID == c.SystemTypeID && o.SystemType == c.SystemType));
        }

        /// <summary>
        /// Takes what belongs to the placed unit, not to the product: its project, place and
        /// customer settings.
        /// </summary>
        public void UpdateStaticData(PluginAhu placed)
        {
            ParentID = placed.ParentID;
            InstallationHeightMm = placed.InstallationHeightMm;
            CustomerData = placed.CustomerData;
            Vendor = placed.Vendor;
        }

        /// <summary>
        /// Gives each connection the system of the same connection (by code and medium) of the
        /// other unit. True when every connection found its counterpart.
        /// </summary>
        public bool CopyConnectionSystems(PluginAhu other)
        {
            bool allFound = true;
            foreach (AhuConnection connection in Connections)
            {
                AhuConnection source = other.Connections.Find(o => o.SystemTypeID == connection.SystemTypeID && o.SystemType == connection.SystemType);
                if (source == null)
                {
                    allFound = false;
                    continue;
                }
                connection.SystemID = source.SystemID;
                connection.SystemDescription = source.SystemDescription;
            }
            return allFound;
        }

        /// <summary>
        /// Marks this unit to be replaced by the new one, which then is created in its place.
        /// </summary>
        public void PreReplace(PluginAhu replacement)
        {
            UpdateAction = UpdateActions.Replace;
            replacement.UpdateAction = UpdateActions.Replace;
            replacement.ID = ID;
        }

        /// <summary>
        /// Takes the product data of the updated unit; the unit itself stays in place.
        /// </summary>
        public void UpdateData(PluginAhu updated)
        {
            Name = updated.Name;
            VariantName = updated.VariantName;
            Airflow = updated.Airflow;
            DxfFileName = updated.DxfFileName;
            Properties = updated.Properties;
            UpdateAction = UpdateActions.Update;
        }

        /// <summary>
        /// Components with the same product code in both units are updated in place; the new
        /// unit's other components are created and this unit's other components deleted.
        /// </summary>
        public void AutoUpdateComponents(PluginAhu updated)
        {
            var matched = new List<PluginAhu>();
            foreach (PluginAhu component in updated.Childs)
            {
                PluginAhu old = Childs.Find(c => c.ProductCode == component.ProductCode && !matched.Contains(c));
                if (old == null)
                {
                    component.UpdateAction = UpdateActions.Create;
                    continue;
                }
                matched.Add(old);
                component.ID = old.ID;
                component.InstallationHeightMm = old.InstallationHeightMm;
                component.ComponentSystemIDs = old.ComponentSystemIDs;
                component.UpdateAction = UpdateActions.Update;
            }
            foreach (PluginAhu old in Childs.Where(c => !matched.Contains(c)))
                old.UpdateAction = UpdateActions.Delete;
        }

        /// <summary>
        /// Links the two units of a split unit (supply and extract side) with each other's id.
        /// </summary>
        public void SetRelatedAhuId(PluginAhu related)
        {
            Properties.SetPropertyValue("RelatedAhuId", related.ID);
        }

        /// <summary>
        /// Lowest and highest allowed pressure drop of each air side: the side's pressure drop
        /// with and without the components' drops (e.g. filters), as PressureDrop{Side}Min_Pa and
        /// PressureDrop{Side}Max_Pa.
        /// </summary>
        public void CalculateDpMinMaxLimits()
        {
            foreach (string side in new[] { "Supply", "Extract", "Outdoor", "Exhaust" })
            {
                string name = "PressureDrop" + side + "_Pa";
                double unit = Properties.GetPropertyValue<double>(name);
                double components = Childs.Sum(c => c.Properties.GetPropertyValue<double>(name));
                Properties.SetPropertyValue("PressureDrop" + side + "Min_Pa", unit);
                Properties.SetPropertyValue("PressureDrop" + side + "Max_Pa", unit + components);
            }
        }

        public IEnumerable<AhuConnection> GetSupplyAndOutdoorConnections()
        {
            return Connections.Where(c => IsDuct(c) && (c.SystemType == "supply" || c.SystemType == "outdoor"));
        }

        public IEnumerable<AhuConnection> GetExhaustAndExtractConnections()
        {
            return Connections.Where(c => IsDuct(c) && (c.SystemType == "exhaust" || c.SystemType == "extract"));
        }

        public List<AhuConnection> GetPipeHeatingSupplyConnections() => GetPipeConnections("heating_supply");

        public List<AhuConnection> GetPipeHeatingReturnConnections() => GetPipeConnections("heating_return");

        public List<AhuConnection> GetPipeCoolingSupplyConnections() => GetPipeConnections("cooling_supply");

        public List<AhuConnection> GetPipeCoolingReturnConnections() => GetPipeConnections("cooling_return");

        /// <summary>
        /// Open duct connections in air path order: outdoor, supply, extract, exhaust, each by code.
        /// </summary>
        public List<AhuConnection> SortDuctConnections()
        {
            return Connections.Where(c => IsDuct(c) && !c.IsPlug() && Array.IndexOf(DuctOrder, c.SystemType) >= 0)
                .OrderBy(c => Array.IndexOf(DuctOrder, c.SystemType))
                .ThenBy(c => c.SystemTypeID)
                .ToList();
        }

        public string StatisticsProductClass()
        {
            return ClassName;
        }

        public string StatisticsCustomClass()
        {
            return IsComponent ? "ahuComponent" : "ahu";
        }

        // DataContract reading skips constructors and initializers; members missing from the XML
        // keep these values.
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            Properties = new ModelProperties();
            SystemID = "-1";
            Childs = new List<PluginAhu>();
            Connections = new List<AhuConnection>();
            ComponentSystemIDs = NoComponentSystems();
        }

        private static Dictionary<string, string> NoComponentSystems()
        {
            return new Dictionary<string, string> { { "supply", "-1" }, { "outdoor", "-1" }, { "extract", "-1" }, { "exhaust", "-1" } };
        }

        private List<AhuConnection> GetPipeConnections(string systemType)
        {
            return Connections.Where(c => c.ConnectionType == "pipe" && c.SystemType == systemType).ToList();
        }

        private static bool IsDuct(AhuConnection connection)
        {
            return string.Equals(connection.ConnectionType, "duct", StringComparison.OrdinalIgnoreCase);
        }
    }
}
