/*
 * Imports, validates and updates air handling units, and records usage statistics for the product
 * operations. ReadMahFile unpacks a chosen .mah zip archive into the application temp folder and
 * builds an AhuProject from its XML entry. CommandUpdateAhuPost checks that the existing and
 * incoming projects hold the same number of units, then either routes two-unit projects to
 * CommandUpdateAhuPostTwoUnits or updates a single unit itself. Both update paths first try an
 * automatic component update and fall back to the subclass-supplied OpenUpdateDialog when the
 * units differ or MapComponentsToAhu reports leftovers. CreateMcDatabaseComponentList turns
 * database-backed child components into AirDevice objects and detaches them from the unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Ventilation;
using static BelviLix.Plugins.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using AirDevice = BelviLix.Plugins.Models.Ventilation.AirDevice;
using Action = BelviLix.Plugins.Statistics.Action;
using ExtensionMethods = BelviLix.Plugins.Extensions.ExtensionMethods;
using BelviLix.Plugins.Services;
using QPReader;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Application.AHU
{
    /// <summary>
    /// Subclasses supply the insert, view and dialog commands, and may override MapComponentsToAhu.
    /// The import, validation, update and statistics flow shared by those subclasses lives here.
    /// </summary>
    public abstract class AhuPluginApplication : BasePluginApplication
    {
        /// <summary>
        /// Static, so one connector is shared by every instance. When it is null,
        /// CreateMcDatabaseComponentList leaves SourceDatabaseStream unset and fetches nothing from
        /// the cloud.
        /// </summary>
        public static WebConnectorModule ConnectorModule;

        protected static AhuService AhuService;

        public AhuPluginApplication(string pluginName) : base(pluginName)
        {
        }

        public abstract AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData, bool separateInletAndOutlet);

        public virtual AhuProject CommandImportAhu(CustomerData customerData, List<System.Type> knownTypes)
        {
            // The base import only shows the file dialog and unpacks the archive. Because the
            // method is virtual, a subclass may replace this behaviour.
            return ReadMahFile(customerData, knownTypes);
        }

        public abstract void CommandViewAhu(CustomerData customerData);

        /// <summary>
        /// A true result is what lets the two-unit update cross-link the related AHU ids. The
        /// single-unit path ignores the result.
        /// </summary>
        public abstract bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, CustomerData customerData);

        public AhuProject ReadMahFile(CustomerData customerData, List<System.Type> knownTypes)
        {
            AhuProject project = null;
            OpenFileDialog ofd = new OpenFileDialog();

            string extractFolder;
            // Holds the path of the last .xml entry found in any selected archive. If no entry
            // ends in .xml, ConvertXmlToProject receives an empty string.
            string fileForReader = String.Empty;
            string fileName;
            ofd.Filter = "BelviLix Ahu File (*.mah)|*.mah";
            // ShowDialog returns a nullable bool, so only an explicit false cancels the import. In
            // that case null is returned rather than an exception thrown.
            if (ofd.ShowDialog() == false)
                return null;

            // Every archive is extracted into this one temp folder, so entries with the same
            // relative name overwrite each other.
            extractFolder = CustomerData.GetApplicationTempFilePath("");
            foreach (string fileInDialog in ofd.FileNames)
            {
                if (File.Exists(fileInDialog))
                {
                    using (ZipArchive zip = ZipFile.Open(fileInDialog, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in zip.Entries)
                        {
                            // Entries whose resolved path would leave the extract folder are
                            // skipped. For example, with a folder of C:\tmp\ an entry named
                            // ..\x.xml resolves to C:\x.xml, fails the prefix test and is never
                            // written.
                            if (!IsInsideFolder(extractFolder, Path.Combine(extractFolder, entry.FullName)))
                                continue;
                            // Directory entries are skipped; subfolders are created before extraction.
                            if (string.IsNullOrEmpty(entry.Name))
                                continue;
                            if (entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                                fileForReader = Path.Combine(extractFolder, entry.FullName);
                            fileName = Path.Combine(extractFolder, entry.FullName);
                            // Creates any intermediate folders an entry path needs. Because it
                            // does nothing for a folder that already exists, nested entries
                            // extract cleanly.
                            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                            // The overwrite flag is true, so files left in the temp folder by an
                            // earlier import are replaced instead of causing an IOException.
                            entry.ExtractToFile(fileName, true);
                        }

                    }
                }
            }

            project = AhuProject.ConvertXmlToProject(fileForReader, null, knownTypes, customerData);
            // A null project, a null unit list and an empty unit list are all treated as a failed
            // import.
            if (project == null || project.Ahus == null || project.Ahus.Count == 0)
            {
                throw new Exception("Selected file didn't contain any air handling unit.");
            }
            return project;
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty base folder falls back to the current directory. Both paths are normalised
            // through GetFullPath before they are compared.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // A trailing separator is appended so a sibling folder sharing the prefix does not
            // pass. Without it, C:\tmpOther\a.xml would start with C:\tmp; with it, the test uses
            // C:\tmp\ and rejects that path.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // The comparison ignores case, in line with Windows path semantics.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public bool InstallProduct(PluginAhu product)
        {
            // A statistic is recorded only when Install succeeds. Its kind comes from the
            // product's current UpdateAction through UpdateStatistics.
            bool result = product.Install();

            if (result)
            {
                UpdateStatistics(product);
            }

            return result;
        }

        /**
         * Update process for an air handling unit with two separate units
         */

        public void CommandUpdateAhuPostTwoUnits(AhuProject projectIn, AhuProject projectOut, CustomerData customerData)
        {
            List<PluginAhu> originalAhus = projectIn.Ahus;
            List<PluginAhu> newAhus = projectOut.Ahus;
            // Every child of both projects is marked Replace before any comparison. Components
            // default to replacement unless a later step such as AutoUpdateComponents changes
            // them.
            foreach (PluginAhu orig in projectOut.Ahus)
            {
                orig.Childs.ForEach(child => child.UpdateAction = UpdateActions.Replace);
            }
            foreach (PluginAhu newA in projectIn.Ahus)
            {
                newA.Childs.ForEach(child => child.UpdateAction = UpdateActions.Replace);
            }
            PluginAhu originalSupplyAndOutdoor = null;
            PluginAhu originalExtractAndExhaust = null;
            PluginAhu newSupplyAndOutdoor = null;
            PluginAhu newExtractAndExhaust = null;

            // find supply and outdoor units / extract and exhaust units
            foreach (PluginAhu siu in projectIn.Ahus)
            {
                // A pair is the first incoming unit that has any connection sharing the system
                // type of the existing unit's first connection. If no pair is found for any
                // existing unit, the whole update is cancelled.
                PluginAhu pair = FindPairBySystemType(siu, projectOut.Ahus);
                if (pair == null)
                {
                    MessageBox.Show("Update operation cancelled. No matching air handling unit was found for " + siu.Name + ".", customerData.GetApplicationNameVersion());
                    return;
                }
                // Each existing unit is classified by its first connection alone: supply or
                // outdoor marks the supply side, and anything else marks the extract side.
                if (siu.Connections[0].SystemType == "supply" || siu.Connections[0].SystemType == "outdoor")
                {
                    originalSupplyAndOutdoor = siu;
                    newSupplyAndOutdoor = pair;
                }
                else
                {
                    originalExtractAndExhaust = siu;
                    newExtractAndExhaust = pair;
                }
            }

            // The dialog receives the existing units in a fixed order, supply side first and
            // extract side second.
            List<PluginAhu> referenceList = new List<PluginAhu>();
            referenceList.Add(originalSupplyAndOutdoor);
            referenceList.Add(originalExtractAndExhaust);

            bool openDialog = false;
            // A mismatch on either side is enough to send both sides through the dialog path.
            if (!newSupplyAndOutdoor.Compare(originalSupplyAndOutdoor))
            {
                openDialog = true;
            }
            if (!newExtractAndExhaust.Compare(originalExtractAndExhaust))
            {
                openDialog = true;
            }

            if (openDialog)
            {

                /**
                * Show convert dialogs
                */
                newSupplyAndOutdoor.UpdateStaticData(originalSupplyAndOutdoor);
                newExtractAndExhaust.UpdateStaticData(originalExtractAndExhaust);

                // copy systems so that replace dialog can visualize the systems

                if (newSupplyAndOutdoor.CopyConnectionSystems(originalSupplyAndOutdoor))
                {
                    originalSupplyAndOutdoor.PreReplace(newSupplyAndOutdoor);
                }
                else
                {
                    newSupplyAndOutdoor.UpdateAction = UpdateActions.Replace;
                }
                if (newExtractAndExhaust.CopyConnectionSystems(originalExtractAndExhaust))
                {
                    originalExtractAndExhaust.PreReplace(newExtractAndExhaust);
                }
                else
                {
                    newExtractAndExhaust.UpdateAction = UpdateActions.Replace;
                }
                // The related-id link is set only if the dialog reports success. A cancelled
                // dialog leaves the two new units unlinked.
                if (OpenUpdateDialog(referenceList, projectOut, customerData))
                {
                    // The Ahus get relation Id after dialog is closed
                    newSupplyAndOutdoor.SetRelatedAhuId(newExtractAndExhaust);
                    newExtractAndExhaust.SetRelatedAhuId(newSupplyAndOutdoor);
                }
            }
            else
            {

                // The units compared as equal, so static data is carried over and components are
                // merged automatically before any dialog is considered.
                newSupplyAndOutdoor.UpdateStaticData(originalSupplyAndOutdoor);
                newExtractAndExhaust.UpdateStaticData(originalExtractAndExhaust);

                // at this point we know the values are equal
                // Force dialog if the component selection is different

                originalSupplyAndOutdoor.UpdateData(newSupplyAndOutdoor);
                // Automatically update as many components as possible
                // If some are left open the dialog is shown
                originalSupplyAndOutdoor.AutoUpdateComponents(newSupplyAndOutdoor);
                newSupplyAndOutdoor.CopyConnectionSystems(originalSupplyAndOutdoor);

                originalExtractAndExhaust.UpdateData(newExtractAndExhaust);
                originalExtractAndExhaust.AutoUpdateComponents(newExtractAndExhaust);
                newExtractAndExhaust.CopyConnectionSystems(originalExtractAndExhaust);

                bool forceDialog = MapComponentsToAhu(originalSupplyAndOutdoor, newSupplyAndOutdoor);
                // The non-short-circuit |= makes the extract side still run through
                // MapComponentsToAhu even when the supply side already forces the dialog.
                forceDialog |= MapComponentsToAhu(originalExtractAndExhaust, newExtractAndExhaust);

                // Not identical
                // force a dialog if any owned component needs convert
                if (forceDialog)
                {
                    OpenUpdateDialog(referenceList, projectOut, customerData);
                    return;
                }
                else
                {
                    // Reached only when both sides mapped fully. This path shows the success
                    // message without recording statistics.
                    MessageBox.Show("Update successful for following air handling units: \r\n" + (originalSupplyAndOutdoor.Name + "\r\n" + originalExtractAndExhaust.Name), customerData.GetApplicationNameVersion());
                }
            }
        }

        public virtual bool ValidateAhu(AhuProject project, CustomerData customerData, bool useBelviLixParam = false)
        {
            bool success = true;
            // Only the first unit of the project is validated. Airflows are read as doubles in l/s
            // from the unit's properties.
            PluginAhu ahu = project.Ahus[0];
            double supplyAirFlow = 0.0;
            double extractAirFlow = 0.0;
            double outdoorAirFlow = 0.0;
            double exhaustAirFlow = 0.0;
            string message = string.Empty;

            supplyAirFlow = ahu.Properties.GetPropertyValue<double>("AirFlowSupply_ls");
            extractAirFlow = ahu.Properties.GetPropertyValue<double>("AirFlowExtract_ls");
            outdoorAirFlow = ahu.Properties.GetPropertyValue<double>("AirFlowOutdoor_ls");
            exhaustAirFlow = ahu.Properties.GetPropertyValue<double>("AirFlowExhaust_ls");
            if (useBelviLixParam)
            {
                // With the parameter check on, a zero value in any of the four airflows means the
                // unit has not been calculated. Math.Abs allows only exactly zero through the <= 0
                // test.
                if (Math.Abs(supplyAirFlow) <= 0 || Math.Abs(extractAirFlow) <= 0 || Math.Abs(outdoorAirFlow) <= 0 || Math.Abs(exhaustAirFlow) <= 0)
                {
                    success = false;
                    message += "The air handling unit must be first calculated with BelviLix." + Environment.NewLine;
                    message += Environment.NewLine;
                }
            }

            // Supply must match outdoor within a tolerance of 1.0. Under that tolerance, 100.0
            // against 100.8 passes, while 100.0 against 102.0 fails and lists the duct connections
            // that are not plugs, with their flows.
            if (!supplyAirFlow.IsApproximatelyEqualTo(outdoorAirFlow, 1.0))
            {
                success = false;
                message += "The sum of the supply and outdoor system airflows must be the same." + Environment.NewLine;
                message += Environment.NewLine;

                var supply = ahu.GetSupplyAndOutdoorConnections()
                    .Where(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug());

                foreach (var connection in supply)
                {
                    message += $"{"System:"} {connection.Name} - {"Airflow:"} {connection.Qv_ls:F} {"l/s"}{Environment.NewLine}";
                }

                message += Environment.NewLine;
            }

            if (!extractAirFlow.IsApproximatelyEqualTo(exhaustAirFlow, 1.0))
            {
                success = false;
                message += "The sum of the extract and exhaust system airflows must be the same." + Environment.NewLine;
                message += Environment.NewLine;

                var extract = ahu.GetExhaustAndExtractConnections()
                    .Where(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug());
                foreach (var connection in extract)
                {
                    message += $"{"System:"} {connection.Name} - {"Airflow:"} {connection.Qv_ls:F} {"l/s"}{Environment.NewLine}";
                }
                message += Environment.NewLine;
            }

            // This closing sentence is always appended, but the message is shown only when some
            // check has failed.
            message += "The air handling unit can not be updated before the airflows are fixed.";

            if (!success)
            {
                MessageBox.Show(message, customerData.GetApplicationNameVersion(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return success;
        }

        public void CommandUpdateAhuPost(AhuProject projectIn, AhuProject projectOut, CustomerData customerData)
        {
            // Fewer existing units than incoming ones means a single unit would be updated with a
            // split unit. The opposite check below rejects the reverse case.
            if (projectIn.Ahus.Count < projectOut.Ahus.Count)
            {
                MessageBox.Show("Update operation cancelled. Existing air handling unit can't be updated with unit that has separate extract and supply unit. \r\n Start new insert operation instead.", customerData.GetApplicationNameVersion());
                return;
            }
            if (projectIn.Ahus.Count > projectOut.Ahus.Count)
            {
                MessageBox.Show("Update operation cancelled. Existing air handling unit can be updated only with air handling unit that has separate extract and supply unit. \r\n Start new insert operation instead.", customerData.GetApplicationNameVersion());
                return;
            }

            // At this point both projects hold the same count, so a count of 2 in one means 2 in
            // both.
            if (projectIn.Ahus.Count == 2)
            {
                CommandUpdateAhuPostTwoUnits(projectIn, projectOut, customerData);
                return;
            }
            // From here on the single-unit path mirrors the two-unit flow: children are marked
            // Replace, then compared, then either sent to the dialog or merged automatically.
            PluginAhu singleIn = projectIn.Ahus[0];
            PluginAhu singleOut = projectOut.Ahus[0];
            singleOut.Childs.ForEach(child => child.UpdateAction = UpdateActions.Replace);
            singleIn.Childs.ForEach(child => child.UpdateAction = UpdateActions.Replace);
            List<PluginAhu> referenceList = new List<PluginAhu>();
            referenceList.Add(projectIn.Ahus[0]);

            // A unit count other than one, or a Compare mismatch, sends the update through the
            // replace preparation and the dialog.
            if (projectOut.Ahus.Count != 1 || !singleOut.Compare(singleIn))
            {
                singleOut.UpdateStaticData(singleIn);

                if (singleOut.CopyConnectionSystems(singleIn))
                {
                    singleIn.PreReplace(singleOut);
                }
                else
                {
                    singleOut.UpdateAction = UpdateActions.Replace;
                }
                OpenUpdateDialog(referenceList, projectOut, customerData);
            }
            else
            {
                // Static data flows from the existing unit into the incoming one, as in the branch
                // above.
                singleOut.UpdateStaticData(singleIn);

                // at this point we know the values are equal
                // Force dialog if the component selection is different

                singleIn.UpdateData(singleOut);
                // Automatically update as many components as possible
                // If some are left open the dialog is shown
                singleIn.AutoUpdateComponents(singleOut);
                singleOut.CopyConnectionSystems(singleIn);
                // A true result means some components could not be mapped automatically, so the
                // user resolves them in the dialog.
                bool forceDialog = MapComponentsToAhu(singleIn, singleOut);
                if (forceDialog)
                {
                    OpenUpdateDialog(referenceList, projectOut, customerData);
                }
                else
                {
                    // Statistics cover the unit and each of its children, each one keyed by its
                    // own UpdateAction.
                    HandleUpdateStatistics(singleOut);
                    MessageBox.Show(singleIn.Name + " succesfully updated.", customerData.GetApplicationNameVersion());
                }
            }

        }
        protected void HandleUpdateStatistics(PluginAhu ahu)
        {
            UpdateStatistics(ahu);
            foreach (PluginAhu component in ahu.Childs)
            {
                UpdateStatistics(component);
            }
        }
        protected void UpdateStatistics(PluginAhu product)
        {
            // Each UpdateActions value maps onto the Action of the same name. Any other value
            // records nothing.
            switch (product.UpdateAction)
            {
                case UpdateActions.Create:
                    AddStatistics(this, Action.Create, product.ProductCode, product.ProductCode, product.StatisticsProductClass(), product.StatisticsCustomClass());
                    break;
                case UpdateActions.Update:
                    AddStatistics(this, Action.Update, product.ProductCode, product.ProductCode, product.StatisticsProductClass(), product.StatisticsCustomClass());
                    break;
                case UpdateActions.Replace:
                    AddStatistics(this, Action.Replace, product.ProductCode, product.ProductCode, product.StatisticsProductClass(), product.StatisticsCustomClass());
                    break;
                case UpdateActions.Delete:
                    AddStatistics(this, Action.Delete, product.ProductCode, product.ProductCode, product.StatisticsProductClass(), product.StatisticsCustomClass());
                    break;
            }
        }

        /// <summary>
        /// The base implementation never forces the dialog. Subclasses that map components
        /// themselves override it.
        /// </summary>
        protected virtual bool MapComponentsToAhu(PluginAhu selectedAhu, PluginAhu newAhu)
        {
            return false;
        }

        protected PluginAhu FindPairBySystemType(PluginAhu originalAhu, List<PluginAhu> newAhus)
        {
            foreach (PluginAhu newAhu in newAhus)
            {
                // Matching uses only the system type of the original's first connection. The order
                // of newAhus decides which unit wins when more than one matches.
                AhuConnection pair = newAhu.Connections.Find(conn => conn.SystemType == originalAhu.Connections[0].SystemType);
                if (pair != null)
                    return newAhu;
            }
            return null;
        }

        protected AhuProject CreateAhuProject(CustomerData customerData)
        {
            // Creates a project holding one empty unit bound to the customer data, ready for a
            // subclass to fill in.
            AhuProject project = new AhuProject();
            PluginAhu ahu = new PluginAhu();
            ahu.CustomerData = customerData;
            project.Ahus.Add(ahu);
            return project;
        }

        /**
        * Create a list of air components that exists in BelviLix database.
        * This means that the property dbId has a non empty value.
        */
        protected List<AirDevice> CreateMcDatabaseComponentList(PluginAhu magiAhu)
        {
            // Only children with a non-empty McDbId are converted. The converted children are
            // collected here and removed from the unit once the loop ends, because removing them
            // inside the foreach would invalidate the enumerator.
            List<AirDevice> devices = new List<AirDevice>();
            List<PluginAhu> removeComponents = new List<PluginAhu>();
            foreach (PluginAhu comp in magiAhu.Childs)
            {
                if (!string.IsNullOrEmpty(comp.McDbId))
                {
                    AirDevice device = null;
                    // The class name chooses the device subclass. Only dFanType gets a FanVariant,
                    // which the fan system mapping below casts to.
                    switch (comp.ClassName)
                    {
                        case "dSupplyType":
                        case "dExtractType":
                        case "dOutdoorType":
                        case "dExhaustType":
                            device = new AirDevice();
                            device.Variants = new List<AirDeviceVariant>();
                            device.Variants.Add(new AirDeviceVariant() { ID = comp.McDbVariantId, Class = comp.ClassName, Manufacturer = comp.Manufacturer});
                            break;
                        case "dFlowDamperType":
                            device = new FlowDamper();
                            device.Variants = new List<AirDeviceVariant>();
                            device.Variants.Add(new AirDeviceVariant() { ID = comp.McDbVariantId, Class = comp.ClassName, Manufacturer = comp.Manufacturer});
                            break;
                        case "dFireDamperType":
                            device = new FireDamper();
                            device.Variants = new List<AirDeviceVariant>();
                            device.Variants.Add(new AirDeviceVariant() { ID = comp.McDbVariantId, Class = comp.ClassName, Manufacturer = comp.Manufacturer });
                            break;
                        case "dSilencerType":
                            device = new Silencer();
                            device.Variants = new List<AirDeviceVariant>();
                            device.Variants.Add(new AirDeviceVariant() { ID = comp.McDbVariantId, Class = comp.ClassName, Manufacturer = comp.Manufacturer });
                            break;
                        case "dFanType":
                            device = new Fan();
                            device.Variants = new List<AirDeviceVariant>();
                            device.Variants.Add(new FanVariant() { ID = comp.McDbVariantId, Class = comp.ClassName, Manufacturer = comp.Manufacturer });
                            break;
                        default:
                            device = new AirDevice();
                            device.Variants = new List<AirDeviceVariant>();
                            device.Variants.Add(new AirDeviceVariant() { ID = comp.McDbVariantId, Class = comp.ClassName, Manufacturer = comp.Manufacturer });
                            break;
                    }
                    device.Class = comp.ClassName;
                    device.ID = comp.McDbId;
                    device.Manufacturer = comp.Manufacturer;
                    device.DatabaseExistent = true;
                    // The single variant is marked as selected with the string "1", and both the
                    // device and its variant get one product code for area ALL.
                    device.Variants[0].Selected = "1";
                    device.ProductCodes = new List<ProductCode>();
                    device.ProductCodes.Add(new ProductCode() { Area = "ALL", Value = comp.Name });
                    device.Variants[0].ProductCodes = new List<ProductCode>();
                    device.Variants[0].ProductCodes.Add(new ProductCode() { Area = "ALL", Value = comp.VariantName });
                    device.Variants[0].AirFlow = (float)comp.Airflow;
                    if (ConnectorModule != null)
                    {
                        // The stored client key is decrypted with the customer crypto key before
                        // the cloud stream is requested. The stream is fetched only when a
                        // connector module is set.
                        string cloudClientKey = TextCryptor.Decrypt(comp.CloudClientKey, CustomerData.CloudClientCryptoKey);
                        device.SourceDatabaseStream = ConnectorModule.GetDatabaseProductStreamBelviLixCloud(device, comp.CloudClientId, cloudClientKey, comp.CloudClientGuid);
                    }
                    if (device is Fan)
                    {
                        // The fan's device type is read from the product database stream. That
                        // type decides which component system ids fill the variant's first and
                        // second system slots.
                        ReadDeviceTypeForDatabaseProduct(device);
                        FanVariant v = (FanVariant)device.Variants[0];
                        switch (device.DeviceType)
                        {
                            case "FAN_EXH":
                                // A system id of "-1" is stored as an empty string. The same
                                // substitution is used for every system id assignment below.
                                v.SystemId = comp.ComponentSystemIDs["extract"] == "-1" ? "" : comp.ComponentSystemIDs["extract"];
                                v.SecondSystemId = comp.ComponentSystemIDs["exhaust"] == "-1" ? "" : comp.ComponentSystemIDs["exhaust"];
                                break;
                            case "FAN_SUP":
                                v.SystemId = comp.ComponentSystemIDs["supply"] == "-1" ? "" : comp.ComponentSystemIDs["supply"];
                                v.SecondSystemId = comp.ComponentSystemIDs["outdoor"] == "-1" ? "" : comp.ComponentSystemIDs["outdoor"];
                                break;
                            case "DUCTFAN":
                                break;
                            case "ROOFFAN":
                                v.SystemId = comp.ComponentSystemIDs["extract"] == "-1" ? "" : comp.ComponentSystemIDs["extract"];
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Non-fan devices take the system id that matches their terminal class.
                        // Every other class falls back to the component's own SystemID.
                        switch (device.Class)
                        {
                            case "dExtractType":
                                device.Variants[0].SystemId = comp.ComponentSystemIDs["extract"] == "-1" ? "" : comp.ComponentSystemIDs["extract"];
                                break;
                            case "dExhaustType":
                                device.Variants[0].SystemId = comp.ComponentSystemIDs["exhaust"] == "-1" ? "" : comp.ComponentSystemIDs["exhaust"];
                                break;
                            case "dSupplyType":
                                device.Variants[0].SystemId = comp.ComponentSystemIDs["supply"] == "-1" ? "" : comp.ComponentSystemIDs["supply"];
                                break;
                            case "dOutdoorType":
                                device.Variants[0].SystemId = comp.ComponentSystemIDs["outdoor"] == "-1" ? "" : comp.ComponentSystemIDs["outdoor"];
                                break;
                            default:
                                device.Variants[0].SystemId = comp.SystemID == "-1" ? "" : comp.SystemID;
                                break;
                        }
                    }
                    devices.Add(device);
                    removeComponents.Add(comp);
                }
            }
            // Detaching the converted children means they remain only in the returned device list.
            removeComponents.ForEach(comp => magiAhu.Childs.Remove(comp));
            return devices;
        }

        private bool ReadDeviceTypeForDatabaseProduct(AirDevice device)
        {
            QPDManager qp = new QPDManager();
            qp.OpenDb(device.SourceDatabaseStream);
            // A class number of 0 skips the lookup entirely, and the method reports success
            // without setting DeviceType.
            uint classNumber = QPDManager.MagiQpdClassId(device.Class);
            if (classNumber != 0)
            {
                // When the record is missing, the database is closed before returning false.
                if (!qp.FetchEqualRec(classNumber, device.ID))
                {
                    MessageBox.Show("Can not find device in product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                    qp.CloseDatabase();
                    return false;
                }
                // The device type is read from a fixed string attribute of the fetched record
                // before the database is closed.
                device.DeviceType = qp.GetStringAttribute(1517);
                if (!qp.CloseDatabase())
                {
                    MessageBox.Show("Can not close product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                    return false;
                }
            }
            return true;
        }
    }
}
