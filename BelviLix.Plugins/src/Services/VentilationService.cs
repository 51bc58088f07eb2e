/*
 * Base for ventilation services in which only GetAirDevice is abstract. Every other operation has
 * a default that does nothing and returns an empty string, false, null, a new empty data object
 * or, for UpdateDevice, true. A caller of a method that is not overridden gets that empty result
 * back instead of an exception.
 */
using System;
using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Services
{
    public abstract class VentilationService
    {
        /// <summary>
        /// Connection IDs shared with derived classes for heating and cooling supply and return;
        /// the heating supply one is marked obsolete.
        /// </summary>
        [Obsolete("Use BelviLix.Plugins.ConnectionId class")]
        protected const int HeatingSupplyConnId = 331;
        protected const int HeatingReturnConnId = 361;
        protected const int CoolingSupplyConnId = 341;
        protected const int CoolingReturnConnId = 371;

        /// <summary>
        /// The out parameters carry cancel and preselection flags alongside the returned device.
        /// </summary>
        public abstract AirDevice GetAirDevice(out bool cancelled, out bool preSelected, string userPrompt = "Select product");

        /// <summary>
        /// The two overloads differ in taking either a showInsertView flag or an InsertMode; both
        /// return an empty string by default.
        /// </summary>
        public virtual string InsertAirDevice(AirDevice airDevice, bool showInsertView, object viewConfig = null,
            List<BelviLixProjectSystem> preSelectedSystems = null, bool oneInstanceOnly = false)
        {
            return string.Empty;
        }

        public virtual string InsertAirDevice(AirDevice airDevice, InsertMode insertMode, object viewConfig = null,
            List<BelviLixProjectSystem> preSelectedSystems = null)
        {
            return string.Empty;
        }

        public virtual bool InsertMultipleProducts(ProductsList products, object viewConfig = null)
        {
            return false;
        }

        public virtual string InsertAirDevicePackage(AirDevicePackage package)
        {
            return string.Empty;
        }

        public virtual DuctData ReadDuctData(string applicationName)
        {
            return new DuctData();
        }

        public virtual string InsertSilencer(Silencer silencer)
        {
            return string.Empty;
        }

        public virtual string InsertDuctAccessory(AirDevice ductAccessory, object viewConfig, bool oneInstanceOnly = false)
        {
            return string.Empty;
        }

        public virtual FanDuctData ReadFanDuctData(string applicationName, bool bendIsAllowed = true)
        {
            return new FanDuctData();
        }

        public virtual ProductSet SelectProductsToUpdate()
        {
            return null;
        }

        /// <summary>
        /// Unlike the other defaults, this returns true, so an update that is not overridden reads
        /// as successful.
        /// </summary>
        public virtual bool UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice)
        {
            return true;
        }

        public virtual string ReplaceDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice)
        {
            return string.Empty;
        }

        public virtual object GetLevel(long levelId)
        {
            return null;
        }

        public virtual AirDeviceVariant SelectDuctFanForUpdate(ref FanDuctData ductData)
        {
            return null;
        }
    }
}
