/*
 * Is a list of ProvisionProduct items that also carries family information and a map of parameter
 * names.
 */
using System.Collections.Generic;

namespace BelviLix.Plugins.Models.Provision
{
    public class ProvisionProducts : List<ProvisionProduct>
    {
        public List<FamilyInfo> FamilyInfo { get; set; }
        
        /// <summary>
        /// Starts empty, while FamilyInfo starts null.
        /// </summary>
        public Dictionary<string, string> ParameterNames { get; set; } = new Dictionary<string, string>();
    }
}
