using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// An air handling unit (or component) about to be installed, with its system selections.
    /// </summary>
    public class InstallViewModel : VMBase
    {
        public InstallViewModel(PluginAhu ahu, CustomerData customerData)
        {
            Ahu = ahu;
            CustomerData = customerData;
        }

        public PluginAhu Ahu { get; }

        public CustomerData CustomerData { get; }

        /// <summary>
        /// True when every duct and pipe connection of the unit and of its parts has a system
        /// ("-1" or empty is none); plugged connections need none.
        /// </summary>
        public bool ValidateConnectionSystems()
        {
            bool HasSystems(PluginAhu part) =>
                part.Connections.TrueForAll(conn => conn.IsPlug() || (!string.IsNullOrEmpty(conn.SystemID) && conn.SystemID != "-1"));
            return HasSystems(Ahu) && Ahu.Childs.TrueForAll(HasSystems);
        }
    }
}
