/*
 * Gives ventilation connection modules a common base on top of BaseConnectionModule, with virtual
 * entry points for inserting, importing, updating and viewing ventilation products and for
 * selection tool login and project calls. No method here reads its arguments, so a derived module
 * only has to override the calls it supports. Any other call returns a fixed default, and a caller
 * has to handle a null result from the multiple insert and project selection calls.
 */
using System;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Base implementations return null, empty objects, an empty string or false; derived modules
    /// override the operations they support.
    /// </summary>
    public abstract class VentilationConnectionModule : BaseConnectionModule
    {
        public virtual AirDevice StartInsertOperation(Version pluginVersion, string applicationName, int operation)
        {
            // Returns null here, unlike most other insert operations, which return a new empty
            // object.
            return null;
        }

        public virtual ProductsList StartMultipleInsertOperation(Version pluginVersion, string applicationName)
        {
            // A module that does not override this gives null, not an empty ProductsList.
            return null;
        }

        public virtual ClimateBeam StartInsertClimateBeamOperation(Version pluginVersion, string applicationName)
        {
            return new ClimateBeam();
        }

        public virtual AirDevicePackage StartAirDevicePackageInsertOperation(RoofHoodType hoodType, bool viewOnly)
        {
            return new AirDevicePackage();
        }

        public virtual Silencer StartInsertSilencerOperation(Version pluginVersion, string applicationName, DuctData ductData)
        {
            return new Silencer();
        }

        /// <summary>
        /// productClass defaults to "dSilencerType" when the caller gives none.
        /// </summary>
        public virtual AirDevice StartInsertDuctAccessoryOperation(Version pluginVersion, string applicationName, DuctData ductData, string productClass = "dSilencerType")
        {
            return new AirDevice();
        }

        public virtual Fan StartInsertFanOperation(string pluginPlatform, Version pluginVersion, string applicationName, ConnectionMode connMode,
            FanDuctData ductData, AirDeviceVariant existingVariant = null)
        {
            // existingVariant is optional and ignored here; the result is a new Fan in every case.
            return new Fan();
        }

        public virtual AirDevice StartImportAirDeviceOperation(string filePath)
        {
            return new AirDevice();
        }

        public virtual FanCoil StartInsertFanCoilOperation(AirDevicePipingSystemsSelectionViewModel viewModel)
        {
            return new FanCoil();
        }

        /// <summary>
        /// The base view operation does nothing.
        /// </summary>
        public virtual void StartViewFanCoilOperation(FanCoil fanCoil)
        {
        }

        public virtual ProductSet StartUpdateProductsOperation(ProductSet productSet, Version pluginVersion, string applicationName)
        {
            // The productSet passed in is not returned; a module without an override gives back a
            // new empty ProductSet.
            return new ProductSet();
        }

        public virtual string CloudGetManufacturerArticleNumber(string qpdId, int classId)
        {
            // The same empty string is returned for any qpdId and classId.
            return string.Empty;
        }

        /// <summary>
        /// The base module reports every login as failed.
        /// </summary>
        public virtual bool Login(string username, string password)
        {
            return false;
        }
        public virtual string CreateSelectionToolProject(string projectName, string username, string password, string externalProjectId = "")
        {
            // externalProjectId is optional and defaults to an empty string; with no override, no
            // project id is produced.
            return string.Empty;
        }

        public virtual string GetSelectionToolProjectName(string username, string password, string projectId)
        {
            // Without an override, every project id resolves to an empty name.
            return string.Empty;
        }

        /// <summary>
        /// Returns null by default, meaning no project link.
        /// </summary>
        public virtual CADSelToolProjectLink SelectActiveProject()
        {
            return null;
        }
    }
}
