/*
 * Abstract base for heating and cooling pipe services. Subclasses must implement system selection
 * and listing, while pump insertion, pipe data reading and pump selection return an empty string
 * or null by default.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Models.Pump;

namespace BelviLix.Plugins.Services
{
    public abstract class PipingService
    {
        public abstract bool SelectHeatingAndCoolingPipes(out List<BelviLixProjectSystem> selectedSystems);

        public abstract List<BelviLixProjectSystem> GetHeatingAndCoolingSystems();

        public virtual string InsertPump(Pump pump)
        {
            return string.Empty;
        }

        public virtual PumpPipeworkData ReadPumpPipeData(List<BelviLixProjectSystem> systems)
        {
            return null;
        }

        public virtual string PumpSelection(string userPrompt)
        {
            return string.Empty;
        }
    }
}
