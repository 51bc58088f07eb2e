/*
 * Adapts the shared piping application to BricsCAD by creating a PipingCADService and loading
 * platform settings from MagiComUtils. The settings are re-read each time a drawing is activated.
 * Both pump commands first check that a suitable BelviLix version with an open project is present,
 * and only then hand over to the base class. A failed check shows an error box and the command
 * does nothing more. Piping systems are gathered from three CADSystemsService queries, and product
 * hyperlinks come straight from MagiComUtils.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Bricscad.ApplicationServices;
using BelviLix.Plugins.Application.Piping;
using BelviLix.Plugins.CAD.ACAD;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.MagiCOM;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.CAD.Piping
{
    public class PipingCADApplication : PipingApplication
    {
        public PipingCADApplication(string pluginName) : base(pluginName)
        {
            PipingService = new PipingCADService();
            // Platform settings are read at construction and again when a drawing becomes active.
            PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(this.DocumentActivated);
        }

        public override void CommandInsertPumpProduct()
        {
            // A false result means the user has already seen the error box, so the command just
            // returns without calling the base implementation.
            if (!InitializeApp()) return;

            base.CommandInsertPumpProduct();
        }

        public override void CommandViewPumpProduct(string userPrompt)
        {
            if (!InitializeApp()) return;

            base.CommandViewPumpProduct(userPrompt);
        }

        public override List<BelviLixProjectSystem> GetPipingSystems()
        {
            var pipingSystems = new List<BelviLixProjectSystem>();
            // Heating and cooling systems come first, then sprinkler, then water; the lists are
            // appended as returned, with no removal of duplicates.
            pipingSystems.AddRange(CADSystemsService.GetPipingHeatingAndCoolingSystems());
            pipingSystems.AddRange(CADSystemsService.GetSprinklerSystems());
            pipingSystems.AddRange(CADSystemsService.GetWaterSystems());

            return pipingSystems;
        }

        public override string GetProductHyperlink(string id)
        {
            return MagiComUtils.GetMagiComUtilsInstance().GetPartHyperlink(id);
        }

        private bool InitializeApp(bool belviLixRequired = true)
        {
            try
            {
                // Returns true when the check is waived or passes. Otherwise the exception thrown
                // below sends its message to the same error box as any exception raised by the
                // check itself, and the method returns false.
                if (!belviLixRequired || MagiComUtils.GetMagiComUtilsInstance().IsBelviLixAndProjectLoaded(20220000, true)) return true;

                var message = $"Correct BelviLix version and open project is required for this operation." + Environment.NewLine + $"Two latest BelviLix versions supported.";
                throw new Exception(message);
            }
            catch(Exception exception)
            {
                MessageBox.Show(exception.Message, CustomerData?.ApplicationNameAndVersion, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
            return false;
        }

        private void DocumentActivated(object sender, DocumentCollectionEventArgs args)
        {
            // A null Document is ignored, so settings are only refreshed when an actual drawing
            // becomes active.
            if(args.Document != null) PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
        }
    }
}
