/*
 * Drives the shunt commands of a plugin: insert, update, recalculate, mirror, copy and view. Each
 * command reads the project's supply and return systems through the abstract
 * GetHeatingAndCoolingSystems. It uses the static ShuntService to read and write shunt data in the
 * project. It asks one of two connection modules for the calculated unit, chosen by webApp: 1
 * picks the primary module and any other value picks the secondary one. Recalculation spans
 * several calls: CommandRecalculate fills belviLixShuntList, RecalculateAndProcessShunts fills
 * recalcShuntList and calcReportList, and UpdateRecalculatedShunts, handed to the report dialog as
 * a DrawingUpdater, reads all three by matching index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Services;
using Action = BelviLix.Plugins.Statistics.Action;

namespace BelviLix.Plugins.Application.Shunt
{
    public abstract class ShuntApplication : BasePluginApplication
    {
        /// <summary>
        /// Static, so one service is shared by every instance of every subclass; the commands call
        /// it without a null check, so it has to be assigned before any command runs.
        /// </summary>
        protected static ShuntService ShuntService { get; set; }
        /// <summary>
        /// Used when webApp is 1; the secondary module serves every other webApp value.
        /// </summary>
        protected ShuntConnectionModule ShuntConnModulePrimary { get; set; }
        protected ShuntConnectionModule ShuntConnModuleSecondary { get; set; }

        /// <summary>
        /// Shunts taken from the selection and refreshed with current system data during a
        /// recalculate; entry i pairs with entry i of recalcShuntList and calcReportList.
        /// </summary>
        private BelviLix.Plugins.Models.Shunt.Shunts belviLixShuntList;
        /// <summary>
        /// Shunts returned by the connection module's recalculate operation, with system IDs,
        /// temperatures and side marker restored from belviLixShuntList.
        /// </summary>
        private List<BelviLix.Plugins.Models.Shunt.Shunt> recalcShuntList;
        /// <summary>
        /// One report row per recalculated shunt, rebuilt by GenerateCalculationReport and later
        /// given update-status text by UpdateRecalculatedShunts.
        /// </summary>
        private List<CalculationReportItem> calcReportList;

        public ShuntApplication(string pluginName) : base(pluginName)
        {
        }

        /// <summary>
        /// Callback type given to CalculationReportDialog so that the dialog can write recalculated
        /// shunts back and receive the refreshed report rows.
        /// </summary>
        public delegate List<CalculationReportItem> DrawingUpdater();

        /// <summary>
        /// Implementations fill both lists; the commands treat the first list as supply systems and
        /// the second as return systems.
        /// </summary>
        public abstract void GetHeatingAndCoolingSystems(ref List<BelviLixProjectSystem> systems1, ref List<BelviLixProjectSystem> systems2);

        /// <summary>
        /// Returns the system IDs chosen for the primary circuit; an empty list ends CommandInsert
        /// before anything is read.
        /// </summary>
        public abstract List<string> PrimarySystemSelection(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2);

        /// <summary>
        /// Reads the systems, lets the user pick the primary system, reads both circuits, computes
        /// the primary flow from the secondary circuit, then asks a connection module for a unit.
        /// Any null or empty result along the way ends the command without inserting anything or
        /// recording statistics.
        /// </summary>
        public virtual void CommandInsert(int webApp = 1)
        {
            var supplySystems = new List<BelviLixProjectSystem>();
            var returnSystems = new List<BelviLixProjectSystem>();
            GetHeatingAndCoolingSystems(ref supplySystems, ref returnSystems);
            var selectedSystems = PrimarySystemSelection(supplySystems, returnSystems);
            if (selectedSystems.Count < 1)
                return;

            var primCircuit = ShuntService.ReadPrimaryCircuitDataFromSystem(supplySystems, returnSystems, selectedSystems);
            if (primCircuit == null)
                return;

            var secCircuit = ShuntService.ReadSecCircuitPipeData(supplySystems, returnSystems);
            if (secCircuit == null)
                return;

            // Runs before the module call, so the circuits handed over already carry the computed
            // primary flow.
            primCircuit.CalculateFlow(secCircuit);

            // The null-conditional call turns a missing module into a null shunt, which the next
            // check treats as a cancelled insert.
            var customerShunt = webApp == 1 ? ShuntConnModulePrimary?.StartInsertOperation(primCircuit, secCircuit)
                : ShuntConnModuleSecondary?.StartInsertOperation(primCircuit, secCircuit);
            if (customerShunt == null)
                return;

            // System IDs and temperatures are taken from the project circuits, overwriting
            // whatever the returned unit carries.
            SetShuntSystemIDsAndTemperatures(ref customerShunt, primCircuit, secCircuit);

            // Statistics are recorded only when the insert succeeds; the product code fills both
            // code arguments.
            if (ShuntService.InsertShunt(customerShunt))
            {
                AddStatistics(this, Action.Inserted, customerShunt.ProductCode, customerShunt.ProductCode, customerShunt.StatisticsProductClass(), customerShunt.StatisticsCustomClass());
            }
        }

        /// <summary>
        /// Updates one existing shunt. Both circuits must be balanced before anything is changed. A
        /// shunt for which IsTtmShuntWithPressureReq is true first gets the primary system
        /// pressure. The shunt is then refreshed from the current systems, and only after that does
        /// the connection module recalculate it.
        /// </summary>
        public virtual void CommandUpdate(BelviLix.Plugins.Models.Shunt.Shunt belviLixShunt = null, int webApp = 1, string userPrompt = null)
        {
            if (belviLixShunt == null)
                return;

            var supplySystems = new List<BelviLixProjectSystem>();
            var returnSystems = new List<BelviLixProjectSystem>();
            GetHeatingAndCoolingSystems(ref supplySystems, ref returnSystems);
            if (!CheckSystemsExistence(supplySystems, returnSystems))
                return;
            if (!ShuntPrimaryCircuitBalanced(belviLixShunt) || !ShuntSecondaryCircuitBalanced(belviLixShunt))
            {
                MessageBox.Show("Primary and secondary circuit must be balanced before updating a shunt unit.", "Shunt update operation", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (belviLixShunt.IsTtmShuntWithPressureReq())
            {
                var primSystemPressure = GetPrimarySystemPressure(belviLixShunt, supplySystems);
                if (primSystemPressure == null)
                    return;
                ShuntService.UpdateShuntPressureReq(ref belviLixShunt, primSystemPressure);
            }
            ShuntService.UpdateShuntData(ref belviLixShunt, supplySystems, returnSystems);

            var customerShunt = webApp == 1 ? ShuntConnModulePrimary.StartUpdateOperation(belviLixShunt) : ShuntConnModuleSecondary.StartUpdateOperation(belviLixShunt);
            if (customerShunt == null)
                return;

            SetShuntSystemIDsAndTemperatures(ref customerShunt, belviLixShunt.PrimCircuit, belviLixShunt.SecCircuit);
            // Carries the SID= side marker over from the project shunt when the returned unit has
            // none, so the unit keeps its side.
            UpdateShuntQModelParams(ref customerShunt, belviLixShunt);

            var msgBoxIcon = MessageBoxImage.Information;
            string resMsg = null;
            // resMsg is shown whatever the status; only Failure switches the icon to an error and
            // skips statistics.
            var opStatus = ShuntService.UpdateSingleShunt(belviLixShunt, customerShunt, out resMsg);
            switch (opStatus)
            {
                case ShuntService.UpdateStatus.Failure:
                    msgBoxIcon = MessageBoxImage.Error;
                    break;
                default:
                {
                    // The statistics action is the update status's numeric value read as an
                    // Action.
                    AddStatistics(this, (Action)opStatus, customerShunt.ProductCode, customerShunt.ProductCode, customerShunt.StatisticsProductClass(), customerShunt.StatisticsCustomClass());
                    break;
                }
            }

            MessageBox.Show(resMsg, "Update single shunt unit", MessageBoxButton.OK, msgBoxIcon);
        }

        /// <summary>
        /// Recalculates a selection in two stages. This method refreshes each shunt from the
        /// current systems, checks balance, confirms with the user and applies primary pressure
        /// where needed. RecalculateAndProcessShunts then sends the batch to a connection module
        /// and opens the report.
        /// </summary>
        public virtual void CommandRecalculate(BelviLix.Plugins.Models.Shunt.Shunts shunts = null, int webApp = 1, string userPrompt = null)
        {
            if (shunts == null)
                return;

            // Replaced at the start of every call, before the systems check, so rows from an
            // earlier recalculation never mix into this one.
            belviLixShuntList = new BelviLix.Plugins.Models.Shunt.Shunts();
            var shuntsWithReqPressure = 0;
            var supplySystems = new List<BelviLixProjectSystem>();
            var returnSystems = new List<BelviLixProjectSystem>();
            GetHeatingAndCoolingSystems(ref supplySystems, ref returnSystems);
            if (!CheckSystemsExistence(supplySystems, returnSystems))
                return;
            foreach (var belviLixShunt in shunts)
            {
                // Counts shunts whose recalculation needs primary circuit pressure; any count
                // above zero adds a prompt to the confirmation and triggers a pressure read.
                if (belviLixShunt.IsPremaShuntWithoutMainPump() || belviLixShunt.IsTtmShuntWithPressureReq())
                    shuntsWithReqPressure++;

                var belviLixShuntCopy = belviLixShunt;
                ShuntService.UpdateShuntData(ref belviLixShuntCopy, supplySystems, returnSystems);
                belviLixShuntList.Add(belviLixShuntCopy);
            }
            // Balance is judged on the refreshed data; one unbalanced shunt stops the whole batch.
            if (!CheckSystemsBalanceCalculation(belviLixShuntList))
                return;
            if (belviLixShuntList.Any())
            {
                var infoMessage = string.Empty;
                if (shuntsWithReqPressure >= 1)
                    infoMessage = "The selection contains shunt(s) where primary circuit pressure is required as input for shunt recalculation. Please proceed by selecting the outermost parts of the primary system supply and return pipes.";

                // For example, 3 shunts give "3 shunt units selected for recalculation." and 1
                // gives "1 shunt unit selected…"; any answer but OK cancels.
                var messageBoxResult = System.Windows.MessageBox.Show(string.Concat(belviLixShuntList.Count.ToString(), " shunt unit", belviLixShuntList.Count > 1 ? "s" : string.Empty,
                    " selected for recalculation.", infoMessage), "Shunt recalculate operation", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                if (messageBoxResult != MessageBoxResult.OK)
                    return;

                if (shuntsWithReqPressure >= 1)
                {
                    // The pressure is read once and applied to every shunt of both kinds that
                    // needs it; a null read aborts the whole recalculation.
                    var primSystemPressure = ShuntService.ReadPrimCircuitPipeData(supplySystems);
                    if (primSystemPressure == null)
                        return;
                    foreach (var shunt in belviLixShuntList.Where(shunt => shunt.IsPremaShuntWithoutMainPump()))
                    {
                        var shuntCopy = shunt;
                        ShuntService.UpdateShuntPressureReq(ref shuntCopy, primSystemPressure);
                    }
                    foreach (var shunt in belviLixShuntList.Where(shunt => shunt.IsTtmShuntWithPressureReq()))
                    {
                        var shuntCopy = shunt;
                        ShuntService.UpdateShuntPressureReq(ref shuntCopy, primSystemPressure);
                    }
                }

                RecalculateAndProcessShunts(webApp);
            }
        }

        /// <summary>
        /// Flips the side marker in QModelParams between SID=L and SID=R, so "A=1;SID=L;" becomes
        /// "A=1;SID=R;", then has ShuntService replace the unit. Replace changes every occurrence
        /// of the matched marker, and a string with neither marker is passed on unchanged. Any
        /// exception is caught and reported with the application name and version.
        /// </summary>
        public virtual void CommandMirror(BelviLix.Plugins.Models.Shunt.Shunt originalShunt = null, string userPrompt = null)
        {
            try
            {
                if (originalShunt == null)
                    return;

                var mirroredShunt = originalShunt;
                if (!string.IsNullOrEmpty(mirroredShunt.QModelParams))
                {
                    if (mirroredShunt.QModelParams.Contains("SID=L"))
                        mirroredShunt.QModelParams = mirroredShunt.QModelParams.Replace("SID=L", "SID=R");
                    else if (mirroredShunt.QModelParams.Contains("SID=R"))
                        mirroredShunt.QModelParams = mirroredShunt.QModelParams.Replace("SID=R", "SID=L");
                }
                ShuntService.ReplaceShuntUnit(originalShunt, mirroredShunt);
            }
            catch
            {
                var pluginName = CustomerData.ApplicationName + " " + CustomerData.PluginAppVersion.ToStringType(".", 1);
                MessageBox.Show("Shunt mirror operation failed.", pluginName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Repeats the copy dialog until the user cancels, inserting one copy for each confirmed
        /// dialog. Systems are re-read each round so that new systems appear. The user code is
        /// reset to the original each time, so every dialog starts from it.
        /// </summary>
        public virtual void CommandCopy(BelviLix.Plugins.Models.Shunt.Shunt copiedShunt = null, string userPrompt = null)
        {
            if (copiedShunt == null)
                return;

            var initUserCode = copiedShunt.UserCode;
            var currentSecSupCircuitSystem = string.Empty;
            var currentRetSecCircuitSystem = string.Empty;
            while (true)
            {
                var supplySystems = new List<BelviLixProjectSystem>();
                var returnSystems = new List<BelviLixProjectSystem>();
                GetHeatingAndCoolingSystems(ref supplySystems, ref returnSystems);

                // The secondary system names are resolved once and kept for later rounds; if a
                // lookup finds nothing, the name stays empty and is tried again next round.
                if (!string.IsNullOrEmpty(copiedShunt.SecCircuit.SystemId1) && string.IsNullOrEmpty(currentSecSupCircuitSystem))
                    currentSecSupCircuitSystem = supplySystems.FirstOrDefault(system => system.ID == copiedShunt.SecCircuit.SystemId1)?.ToString();
                if (!string.IsNullOrEmpty(copiedShunt.SecCircuit.SystemId2) && string.IsNullOrEmpty(currentRetSecCircuitSystem))
                    currentRetSecCircuitSystem = returnSystems.FirstOrDefault(system => system.ID == copiedShunt.SecCircuit.SystemId2)?.ToString();

                copiedShunt.UserCode = initUserCode;

                var dialog = new CopyShuntDialog(CustomerData.ApplicationName, currentSecSupCircuitSystem, currentRetSecCircuitSystem, supplySystems, returnSystems,
                    initUserCode, initUserCode);
                dialog.ShowDialog();
                if (dialog.DialogResult.GetValueOrDefault())
                {
                    copiedShunt.SecCircuit.SystemId1 = dialog.SelectedSecSupCircuitSystemId;
                    copiedShunt.SecCircuit.SystemId2 = dialog.SelectedSecRetCircuitSystemId;
                    copiedShunt.UserCode = dialog.SelectedUserCode;
                    // A fresh ProductId per round means each inserted copy is a separate unit,
                    // even though the same shunt object is reused.
                    copiedShunt.ProductId = BelviLix.Plugins.Models.Shunt.Shunt.NewId();

                    if (ShuntService.InsertShunt(copiedShunt))
                    {
                        AddStatistics(this, Action.Inserted, copiedShunt.ProductCode, copiedShunt.ProductCode, copiedShunt.StatisticsProductClass(), copiedShunt.StatisticsCustomClass());
                    }
                }
                else
                {
                    break;
                }

            }
        }

        public virtual void CommandView(BelviLix.Plugins.Models.Shunt.Shunt shunt = null, string userPrompt = null)
        {
            if (shunt == null)
                return;
            var dialog = new ViewDataDialog(CustomerData.ApplicationName, CustomerData.Logo, shunt.ProductInfo);
            dialog.ShowDialog();
        }

        #region Helper Methods
        /// <summary>
        /// Writes recalculated shunts over the originals and fills each report row's UpdateStatus.
        /// The status list is indexed alongside calcReportList and recalcShuntList, so all three
        /// must share order and length. A status not listed leaves the row's text unchanged.
        /// </summary>
        public List<CalculationReportItem> UpdateRecalculatedShunts()
        {
            var operationStatus = ShuntService.UpdateMultipleShunts(belviLixShuntList, recalcShuntList);

            for (int i = 0; i < operationStatus.Count; i++)
            {
                switch (operationStatus[i])
                {
                    case ShuntService.UpdateStatus.NotUpdated: //No shunt unit data updates
                        calcReportList[i].UpdateStatus = string.Empty;
                        break;
                    case ShuntService.UpdateStatus.Failure: //Update operation has failed
                        calcReportList[i].UpdateStatus = "Failed";
                        break;
                    case ShuntService.UpdateStatus.ReplaceUpdate: //Shunt unit has been replaced
                        calcReportList[i].UpdateStatus = "Replaced";
                        break;
                    case ShuntService.UpdateStatus.AutoUpdate: //Shunt unit has been updated
                        calcReportList[i].UpdateStatus = "Updated";
                        break;
                }

                // Only statuses with a numeric value of zero or more are recorded, with the status
                // value used as the statistics Action.
                if (operationStatus[i] >= 0)
                {
                    AddStatistics(this, (Action)operationStatus[i], recalcShuntList[i].ProductCode, recalcShuntList[i].ProductCode, recalcShuntList[i].StatisticsProductClass(), recalcShuntList[i].StatisticsCustomClass());
                }
            }

            return calcReportList;
        }

        /// <summary>
        /// Shows one message and returns false at the first shunt with an unbalanced circuit; an
        /// empty set passes.
        /// </summary>
        private bool CheckSystemsBalanceCalculation(BelviLix.Plugins.Models.Shunt.Shunts shunts)
        {
            foreach (var belviLixShunt in shunts)
            {
                if (!ShuntPrimaryCircuitBalanced(belviLixShunt) || !ShuntSecondaryCircuitBalanced(belviLixShunt))
                {
                    MessageBox.Show("Primary and secondary circuits must be balanced\r\nbefore recalculating shunt units.", "Shunt recalculate operation", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// On Revit both supply and return systems must exist; on other platforms supply systems
        /// alone are enough. A failure shows an error and returns false.
        /// </summary>
        private bool CheckSystemsExistence(List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems)
        {
            var success = true;
            if (PlatformSettings.IsRevit)
            {
                if (supplySystems.Count == 0 || returnSystems.Count == 0)
                    success = false;
            }
            else
            {
                if (supplySystems.Count == 0)
                    success = false;
            }

            if (!success)
            {
                System.Windows.MessageBox.Show("No heating or cooling systems detected.", "Shunt update operation", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return success;
        }

        /// <summary>
        /// Sends belviLixShuntList to the chosen module. The result is used only when it is
        /// non-null, non-empty and the same length as the input, because each recalculated shunt is
        /// paired with the original at the same index to restore system IDs, temperatures and the
        /// side marker.
        /// </summary>
        private void RecalculateAndProcessShunts(int webApp = 1)
        {
            var resCode = 0;
            var resMsg = string.Empty;

            this.recalcShuntList = webApp == 1 ? ShuntConnModulePrimary.StartRecalculateOperation(belviLixShuntList, ref resCode, ref resMsg)
                : ShuntConnModuleSecondary.StartRecalculateOperation(belviLixShuntList, ref resCode, ref resMsg);

            if (recalcShuntList != null && recalcShuntList.Any() && recalcShuntList.Count == belviLixShuntList.Count)
            {
                for (int i = 0; i < recalcShuntList.Count; i++)
                {
                    var recalcShunt = recalcShuntList[i];

                    SetShuntSystemIDsAndTemperatures(ref recalcShunt, belviLixShuntList[i].PrimCircuit, belviLixShuntList[i].SecCircuit);
                    UpdateShuntQModelParams(ref recalcShunt, belviLixShuntList[i]);

                    recalcShuntList[i] = recalcShunt;
                }

                GenerateCalculationReport(ref recalcShuntList, belviLixShuntList);

                var calcReportUpdater = new DrawingUpdater(UpdateRecalculatedShunts);
                var calcReportDialog = new CalculationReportDialog(CustomerData.Logo, calcReportList, calcReportUpdater);
                calcReportDialog.ShowDialog();
            }
            else
            {
                // An error appears only for a zero or negative result code, and the code displayed
                // is always -1; a positive code ends without a message.
                if (resCode <= 0)
                {
                    resCode = -1;
                    var operationSummary = string.Format("Recalculate operation failed.{0}Code: {1}{0}Message: All shunts not recalculated.", Environment.NewLine, resCode);
                    System.Windows.MessageBox.Show(operationSummary, "Shunt recalculate operation", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Returns null without reading anything for shunts that need no pressure; otherwise a
        /// failed read is reported to the user and null is returned.
        /// </summary>
        private double? GetPrimarySystemPressure(BelviLix.Plugins.Models.Shunt.Shunt shunt, List<BelviLixProjectSystem> systems)
        {
            if (!shunt.IsTtmShuntWithPressureReq())
                return null;

            var primSystemPressure = ShuntService.ReadPrimCircuitPipeData(systems);
            if (primSystemPressure == null)
            {
                System.Windows.MessageBox.Show("Cannot resolve primary system pressure.", "Shunt update operation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return primSystemPressure;
        }

        /// <summary>
        /// Builds one row per recalculated shunt, in the same order. Status 0 gives Success and
        /// status 2 gives Warning, each with an operation type from ProductDataComparison against
        /// the original at the same position: true means a data update and false means a
        /// replacement. Status 1 gives Error. Any other value leaves both texts unset but still
        /// adds the row, keeping the indexes aligned.
        /// </summary>
        private void GenerateCalculationReport(ref List<BelviLix.Plugins.Models.Shunt.Shunt> recalculatedShunts, List<BelviLix.Plugins.Models.Shunt.Shunt> originalShunts)
        {
            calcReportList = new List<CalculationReportItem>();
            foreach (var recalculatedShunt in recalculatedShunts)
            {
                var reportItem = new CalculationReportItem()
                {
                    ProductCode = recalculatedShunt.ProductCode,
                    UserCode = recalculatedShunt.UserCode
                };

                switch (recalculatedShunt.CalcStatus)
                {
                    case 0:
                        reportItem.CalcStatus = "Success";
                        reportItem.OperType = recalculatedShunt.ProductDataComparison(originalShunts[recalculatedShunts.IndexOf(recalculatedShunt)]) ? "Unit data update" : "Unit replacement";
                        break;
                    case 1:
                        reportItem.CalcStatus = "Error";
                        reportItem.OperType = "Please run update command";
                        break;
                    case 2:
                        reportItem.CalcStatus = "Warning";
                        reportItem.OperType = recalculatedShunt.ProductDataComparison(originalShunts[recalculatedShunts.IndexOf(recalculatedShunt)]) ? "Unit data update" : "Unit replacement";
                        break;
                }

                calcReportList.Add(reportItem);
            }
        }

        /// <summary>
        /// A shunt for which IsPremaShuntWithoutMainPump is true needs only a positive primary
        /// flow; any other shunt also needs a positive driving pressure. A value of zero counts as
        /// unbalanced.
        /// </summary>
        private bool ShuntPrimaryCircuitBalanced(BelviLix.Plugins.Models.Shunt.Shunt shunt)
        {
            if (shunt.IsPremaShuntWithoutMainPump())
            {
                if (shunt.PrimCircuit.Flow_ls <= 0)
                    return false;
            }
            else
            {
                if (shunt.PrimCircuit.DrivingPressure_Pa <= 0 || shunt.PrimCircuit.Flow_ls <= 0)
                    return false;
            }
            return true;
        }

        private bool ShuntSecondaryCircuitBalanced(BelviLix.Plugins.Models.Shunt.Shunt shunt)
        {
            // Balanced only when both the pressure drop and the flow are above zero.
            return !(shunt.SecCircuit.PressureDrop_pa <= 0 || shunt.SecCircuit.Flow_ls <= 0);
        }

        private void SetShuntSystemIDsAndTemperatures(ref BelviLix.Plugins.Models.Shunt.Shunt customerShunt, PrimaryCircuit primCircuit, SecondaryCircuit secCircuit)
        {
            customerShunt.PrimCircuit.SystemId1 = primCircuit.SystemId1;
            customerShunt.PrimCircuit.SystemId2 = primCircuit.SystemId2;
            customerShunt.SecCircuit.SystemId1 = secCircuit.SystemId1;
            customerShunt.SecCircuit.SystemId2 = secCircuit.SystemId2;
            customerShunt.PrimCircuit.TempSupply = primCircuit.TempSupply;
            customerShunt.PrimCircuit.TempReturn = primCircuit.TempReturn;
            customerShunt.SecCircuit.TempSupply = secCircuit.TempSupply;
            customerShunt.SecCircuit.TempReturn = secCircuit.TempReturn;
        }

        /// <summary>
        /// Prepends the six-character segment starting at SID= from the project shunt when the
        /// returned unit has none; for example, a project value "A=1;SID=R;B=2" and a returned
        /// "C=3" give "SID=R;C=3".
        /// </summary>
        private void UpdateShuntQModelParams(ref BelviLix.Plugins.Models.Shunt.Shunt customerShunt, BelviLix.Plugins.Models.Shunt.Shunt belviLixShunt)
        {
            if (!customerShunt.QModelParams.Contains("SID=") && belviLixShunt.QModelParams.Contains("SID="))
                customerShunt.QModelParams = customerShunt.QModelParams.Insert(0, belviLixShunt.QModelParams.Substring(belviLixShunt.QModelParams.IndexOf("SID=", StringComparison.Ordinal), "SID=X;".Length));
        }
        #endregion
    }
}
