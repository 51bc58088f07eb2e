using BelviLix.Plugins.Models.Pump;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Pipework data read for a pump and the flow, pressure drop and temperature given for it in
    /// the pump selection view.
    /// </summary>
    public class PumpPipeworkSelectionViewModel : VMBase
    {
        public PumpPipeworkSelectionViewModel(PumpPipeworkData pumpPipeworkData)
        {
            PumpPipeworkData = pumpPipeworkData;
        }

        public PumpPipeworkData PumpPipeworkData { get; }

        public float GivenFlow { get; set; }

        public float GivenPressureDrop { get; set; }

        public float Temperature { get; set; }
    }
}
