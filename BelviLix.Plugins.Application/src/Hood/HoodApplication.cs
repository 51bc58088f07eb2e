/*
 * Runs the interactive hood insert command. It checks that the four system lists were supplied and
 * asks the connection module for a hood. The user then assigns systems, offsets, user code and
 * description in a dialog, and the shared service inserts the hood and a statistics entry is
 * recorded. Any exception, including a missing list, is caught and shown in a message box, so the
 * command never throws to its caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Statistics;
using Newtonsoft.Json;
using Action = BelviLix.Plugins.Statistics.Action;

namespace BelviLix.Plugins.Application.Hood
{
    public abstract class HoodApplication : BasePluginApplication
    {
        /// <summary>
        /// Static, so one service is shared by every instance and subclass; if it is unset, the
        /// insert call throws and the error ends in the message box.
        /// </summary>
        protected static HoodService HoodService;

        protected HoodConnectionModule HoodConnModule;

        protected HoodApplication(string pluginName) : base(pluginName)
        {
        }

        public virtual void CommandInsert(
            List<BelviLixProjectSystem> supplySystems = null,
            List<BelviLixProjectSystem> extractSystems = null,
            List<BelviLixProjectSystem> drainageSystems = null,
            List<BelviLixProjectSystem> waterSystems = null
            )
        {
            try
            {
                // Each null list raises an exception that the catch below turns into a message
                // naming that list.
                if (supplySystems == null) throw new Exception("Supply systems not available.");
                if (extractSystems == null) throw new Exception("Extract systems not available.");
                if (drainageSystems == null) throw new Exception("Drainage systems not available.");
                if (waterSystems == null) throw new Exception("Water systems not available.");

                // Start insert operation
                var hood = HoodConnModule.StartInsertOperation();
                // A null hood ends the command silently, before any dialog is shown.
                if (hood == null)
                {
                    return;     // Cancel
                }

                // Interactive selection GUI activation
                var dialog = new InsertHoodDialog(hood, supplySystems, extractSystems, drainageSystems, waterSystems);
                var dialogResult = dialog.ShowDialog();
                // ShowDialog returns bool?, and GetValueOrDefault treats null like false, so only
                // an explicit true continues to the insert.
                if (!dialogResult.GetValueOrDefault())
                {
                    return;
                }
                hood.SupplySystem = dialog.SelectedSupplySystem;
                hood.ExtractSystem = dialog.SelectedExtractSystem;
                hood.DrainageSystem = dialog.SelectedDrainageSystem;
                hood.WaterSystem = dialog.SelectedWaterSystem;
                hood.TopOffset = dialog.TopOffset;
                hood.BottomOffset = dialog.BottomOffset;
                hood.UserCode = dialog.UserCode;
                hood.Description = dialog.Description;

                // Add hood to drawing
                var insertId = HoodService.InsertHood(hood);
                // Statistics are recorded only when the service returns an insert id; a null id
                // skips them without any message.
                if (insertId != null)
                {
                    AddStatistics(this, Action.Insert, hood.ProductCode, hood.ProductCode, hood.StatisticsProductClass(), hood.StatisticsCustomClass());
                }
            }
            catch (Exception ex)
            {
                string message = "Hood insert operation failed." + Environment.NewLine + ex.Message;
                string title = CustomerData.ApplicationNameAndVersion;
                System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
    }
}
