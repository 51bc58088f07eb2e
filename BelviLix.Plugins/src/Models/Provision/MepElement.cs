/*
 * Describes an MEP element for JSON, with its size and optional insulation and angle. Id stays out
 * of the JSON output.
 */
using Newtonsoft.Json;

namespace BelviLix.Plugins.Models.Provision
{
    public class MepElement
    {
        [JsonIgnore]
        public long Id { get; set; }

        public string UniqueId { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string MaterialCode { get; set; }
        public ProvisionMepSize Size { get; set; }
        
        public MepInsulation Insulation { get; set; }

        /// <summary>
        /// Leaves out the insulation when it is null. AngleDeg is handled the same way below.
        /// </summary>
        public bool ShouldSerializeInsulation()
        {
            return Insulation != null;
        }

        public double? AngleDeg { get; set; }

        public bool ShouldSerializeAngleDeg()
        {
            return AngleDeg != null;
        }
    }
}
