/*
 * Sorts the project's systems into four lists: supply and extract air by system type, and heating
 * and cooling by pipe-type flags. It then gives each of six roles a start index into its list from
 * a map of role to system ID. Heating supply and return share one list, as do cooling supply and
 * return, so both indexes of a pair point into the same list. The platform flags come from
 * PlatformSettings and stay false when it has no settings. The constructor leaves the Selected
 * properties unset.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Supply and extract air systems and heating and cooling pipe systems for a room design. Each
    /// combo starts at the system the defaults name for its role, else at the first one.
    /// </summary>
    public class VentilationSystemsSelectionViewModel : VMBase
    {
        public VentilationSystemsSelectionViewModel(Dictionary<PluginSystemTypes, string> defaultSystems, List<BelviLixProjectSystem> systems)
        {
            var settings = PlatformSettings.Get();
            IsAutoCadPlatform = settings?.IsAutoCad ?? false;
            IsRevitPlatform = settings?.IsRevit ?? false;
            // A null map becomes empty, so IndexOf finds no role in it and every index starts at
            // 0.
            defaultSystems = defaultSystems ?? new Dictionary<PluginSystemTypes, string>();

            // Only defaultSystems may be null; a null systems list fails here.
            VentilationSupplySystems = systems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.Supply);
            VentilationExtractSystems = systems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.Extract);
            // A bit test, not equality: a system whose pipe type has both the Heating and Cooling
            // flags lands in both lists.
            HeatingSystems = systems.FindAll(sys => (sys.PipeSystemType & Utils.PipeSystemType.Heating) != 0);
            CoolingSystems = systems.FindAll(sys => (sys.PipeSystemType & Utils.PipeSystemType.Cooling) != 0);

            VentilationSupplyIndex = IndexOf(VentilationSupplySystems, defaultSystems, PluginSystemTypes.SupplyAirSystem);
            VentilationExtractIndex = IndexOf(VentilationExtractSystems, defaultSystems, PluginSystemTypes.ExhaustAirSystem);
            HeatingSupplyIndex = IndexOf(HeatingSystems, defaultSystems, PluginSystemTypes.SupplyAirWaterHeatingSystem);
            HeatingReturnIndex = IndexOf(HeatingSystems, defaultSystems, PluginSystemTypes.HeatingReturn);
            CoolingSupplyIndex = IndexOf(CoolingSystems, defaultSystems, PluginSystemTypes.SupplyAirWaterCoolingSystem);
            CoolingReturnIndex = IndexOf(CoolingSystems, defaultSystems, PluginSystemTypes.CoolingReturn);
        }

        public bool IsAutoCadPlatform { get; set; }
        public bool IsRevitPlatform { get; set; }

        public List<BelviLixProjectSystem> VentilationSupplySystems { get; }
        public List<BelviLixProjectSystem> VentilationExtractSystems { get; }
        public List<BelviLixProjectSystem> HeatingSystems { get; }
        public List<BelviLixProjectSystem> CoolingSystems { get; }

        public int VentilationSupplyIndex { get; set; }
        public int VentilationExtractIndex { get; set; }
        public int HeatingSupplyIndex { get; set; }
        public int HeatingReturnIndex { get; set; }
        public int CoolingSupplyIndex { get; set; }
        public int CoolingReturnIndex { get; set; }

        public BelviLixProjectSystem SelectedVentilationSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedVentilationExtractSystem { get; set; }
        public BelviLixProjectSystem SelectedHeatingSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedHeatingReturnSystem { get; set; }
        public BelviLixProjectSystem SelectedCoolingSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedCoolingReturnSystem { get; set; }

        /// <summary>
        /// A role missing from the map gives 0, and so does an ID not in the list, since FindIndex
        /// returns -1 and Max lifts it to 0. With the ID at position 3 the result is 3. For an
        /// empty list the result is still 0, though no item sits there.
        /// </summary>
        private static int IndexOf(List<BelviLixProjectSystem> systems, Dictionary<PluginSystemTypes, string> defaultSystems, PluginSystemTypes role)
        {
            if (!defaultSystems.TryGetValue(role, out string id))
                return 0;
            return System.Math.Max(0, systems.FindIndex(sys => sys.ID == id));
        }
    }
}
