/*
 * Adapts the shared shunt application to a BricsCAD host. Each command override first checks the
 * BelviLix connection through InitializeApp. If that fails, it returns after an error box.
 * Otherwise it fills in a missing shunt or shunt set by interactive selection in the drawing and
 * hands the result to the base class. ShuntSelection validates a picked part, rebuilds the shunt
 * from XML stored in an xrecord, and fills in system ids from BelviLix part attributes.
 * ShuntsSelection repeats it until it yields null. PlatformSettings is read at construction and
 * read again on each document activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Bricscad.ApplicationServices;
using BelviLix.Plugins.Application.Common;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Application.Shunt;
using BelviLix.Plugins.CAD.ACAD;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.CAD.Shunt
{
    public class ShuntCADApplication : ShuntApplication
    {
        /// <summary>
        /// Fetched once in the constructor and used by ShuntSelection for part attribute reads.
        /// </summary>
        private readonly MagiComUtils magiComUtils;

        public ShuntCADApplication(string pluginName) : base(pluginName)
        {
            ShuntService = new ShuntCADService();
            magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            // Keeps PlatformSettings following the active drawing after construction, not just the
            // one open when the plugin was created.
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(this.DocumentActivated);
        }

        // COMMAND_INSERT
        public override void CommandInsert(int webApp = 1)
        {
            if (!InitializeApp()) return;
            base.CommandInsert(webApp);
        }

        // COMMAND_UPDATE
        public override void CommandUpdate(Models.Shunt.Shunt shunt = null, int webApp = 1,
            string userPrompt = null)
        {
            if (!InitializeApp()) return;
            string prompt = userPrompt ?? ProjectResources.ArgsShuntSelection;
            // An explicit shunt wins, and the user is prompted only when it is null.
            // ShuntSelection can return null, and that null is passed to the base command as is.
            base.CommandUpdate(shunt ?? ShuntSelection(prompt), webApp);
        }

        // COMMAND_RECALC
        public override void CommandRecalculate(Shunts shunts = null, int webApp = 1,
            string userPrompt = null)
        {
            if (!InitializeApp()) return;
            string prompt = userPrompt ?? ProjectResources.ArgsShuntsSelection;
            // When no set is given, ShuntsSelection always returns a Shunts instance, which is
            // empty if the user picked nothing valid.
            base.CommandRecalculate(shunts ?? ShuntsSelection(prompt), webApp);
        }

        // COMMAND_MIRROR
        public override void CommandMirror(Models.Shunt.Shunt originalShunt = null, string userPrompt = null)
        {
            if (!InitializeApp()) return;
            string prompt = userPrompt ?? ProjectResources.ArgsShuntSelection;
            base.CommandMirror(originalShunt ?? ShuntSelection(prompt));
        }

        // COMMAND_COPY
        public override void CommandCopy(Models.Shunt.Shunt shunt = null, string userPrompt = null)
        {
            if (!InitializeApp()) return;
            string prompt = userPrompt ?? ProjectResources.ArgsShuntSelection;
            base.CommandCopy(shunt ?? ShuntSelection(prompt));
        }

        // COMMAND_VIEW
        public override void CommandView(Models.Shunt.Shunt shunt = null, string userPrompt = null)
        {
            if (!InitializeApp()) return;
            string prompt = userPrompt ?? ProjectResources.ArgsShuntViewSelection;
            base.CommandView(shunt ?? ShuntSelection(prompt));
        }

        // Get heating and cooling systems
        public override void GetHeatingAndCoolingSystems(ref List<BelviLixProjectSystem> systems1,
            ref List<BelviLixProjectSystem> systems2)
        {
            systems1 = CADSystemsService.GetPipingHeatingAndCoolingSystems();
            // The second list is set to null, so callers receive only the CAD piping heating and
            // cooling systems.
            systems2 = null;
        }

        // Return list of selected system ids
        public override List<string> PrimarySystemSelection(List<BelviLixProjectSystem> systems1,
            List<BelviLixProjectSystem> systems2)
        {
            List<string> ids = new List<string>();
            var systemsDialog = new SystemSelectionDialog(CustomerData.ApplicationName, systems1);
            // ShowDialog returns a nullable bool. Only true adds the combined supply and return
            // id, so a cancelled dialog yields an empty list.
            if (systemsDialog.ShowDialog() == true) ids.Add(systemsDialog.SupplyAndReturnSystemId);
            return ids;
        }

        protected Models.Shunt.Shunt ShuntSelection(string userPrompt)
        {
            SelectObjectsRetVal hr = SelectObjectsRetVal.NORMAL;
            // SelectObjects writes its outcome into hr, and the switch below decides from it
            // whether the handles are usable.
            AcadHandlesList idsList = ACADUtils.SelectObjects(userPrompt, ref hr);
            switch (hr)
            {
                case SelectObjectsRetVal.NORMAL:
                    // The first handle that passes every check is returned at once. A failing
                    // handle shows an error box and the loop moves on to the next. If no handle
                    // passes, control falls through to return null.
                    foreach (string handle in idsList.GetHandlesList())
                    {
                        try
                        {
                            // Validate: BelviLix part type has to be EWAPART_SHUNT
                            string partType = magiComUtils.GetPartAttribute<string>(handle, "/part/type/define");
                            // Thrown exceptions here and below land in the catch, which combines
                            // ErrorShuntSelection with this message.
                            if (partType != "EWAPART_SHUNT")
                                throw new Exception("Selected object is not a shunt unit.");

                            // Read metadata from XRECORD data first
                            string shuntAsXml = XDataUtils.GetXrecord(handle, CustomerData.XRecordApplicationName,
                                "shuntAsXML");
                            if (string.IsNullOrEmpty(shuntAsXml))
                                throw new Exception("Unable to access shunt metadata.");

                            Models.Shunt.Shunt shunt = 
                                XmlSerializeUtils.DeserializeObject<Models.Shunt.Shunt>(shuntAsXml);

                            // Then read system ids from BelviLix metadata. Note! Requires BelviLix connection.
                            shunt.Handle = handle;
                            shunt.PrimCircuit.SystemId1 = magiComUtils.GetPartAttribute<string>(handle, "/part/system/id");
                            // Reassigning idsList does not change the foreach above, because the
                            // foreach expression was evaluated once when the loop started.
                            idsList = MagiComUtils.GetMagiComUtilsInstance().GetPackagePartList(handle);
                            if (idsList.Any())
                            {
                                // The secondary circuit's system id is read from the second entry
                                // of the package part list. The primary id comes from the selected
                                // part itself.
                                shunt.SecCircuit.SystemId1 = 
                                    magiComUtils.GetPartAttribute<string>(idsList.GetHandlesList()[1],
                                        "/part/system/id");
                            }
                            else
                            {
                                // An empty package list is reported with only the generic
                                // exception message after ErrorShuntSelection.
                                throw new Exception();
                            }

                            Logger.Log($"Selected: {shunt.Handle}");
                            return shunt;
                        }
                        catch (Exception e)
                        {
                            string message = $"{MessageRes.ErrorShuntSelection}{Environment.NewLine}{e.Message}";
                            MessageBox.Show(message, CustomerData.ApplicationNameAndVersion, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            Logger.Log($"ERROR: {message}");
                        }
                    }

                    break;
                // A handle error or a cancelled selection ends with null and no message box.
                case SelectObjectsRetVal.HandleError:
                case SelectObjectsRetVal.SelectCancelled:
                    break;
                default:
                    break;
            }

            return null;
        }

        protected Shunts ShuntsSelection(string userPrompt)
        {
            var shunts = new Shunts();
            var shunt = new Models.Shunt.Shunt();
            // The seed shunt is non-null only so that the loop runs at least once. The loop stops
            // when ShuntSelection returns null, either on cancel or when no picked handle
            // validated.
            while (shunt != null)
            {
                shunt = ShuntSelection(userPrompt);
                // Duplicates are matched by Handle. For example, picking A, B, A and then
                // cancelling yields A and B.
                if (shunt != null && !shunts.Any(sh => sh.Handle.Equals(shunt.Handle))) shunts.Add(shunt);
            }

            return shunts;
        }

        // Check if BelviLix is connected and open project / model exists
        private bool InitializeApp(bool checkBelviLix = true)
        {
            try
            {
                // Exceptions thrown by the check itself are caught below as well and shown the
                // same way as a failed check.
                if (checkBelviLix && !MagiComUtils.GetMagiComUtilsInstance().IsBelviLixAndProjectLoaded(20220000, true))
                {
                    const string message =
                        "Correct BelviLix version and open project is required for this operation. " +
                        "Two latest BelviLix versions supported.";
                    throw new Exception(message);
                }

                return true;
            }
            catch (Exception e)
            {
                // The null-conditional lets the error box still appear, with a null caption, when
                // CustomerData is null.
                MessageBox.Show(e.Message, CustomerData?.ApplicationNameAndVersion, MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            return false;
        }

        // Update PlatformSettings every time a document is activated
        private void DocumentActivated(object sender, DocumentCollectionEventArgs args)
        {
            // Activations with no document leave the current PlatformSettings unchanged.
            if (args.Document != null)
                PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
        }
    }
}
