/*
 * Reads the current project's systems of one kind from the shared MagiCom instance and hands them
 * to callers as lists. The ventilation lookups all fetch duct systems. The supply, extract,
 * outdoor supply and exhaust variants narrow that list by SystemTypeID, while the drainage,
 * piping, sprinkler and water lookups return their kind unfiltered. Every method catches any
 * exception from the query or filter and returns a new empty list instead, so callers cannot tell
 * a failed query from a project with no systems of that kind.
 */
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.MagiCOM;

namespace BelviLix.Plugins.CAD.ACAD
{
    public static class CADSystemsService
    {
        /// <summary>
        /// One MagiComUtils instance is fetched when the class is initialized and shared by every
        /// method; no method here replaces it.
        /// </summary>
        private static readonly MagiComUtils MagiCom = MagiComUtils.GetMagiComUtilsInstance();

        public static List<BelviLixProjectSystem> GetVentilationSystems()
        {
            try
            {
                // Returns the list from GetSystems as is, so it holds every duct system whatever
                // its SystemTypeID.
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeDuct);
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        public static List<BelviLixProjectSystem> GetVentilationSupplySystems()
        {
            try
            {
                // The filtered methods run the same duct query and keep only matching SystemTypeID
                // values. ToList builds a new list, so an empty result means no duct system of
                // that type or a failure caught below.
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeDuct).Where(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.SUPPLY_TYPE).ToList();
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        public static List<BelviLixProjectSystem> GetVentilationExtractSystems()
        {
            try
            {
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeDuct).Where(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.EXTRACT_TYPE).ToList();
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        public static List<BelviLixProjectSystem> GetVentilationOutdoorSupplySystems()
        {
            try
            {
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeDuct).Where(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.SUPPLY_OUTDOOR_TYPE).ToList();
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }


        public static List<BelviLixProjectSystem> GetVentilationExhaustSystems()
        {
            try
            {
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeDuct).Where(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.EXHAUST_TYPE).ToList();
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        public static List<BelviLixProjectSystem> GetDrainageSystems()
        {
            try
            {
                // ToList copies the result into a new list, unlike the piping, sprinkler and water
                // lookups, which return the list from GetSystems directly.
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeSewer).ToList();
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        public static List<BelviLixProjectSystem> GetPipingHeatingAndCoolingSystems()
        {
            try
            {
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypePipe);
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        public static List<BelviLixProjectSystem> GetSprinklerSystems()
        {
            try
            {
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeSprinkler);
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        public static List<BelviLixProjectSystem> GetWaterSystems()
        {
            try
            {
                return MagiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeWater);
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }
    }
}
