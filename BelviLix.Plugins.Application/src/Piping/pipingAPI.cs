/*
 * Drives two pump commands: inserting a pump after an optional pipework selection, and opening a
 * selected pump's product page in a browser. Subclasses supply the piping systems, the product
 * links and the connection module that builds the pump from the selection view model. The static
 * PipingService reads pump data, performs the insert and runs the product pick. Insert errors end
 * the command without a message, while view errors are shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Statistics;
using Newtonsoft.Json;
using Action = BelviLix.Plugins.Statistics.Action;

namespace BelviLix.Plugins.Application.Piping
{
    public abstract class PipingApplication : BasePluginApplication
    {
        protected static PipingService PipingService;

        protected PipingConnectionModule PipingConnModule;
        public const string ManufacturerTag = "_Manufacturer_";
        /// <summary>
        /// The prompt contains the exact ManufacturerTag string.
        /// </summary>
        public const string ViewCommandUserPrompt = @"Select the _Manufacturer_ pump product to be viewed in a browser";

        public abstract List<BelviLixProjectSystem> GetPipingSystems();
        public abstract string GetProductHyperlink(string id);

        public PipingApplication(string pluginName) : base(pluginName)
        {
        }

        public virtual void CommandInsertPumpProduct()
        {
            try
            {
                // Without platform settings the command ends before any pump data is read.
                var settings = PlatformSettings;
                if (settings == null)
                {
                    return;
                }

                // With null pump data the selection dialog is skipped and the view model is built
                // from null, but the insert operation below still runs.
                var pumpData = PipingService.ReadPumpPipeData(GetPipingSystems());    // Null is OK here.
                var viewModel = new ViewModels.PumpPipeworkSelectionViewModel(pumpData);

                if (pumpData != null)
                {
                    settings.SetSystemTypeSpecificUnits(pumpData.PumpSystemType);

                    // Interactive Pump selection GUI activation
                    var dialog = new Views.PumpPipeworkSelectionView(ref viewModel);
                    // Comparing bool? with false cancels only on an explicit false; a null dialog
                    // result continues to the insert.
                    if (dialog.ShowDialog() == false)
                    {
                        return;
                    }
                }

                // Start insert process
                var pump = PipingConnModule.StartInsertPumpOperation(viewModel);
                if (pump == null)
                {
                    return;
                }

                // The selected variant takes its system id from the data that was read, or null
                // when no data was read.
                pump.GetSelectedVariant().SystemUniqueId = pumpData?.SystemUniqueId;

                // Add pump to drawing
                var insertId = PipingService.InsertPump(pump);
                // Statistics use the insert id as the second key and are skipped when it is null
                // or empty.
                if (!String.IsNullOrEmpty(insertId))
                {
                    AddStatistics(this, Action.Insert, pump.GetProductCodeAll(), insertId, pump.StatisticsProductClass(), pump.StatisticsCustomClass());
                }
            }
            catch { }
        }

        public virtual void CommandViewPumpProduct(string userPrompt)
        {
            try
            {
                // Select the pump product
                var selectedProductId = PipingService.PumpSelection(userPrompt);

                // An empty selection ends the command without a message.
                if (!String.IsNullOrEmpty(selectedProductId))
                {
                    var productHyperLink = GetProductHyperlink(selectedProductId);
                    if (!String.IsNullOrEmpty(productHyperLink))
                    {
                        // Opens url in default browser
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = productHyperLink,
                            UseShellExecute = true
                        });
                    }
                    else
                    {
                        // Thrown so the catch below reports the missing link in the same message
                        // box as other failures.
                        throw new Exception("Could not read product hyperlink.");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("View product failed. " + ex.Message, CustomerData.ManufacturerName + " " + CustomerData.ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
    }

    public abstract class PipingConnectionModule : Application.ConnectionModule.BaseConnectionModule
    {
        public abstract Pump StartInsertPumpOperation(ViewModels.PumpPipeworkSelectionViewModel viewModel);
    }
}
