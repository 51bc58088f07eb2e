/*
 * Collects the air systems of one air side into two lists and answers flow, pressure-drop and
 * lookup queries over them. AddSystem routes supply and extract systems into SystemsIn and outdoor
 * and exhaust systems into SystemsOut. Every later query depends only on which list a type landed
 * in. Airflow is summed over SystemsIn only, while pressure-drop totals use the largest absolute
 * drop of each list through GetMaxDP. The per-type getters return the first match in list order,
 * or 0 when there is none, and ClearSystems resets both lists for reuse.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Models
{
    public class AirSide
    {
        public AirSide()
        {
            // Both lists start empty so the add, find and sum methods can run before any system is
            // added.
            SystemsIn = new List<SystemData>();
            SystemsOut = new List<SystemData>();
        }

        public List<SystemData> SystemsIn { get; set; }
        public List<SystemData> SystemsOut { get; set; }

        /// <summary>
        /// A system type other than the four in the switch matches no case and is dropped without
        /// error, so it is neither stored nor counted.
        /// </summary>
        public void AddSystem(string systemID, MagiDefines.EWA_SystemType systemTypeID, double airFlow_ls,
                              double pressureDrop_Pa)
        {
            var system = new SystemData();
            system.AirFlow_ls = airFlow_ls;
            system.PressureDrop_pa = pressureDrop_Pa;
            system.SystemType = systemTypeID;
            system.SystemID = systemID;
            switch (systemTypeID)
            {
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY :
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT :
                    SystemsIn.Add(system);
                    break;
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR :
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST :
                    SystemsOut.Add(system);
                    break;
            }
        }

        /// <summary>
        /// Only SystemsIn is summed, so outdoor and exhaust flows are left out. For inflows of 100
        /// and 50 l/s the result is 150, and an empty list gives 0.
        /// </summary>
        public double SumAirFlowValues()
        {
            double sum = 0;
            foreach (var system in SystemsIn)
            {
                sum += system.AirFlow_ls;
            }
            return sum;
        }

        /// <summary>
        /// Adds the largest absolute drop of each list. For example, SystemsIn drops of -120 and 80
        /// with a SystemsOut drop of 40 give 120 + 40 = 160.
        /// </summary>
        public double SumPressureDropValues()
        {
            double pdIn = GetMaxDP(SystemsIn);
            double pdOut = GetMaxDP(SystemsOut);
            return pdIn + pdOut;
        }

        public bool SystemFound(MagiDefines.EWA_SystemType systemTypeId)
        {
            if (SystemsIn.Find(sys => (sys.SystemType == systemTypeId)) == null)
            {
                if (SystemsOut.Find(sys => (sys.SystemType == systemTypeId)) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// SystemsIn is searched before SystemsOut, and an empty string means no system of the type
        /// exists.
        /// </summary>
        public string GetFirstSystemID(MagiDefines.EWA_SystemType systemTypeID)
        {
            var system = SystemsIn.Find(sys => (sys.SystemType == systemTypeID));
            if (system != null)
            {
                return system.SystemID;
            }
            system = SystemsOut.Find(sys => (sys.SystemType == systemTypeID));
            if (system != null)
            {
                return system.SystemID;
            }
            return string.Empty;
        }

        public bool ContainsSystem(string systemID)
        {
            if (SystemsIn.Find(sys => (sys.SystemID == systemID)) == null)
            {
                if (SystemsOut.Find(sys => (sys.SystemID == systemID)) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the largest absolute drop over all of SystemsIn, which holds extract systems as
        /// well as supply ones; GetExtractPressureDrop computes the same value.
        /// </summary>
        public double GetSupplyPressureDrop()
        {
            return GetMaxDP(SystemsIn);
        }
        /// <summary>
        /// Returns the stored signed drop of the first supply system, not its absolute value, or 0
        /// when none is present; the per-type getters below follow the same first-match rule.
        /// </summary>
        public double GetSupplySystemPressureDrop()
        {
            foreach (var system in SystemsIn)
            {
                if (system.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY)
                {
                    return system.PressureDrop_pa;
                }
            }
            return 0;
        }
        public double GetSupplySystemAirFlow()
        {
            foreach (var system in SystemsIn)
            {
                if (system.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY)
                {
                    return system.AirFlow_ls;
                }
            }
            return 0;
        }
        public double GetExtractSystemPressureDrop()
        {
            foreach (var system in SystemsIn)
            {
                if (system.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT)
                {
                    return system.PressureDrop_pa;
                }
            }
            return 0;
        }
        public double GetExtractSystemAirFlow()
        {
            foreach (var system in SystemsIn)
            {
                if (system.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT)
                {
                    return system.AirFlow_ls;
                }
            }
            return 0;
        }
        public double GetOutdoorSystemPressureDrop()
        {
            foreach (var system in SystemsOut)
            {
                if (system.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR)
                {
                    return system.PressureDrop_pa;
                }
            }
            return 0;
        }
        public double GetExhaustSystemPressureDrop()
        {
            foreach (var system in SystemsOut)
            {
                if (system.SystemType == MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST)
                {
                    return system.PressureDrop_pa;
                }
            }
            return 0;
        }
        /// <summary>
        /// Gives the same value as GetExhaustPressureDrop: the largest absolute drop over all of
        /// SystemsOut.
        /// </summary>
        public double GetOutDoorPressureDrop()
        {
            return GetMaxDP(SystemsOut);
        }
        public double GetExtractPressureDrop()
        {
            return GetMaxDP(SystemsIn);
        }
        public double GetExhaustPressureDrop()
        {
            return GetMaxDP(SystemsOut);
        }

        public void ClearSystems()
        {
            SystemsIn.Clear();
            SystemsOut.Clear();
        }

        /// <summary>
        /// Returns the maximum absolute pressure drop, or 0 for an empty list. The zero check only
        /// seeds the running value, and absolute values are never below 0, so the result equals a
        /// plain maximum: -30, 0, 20 gives 30.
        /// </summary>
        private double GetMaxDP(List<SystemData> systems)
        {
            double maxDP = 0;
            foreach (var systemData in systems)
            {
                if (maxDP == 0)
                {
                    maxDP = System.Math.Abs(systemData.PressureDrop_pa);
                }
                else
                {
                    maxDP = System.Math.Max(maxDP, System.Math.Abs(systemData.PressureDrop_pa));
                }
            }
            return maxDP;
        }
    }
}
