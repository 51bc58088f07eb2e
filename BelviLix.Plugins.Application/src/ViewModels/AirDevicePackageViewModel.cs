using System.Collections.Generic;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// A roof hood package to insert: the hood (exhaust and/or outdoor device), its optional roof
    /// inlet, their heights from the product models, and the exhaust and outdoor systems. The
    /// system lists start with a dummy system ("no system").
    /// </summary>
    public class AirDevicePackageViewModel : VMBase
    {
        public AirDevicePackageViewModel(AirDevicePackage devicePackage, List<BelviLixProjectSystem> systems)
        {
            DevicePackage = devicePackage;
            systems = systems ?? new List<BelviLixProjectSystem>();
            ExhaustSystems = systems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.Exhaust);
            ExhaustSystems.Insert(0, BelviLixProjectSystem.DummySystem());
            OutdoorSystems = systems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.OutdoorAir);
            OutdoorSystems.Insert(0, BelviLixProjectSystem.DummySystem());
            HoodHeight = ModelHeight(devicePackage.MainDevice);
            if (IncludesRoofInlet)
                InletHeight = ModelHeight(devicePackage.Inlet);
        }

        public AirDevicePackage DevicePackage { get; set; }

        public bool AddInfoText
        {
            get => DevicePackage.CreateInfoText;
            set => DevicePackage.CreateInfoText = value;
        }

        public List<BelviLixProjectSystem> ExhaustSystems { get; }
        public List<BelviLixProjectSystem> OutdoorSystems { get; }

        public int HeightLevel
        {
            get => DevicePackage.HeightLevel;
            set => DevicePackage.HeightLevel = value;
        }

        public int HoodHeight { get; }
        public int InletHeight { get; }
        public bool HoodHeightEnabled => HoodHeight > 0;
        public bool InletHeightEnabled => InletHeight > 0;
        public bool IncludesExhaust => DevicePackage.IncludesExhaustDevice;
        public bool IncludesOutdoor => DevicePackage.IncludesOutdoorDevice;
        public bool IncludesRoofInlet => DevicePackage.IncludesRoofInlet;

        /// <summary>
        /// Height of the product's model (top level less bottom level); 0 when it has none.
        /// </summary>
        private static int ModelHeight(AirDevice device)
        {
            if (device?.QpdMemoryStream == null)
                return 0;
            double bottom = 0, top = 0;
            var service = new QmodelService(device.GetModelStream(), device.GetSelectedVariant().GeometryModelParams);
            return service.GetPartMinAndMaxLevel(ref bottom, ref top) ? (int)System.Math.Round(top - bottom) : 0;
        }
    }
}
