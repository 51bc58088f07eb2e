/*
 * Copies the platform flag and piping systems from an insert products view model when it is built.
 * The four saved selections stay null until the view sets them, and
 * SetSelectedDefaultValuesToProducts keeps a product's own system wherever one is null.
 */
using System.Collections.Generic;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Cooling and heating systems chosen once for every product of the insert products view.
    /// </summary>
    public class DefaultSystemSelectionViewModel : VMBase
    {
        public DefaultSystemSelectionViewModel(InsertProductsViewModel insertProductsViewModel)
        {
            IsAutoCad = insertProductsViewModel.IsAutoCad;
            // A null list becomes an empty one.
            PipingSystems = insertProductsViewModel.PipingSystems ?? new List<BelviLixProjectSystem>();
        }

        public bool IsAutoCad { get; set; }

        public List<BelviLixProjectSystem> PipingSystems { get; }

        public BelviLixProjectSystem SavedCoolingSupplyComboSelection { get; set; }
        public BelviLixProjectSystem SavedCoolingReturnComboSelection { get; set; }
        public BelviLixProjectSystem SavedHeatingSupplyComboSelection { get; set; }
        public BelviLixProjectSystem SavedHeatingReturnComboSelection { get; set; }
    }
}
