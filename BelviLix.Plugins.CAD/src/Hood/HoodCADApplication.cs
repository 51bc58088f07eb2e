/*
 * Connects the hood plugin to the CAD host. The constructor installs the CAD hood service and
 * reads the platform settings, which are read again each time a document is activated.
 * CommandInsert first checks the BelviLix version and the open project. It then fills any system
 * lists not passed in from the project and requires a real extract system before handing all four
 * lists to the base insert. Failures of the check are shown to the user and end the command
 * instead of propagating.
 */
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using BelviLix.Plugins.Application.Hood;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.MagiCOM;
using static BelviLix.Plugins.Models.CustomerData;
using static BelviLix.Plugins.Utils;
using BelviLix.Plugins.CAD.ACAD;
using System;
using System.Windows;

namespace BelviLix.Plugins.CAD.Hood
{
    public class HoodCADApplication : HoodApplication
    {
        public HoodCADApplication(string pluginName)
            : base(pluginName)
        {
            // The service is set through the base type's name, so it is shared by every hood
            // application, not just this instance.
            HoodApplication.HoodService = new HoodCADService();
            PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            // Re-reading settings on activation keeps them matched to the drawing the user has
            // switched to.
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(this.DocumentActivated);
        }

        /// <summary>
        /// System lists that are passed in are used as given; null lists are filled from the
        /// project with a dummy entry first.
        /// </summary>
        public override void CommandInsert(List<BelviLixProjectSystem> supplySystems = null, List<BelviLixProjectSystem> extractSystems = null, List<BelviLixProjectSystem> drainageSystems = null, List<BelviLixProjectSystem> waterSystems = null)
        {
            // A failed check has already shown its error box, so the command simply ends here.
            if (!InitializeApp()) return;

            if (supplySystems == null)
            {
                // The dummy is added ahead of the project systems, so the list is never empty; the
                // checks below rely on its ID being "-1".
                supplySystems = new List<BelviLixProjectSystem> { BelviLixProjectSystem.DummySystem() };
                supplySystems.AddRange(CADSystemsService.GetVentilationSupplySystems());
            }

            if (extractSystems == null)
            {
                extractSystems = new List<BelviLixProjectSystem> { BelviLixProjectSystem.DummySystem() };
                extractSystems.AddRange(CADSystemsService.GetVentilationExtractSystems());
            }

            if (drainageSystems == null)
            {
                drainageSystems = new List<BelviLixProjectSystem> { BelviLixProjectSystem.DummySystem() };
                drainageSystems.AddRange(CADSystemsService.GetDrainageSystems());
            }

            if (waterSystems == null)
            {
                waterSystems = new List<BelviLixProjectSystem> { BelviLixProjectSystem.DummySystem() };
                waterSystems.AddRange(CADSystemsService.GetWaterSystems());
            }

            // The same caption is used for both the blocking and the warning message below.
            var caption = CustomerData.ApplicationNameAndVersion;

            // Insert needs at least one real extract system; a list holding only dummies stops the
            // command.
            if (!extractSystems.Any() || extractSystems.All(sys => sys.ID.Equals("-1")))
            {
                string missingExtractSystemMessage = "BelviLix project does not contain the needed extract system(s) for hood insert operation.";
                missingExtractSystemMessage += Environment.NewLine + Environment.NewLine + "Add the needed system(s) to BelviLix project and try again.";
                MessageBox.Show(missingExtractSystemMessage, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A missing supply system only warns; insert goes on and only extract-only hoods can
            // be used.
            if (!supplySystems.Any() || supplySystems.All(sys => sys.ID.Equals("-1")))
                MessageBox.Show("BelviLix project does not contain the supply system(s) for hood insert operation. It's possible to insert only extract type hoods.", caption, MessageBoxButton.OK, MessageBoxImage.Information);

            // Lists built above still hold the dummy at index 0, for example a project with no
            // water systems passes a one-item list with ID "-1".
            base.CommandInsert(supplySystems, extractSystems, drainageSystems, waterSystems);
        }

        /// <summary>
        /// Passing false skips the check and returns true at once; the only call here uses the
        /// default of true.
        /// </summary>
        private bool InitializeApp(bool checkBelviLix = true)
        {
            try
            {
                // The number is the minimum version passed to the BelviLix check.
                if (checkBelviLix && !MagiComUtils.GetMagiComUtilsInstance().IsBelviLixAndProjectLoaded(20220000, true))
                {
                    var error = "Correct BelviLix version and open project is required for this operation. Two latest BelviLix versions supported.";
                    // Throwing sends this message through the same catch that handles an exception
                    // from the check call itself, so both cases end with an error box and false.
                    throw new Exception(error);
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CustomerData?.ApplicationNameAndVersion,
                     System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            return false;
        }
        private void DocumentActivated(object sender, DocumentCollectionEventArgs args)
        {
            // An activation event without a document leaves the current settings unchanged.
            if (args.Document != null)
                PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
        }
    }
}
