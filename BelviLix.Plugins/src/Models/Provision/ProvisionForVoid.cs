/*
 * Models a provision for a void at one location. It links the structural elements and MEP elements
 * involved, for JSON output. The ShouldSerialize methods drop empty parts, and FireRating is never
 * written. ProvisionForVoids is a plain list of these.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BelviLix.Plugins.Models.Provision
{
    public class ProvisionForVoid
    {
        /// <summary>
        /// Starts both lists empty so callers can add items without checking for null.
        /// </summary>
        public ProvisionForVoid()
        {
            StructuralElements = new List<StructuralElement>();
            MepElements = new List<MepElement>();
        }

        public ProvisionLocation Location { get; set; } = new ProvisionLocation();
        public string UniqueId { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Stays null unless set. ShouldSerializeAutomatic then leaves it out of the JSON rather
        /// than writing null.
        /// </summary>
        public bool? Automatic { get; set; } = null;
        public ProvisionMepSize Size { get; set; }

        [JsonIgnore]
        public string FireRating { get; set; }
        public List<StructuralElement> StructuralElements { get; set; }
        public List<MepElement> MepElements { get; set; }

        /// <summary>
        /// Returns false for a null list and for an empty one, so neither case writes an array.
        /// </summary>
        public bool ShouldSerializeStructuralElements()
        {
            return StructuralElements != null && StructuralElements.Any();
        }

        public bool ShouldSerializeMepElements()
        {
            return MepElements != null && MepElements.Any();
        }

        public bool ShouldSerializeAutomatic()
        {
            return Automatic != null;
        }
    }
    
    public class ProvisionForVoids : List<ProvisionForVoid>
    {
        
    }
}
