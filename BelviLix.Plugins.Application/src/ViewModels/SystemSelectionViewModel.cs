using System.Collections.Generic;
using BelviLix.Plugins.Models.AHU;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// One row of the AHU systems view: a description, the systems offered
    /// and the connections (or, for the unit's own row, the unit) the chosen system is set on.
    /// </summary>
    public class SystemSelectionViewModel : VMBase
    {
        private readonly List<AhuConnection> connections;
        private readonly PluginAhu ahu;

        public SystemSelectionViewModel(PluginPlatform platform, string description, string arrowPath, List<BelviLixProjectSystem> systems,
            List<AhuConnection> connections, PluginAhu ahu, bool isEnabled, bool isPrimarySupply, bool isAhusSystem)
            : this(platform, description, string.Empty, arrowPath, systems, connections, ahu, isEnabled, isPrimarySupply, isAhusSystem)
        {
        }

        public SystemSelectionViewModel(PluginPlatform platform, string description, string systemTypeId, string arrowPath, List<BelviLixProjectSystem> systems,
            List<AhuConnection> connections, PluginAhu ahu, bool isEnabled, bool isPrimarySupply, bool isAhusSystem)
        {
            Description = description;
            Systems = systems ?? new List<BelviLixProjectSystem>();
            this.connections = connections ?? new List<AhuConnection>();
            this.ahu = ahu;
            IsEnabled = isEnabled;
            IsAhusSystem = isAhusSystem;
            var systemId = isAhusSystem ? ahu?.SystemID : this.connections.Count > 0 ? this.connections[0].SystemID : null;
            SelectedSystem = Systems.Find(sys => sys.ID == systemId);
        }

        public string Description { get; }
        public List<BelviLixProjectSystem> Systems { get; }
        public bool IsEnabled { get; }
        public bool IsAhusSystem { get; }

        private BelviLixProjectSystem selectedSystem;

        /// <summary>
        /// The chosen system is written to the row's connections, or to the unit for its own row.
        /// </summary>
        public BelviLixProjectSystem SelectedSystem
        {
            get => selectedSystem;
            set
            {
                selectedSystem = value;
                if (value != null)
                {
                    if (IsAhusSystem && ahu != null)
                        ahu.SystemID = value.ID;
                    connections.ForEach(conn => conn.SystemID = value.ID);
                }
                NotifyPropertyChanged(nameof(SelectedSystem));
            }
        }
    }

    /// <summary>
    /// A default system of one connection type, as saved (JSON) to the registry.
    /// </summary>
    public class SystemSetting
    {
        public string SystemId { get; set; }
        public string SystemTypeId { get; set; }
    }
}
