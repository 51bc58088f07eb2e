/*
 * Inserts products into the active BricsCAD drawing by issuing commands. A generic product goes
 * through one Editor.Command call, after its dialog defaults are pushed to McDialogControl and
 * MagiComUtils. Air devices are routed by their Class string to helpers that queue a command name
 * and then its prompt answers one line at a time through SendStringToExecute. The order of each
 * helper's calls is therefore the order in which the command receives its answers.
 */
using System;
using System.Globalization;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using BelviLix.Plugins.McCadClient.Dialogs;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.MagiCOM;

namespace BelviLix.Plugins.McCadClient.CLI
{
    public static class AcadCommand
    {
        public static void BelviLixInstallProduct(DBCommon productModel, bool variantInsert)
        {
            // update the default values in pop-up
            McDialogControl.SetDialogDefaultValues(productModel);
            // Defaults are set before the command is issued, and the control list is cleared only
            // after Editor.Command returns, so the controls stay filled for the whole call.
            MagiComUtils.GetMagiComUtilsInstance().SetDialogDefaultValues(productModel.Class, McDialogControl.Get());
            // Stays empty unless a variant is requested for an AirDevice or a Pump; any other type
            // with variantInsert true passes an empty string as the last argument.
            string variantId = string.Empty;
            if (variantInsert)
            {
                if (productModel is AirDevice)
                {
                    variantId = (productModel as AirDevice).GetSelectedVariantId();
                }
                else if (productModel is Pump)
                {
                    variantId = (productModel as Pump).GetSelectedVariantId();
                }
            }

            // Each argument after the command name is passed as one prompt answer; with
            // variantInsert the last answer is the selected variant id, otherwise it is the
            // product ID.
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Command(
                "-MAGIINSPROD",
                productModel.QpdTempFileName,
                productModel.Class,
                variantInsert ? variantId : productModel.ID);

            McDialogControl.DialogUserControls.Clear();
        }

        /// <summary>
        /// Matches Class exactly and case-sensitively; a Class that fits none of the six cases
        /// installs nothing and raises no error.
        /// </summary>
        public static void BelviLixInstallAirDevice(AirDevice airDevice)
        {
            switch (airDevice.Class)
            {
                case "dOutdoorType":
                    BelviLixInstallOutdoorTerminalDevice(airDevice);
                    break;
                case "dSupplyType":
                    BelviLixInstallSupplyTerminalDevice(airDevice);
                    break;
                case "dExtractType":
                    BelviLixInstallExtractTerminalDevice(airDevice);
                    break;
                case "dExhaustType":
                    BelviLixInstallExhaustTerminalDevice(airDevice);
                    break;
                case "dOtherComponentType":
                    BelviLixInstallOtherDuctComponent(airDevice);
                    break;
                case "dFanType":
                    BelviLixInstallFan(airDevice);
                    break;
            }
        }

        public static void MagiInstallRadiator()
        {
            // Sends the command name alone, with no answers, through Editor.Command rather than
            // the queued Execute path.
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Command("MAGIRAD2");
        }

        private static void BelviLixInstallOutdoorTerminalDevice(AirDevice airDevice)
        {
            // Each Execute queues one line, so these eight calls must stay in this order to answer
            // the command's prompts; adding or dropping one shifts every later answer.
            Execute("_MAGIOUTX"); //command
            Execute(airDevice.ID); //Device Family ID
            Execute(airDevice.GetSelectedVariantUserCode()); //Variant Id
            Execute(airDevice.VariantSizeIndex.ToString()); //Size Index
            Execute(InstallationDefToInstallationMode(airDevice.InstallationDefinition)); //Installation Mode
            Execute(0.ToString()); //Elevation: 0 (no elevation) or 1 (elevation)
            // Invariant culture keeps the decimal point as '.', e.g. an airflow of 12.5 is sent as
            // "12.5" even where the system culture would write "12,5".
            Execute(airDevice.GetSelectedVariant().AirFlow.ToString(CultureInfo.InvariantCulture)); //Airflow
            Execute(airDevice.GetCollarLengthFromQmodelParams().ToString()); //Collar Length
        }

        private static void BelviLixInstallSupplyTerminalDevice(AirDevice airDevice)
        {
            Execute("_MAGIDSUX"); //command
            Execute(airDevice.ID); //Device Family ID
            Execute(airDevice.GetSelectedVariantUserCode()); //Variant Id
            Execute(airDevice.VariantSizeIndex.ToString()); //Size Index
            Execute(InstallationDefToInstallationMode(airDevice.InstallationDefinition)); //Installation Mode
            Execute(0.ToString()); //Elevation: 0 (no elevation) or 1 (elevation)
            Execute(airDevice.GetSelectedVariant().AirFlow.ToString(CultureInfo.InvariantCulture)); //Airflow
            Execute(airDevice.GetCollarLengthFromQmodelParams().ToString()); //Collar Length
        }

        private static void BelviLixInstallExtractTerminalDevice(AirDevice airDevice)
        {
            Execute("_MAGIDEXX"); //command
            Execute(airDevice.ID); //Device Family ID
            Execute(airDevice.GetSelectedVariantUserCode()); //Variant Id
            Execute(airDevice.VariantSizeIndex.ToString()); //Size Index
            Execute(InstallationDefToInstallationMode(airDevice.InstallationDefinition)); //Installation Mode
            Execute(0.ToString()); //Elevation: 0 (no elevation) or 1 (elevation)
            Execute(airDevice.GetSelectedVariant().AirFlow.ToString(CultureInfo.InvariantCulture)); //Airflow
            Execute(airDevice.GetCollarLengthFromQmodelParams().ToString()); //Collar Length
        }

        private static void BelviLixInstallExhaustTerminalDevice(AirDevice airDevice)
        {
            Execute("_MAGIDETX"); //command
            Execute(airDevice.ID); //Device Family ID
            Execute(airDevice.GetSelectedVariantUserCode()); //Variant Id
            Execute(airDevice.VariantSizeIndex.ToString()); //Size Index
            Execute(InstallationDefToInstallationMode(airDevice.InstallationDefinition)); //Installation Mode
            Execute(0.ToString()); //Elevation: 0 (no elevation) or 1 (elevation)
            Execute(airDevice.GetSelectedVariant().AirFlow.ToString(CultureInfo.InvariantCulture)); //Airflow
            Execute(airDevice.GetCollarLengthFromQmodelParams().ToString()); //Collar Length
        }

        private static void BelviLixInstallOtherDuctComponent(AirDevice airDevice)
        {
            // Only the family and variant answers are sent here; no size, mode, elevation, airflow
            // or collar length follows.
            Execute("_MAGIOTHX"); //command
            Execute(airDevice.ID); //Device Family ID
            Execute(airDevice.GetSelectedVariantUserCode()); //Variant Id
        }

        private static void BelviLixInstallFan(AirDevice fan)
        {
            Execute("MAGIFANX"); //command
            Execute(fan.ID); //Device Family ID
            Execute(fan.GetSelectedVariantUserCode()); //Variant Id
            // Like the other helpers, this sequence of calls is the exact order of the command's
            // prompts.
            Execute(fan.VariantSizeIndex.ToString()); //Size Index
        }

        private static void Execute(string command, bool activate = false, bool wrapUpInactiveDoc = false, bool echo = false)
        {
            // SendStringToExecute queues the text on the active document instead of running it at
            // once, and the appended newline acts as Enter to close each answer; every caller
            // keeps the three flags at their false defaults.
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.SendStringToExecute(command + "\n", activate, wrapUpInactiveDoc, echo);
        }

        /// <summary>
        /// Looks only at the first character, case-sensitively: "Wall" gives "10", a value starting
        /// with "S" gives "30", and any other letter falls back to "0". An empty string makes
        /// Substring throw ArgumentOutOfRangeException, and null throws NullReferenceException.
        /// </summary>
        private static string InstallationDefToInstallationMode(string installationDef)
        {
            /*
             * 0 = (Ceiling installation)
             * 10 = (Wall installation)
             * 20 = (Floor installation)
             * 30 = (Arbitrary installation)
             */

            switch (installationDef.Substring(0, 1))
            {
                case "C": return 0.ToString(); //ceiling
                case "W": return 10.ToString(); //wall
                case "F": return 20.ToString(); //floor
                case "S": return 30.ToString(); //arbitrary
                default: return 0.ToString(); //ceiling
            }
        }
    }
}
