/*
 * Builds the heating and cooling system lists for a pipe-connected product and works out which
 * entry each combo starts on. The constructor splits the systems by pipe type flag and puts a
 * dummy at the front of each list. It then looks up each supply and return role among the
 * preselected systems, so IndexOf must run only after PreSelectedSystems and both lists are set.
 * DistinctiveSelection is true when a heating or cooling supply was preselected and found in its
 * list.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Heating and cooling systems for a product with pipe connections (fan coil). Each list
    /// starts with a dummy system at index 0, which stands for "no system". Systems preselected
    /// (from selected pipes) set the start indices; the chosen systems are written back to
    /// PreSelectedSystems by the view.
    /// </summary>
    public class AirDevicePipingSystemsSelectionViewModel : VMBase
    {
        public AirDevicePipingSystemsSelectionViewModel(bool userHasSelectedPipes, List<BelviLixProjectSystem> systems, List<BelviLixProjectSystem> preSelectedSystems)
        {
            var settings = PlatformSettings.Get();
            // Without platform settings both platform flags stay false.
            AutoCadPlatform = settings?.IsAutoCad ?? false;
            RevitPlatform = settings?.IsRevit ?? false;
            UserHasSelectedPipes = userHasSelectedPipes;
            PreSelectedSystems = preSelectedSystems ?? new List<BelviLixProjectSystem>();
            systems = systems ?? new List<BelviLixProjectSystem>();

            // A system flagged for both heating and cooling goes into both lists. WithDummy
            // inserts into the new list that FindAll returns, so the caller's list is not changed.
            HeatingSystems = WithDummy(systems.FindAll(sys => (sys.PipeSystemType & Utils.PipeSystemType.Heating) != 0));
            CoolingSystems = WithDummy(systems.FindAll(sys => (sys.PipeSystemType & Utils.PipeSystemType.Cooling) != 0));

            HeatingSupplyIndex = IndexOf(HeatingSystems, PluginSystemTypes.HeatingSupply);
            HeatingReturnIndex = IndexOf(HeatingSystems, PluginSystemTypes.HeatingReturn);
            CoolingSupplyIndex = IndexOf(CoolingSystems, PluginSystemTypes.CoolingSupply);
            CoolingReturnIndex = IndexOf(CoolingSystems, PluginSystemTypes.CoolingReturn);
            // Index 0 is the dummy, so only a real preselected supply system counts; return roles
            // are not checked.
            DistinctiveSelection = HeatingSupplyIndex > 0 || CoolingSupplyIndex > 0;
        }

        public bool AutoCadPlatform { get; set; }
        public bool RevitPlatform { get; set; }
        public bool UserHasSelectedPipes { get; set; }
        public bool DistinctiveSelection { get; set; }
        public List<BelviLixProjectSystem> PreSelectedSystems { get; set; }

        public List<BelviLixProjectSystem> HeatingSystems { get; }
        public List<BelviLixProjectSystem> CoolingSystems { get; }

        public int HeatingSupplyIndex { get; set; }
        public int HeatingReturnIndex { get; set; }
        public int CoolingSupplyIndex { get; set; }
        public int CoolingReturnIndex { get; set; }

        public BelviLixProjectSystem SelectedHeatingSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedHeatingReturnSystem { get; set; }
        public BelviLixProjectSystem SelectedCoolingSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedCoolingReturnSystem { get; set; }

        private static List<BelviLixProjectSystem> WithDummy(List<BelviLixProjectSystem> systems)
        {
            systems.Insert(0, BelviLixProjectSystem.DummySystem());
            return systems;
        }

        private int IndexOf(List<BelviLixProjectSystem> systems, PluginSystemTypes role)
        {
            var preSelected = PreSelectedSystems.Find(sys => sys != null && sys.PluginSystemType == role);
            // A preselected system that is not in this list gives FindIndex -1, which Max turns
            // into 0, the dummy. For example, a match at position 2, after the dummy, gives index
            // 2. With no preselected system for the role, the result is 0.
            return preSelected == null ? 0 : System.Math.Max(0, systems.FindIndex(sys => sys.ID == preSelected.ID));
        }
    }
}
