using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Models.Ventilation;
using static BelviLix.Plugins.MagiDefines;

namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// Reads the air data of a duct (or bend) that the user picks in the drawing: flow, pressure
    /// drop, system type, size and sound levels (part attributes /Part/qv_SizingFlow/ls,
    /// /Part/p_SizingFlow/Pa, /Part/System/Type/ID, /Part/Shape/ID (0 round, 1 rectangular),
    /// /Part/Width, /Part/Height, /Part/Diameter and /Part/Sound/Lw, the sound power per octave
    /// band in dB separated by blanks). Escape gives empty data, to go on without.
    /// </summary>
    public static class BelviLixMgr
    {
        public static DuctData ReadDuctData(string applicationName, string prompt)
        {
            return ReadDuct(applicationName, prompt, true, out _);
        }

        /// <summary>
        /// As ReadDuctData, with the pressure drop (Pa); a bend is taken only when bendIsAllowed.
        /// </summary>
        public static FanDuctData ReadFanDuctData(string applicationName, string prompt, bool bendIsAllowed)
        {
            return ReadDuct(applicationName, prompt, bendIsAllowed, out _);
        }

        /// <summary>
        /// The device takes the system of the duct or bend it is connected to; without a pick it
        /// keeps its own.
        /// </summary>
        public static void GetDataFromDuctOrBend(string prompt, PluginDevice device, CustomerData customerData, bool bendIsAllowed)
        {
            if (ReadDuct(customerData?.ApplicationName, prompt, bendIsAllowed, out string handle) != null && handle != null)
                device.SystemID = MagiComUtils.GetMagiComUtilsInstance().GetPartAttribute(handle, "/Part/System/ID", device.SystemID);
        }

        /// <summary>
        /// Asks until a duct (or an allowed bend) is picked; empty data on Escape, null on a failed
        /// selection.
        /// Duct types: 1 round duct, 2 rectangular duct, 3 rectangular bend, 4 round bend.
        /// </summary>
        private static FanDuctData ReadDuct(string applicationName, string prompt, bool bendIsAllowed, out string handle)
        {
            MagiComUtils magiCom = MagiComUtils.GetMagiComUtilsInstance();
            SelectObjectsRetVal retVal = SelectObjectsRetVal.Ok;
            while (true)
            {
                handle = null;
                var selection = ACADUtils.SelectObjects(prompt, ref retVal, true);
                if (retVal == SelectObjectsRetVal.Cancelled)
                    return new FanDuctData();
                if (retVal != SelectObjectsRetVal.Ok || selection.Count == 0)
                    return null;
                handle = selection.GetHandlesList()[0];
                bool isBend = magiCom.IsPartOfType(handle, "EWAPART_BEND");
                if (magiCom.IsPartOfType(handle, "EWAPART_DUCT") || (bendIsAllowed && isBend))
                {
                    bool isRectangular = magiCom.GetPartAttribute(handle, "/Part/Shape/ID", 0) == 1;
                    return new FanDuctData
                    {
                        AirFlowLs = magiCom.GetPartAttribute(handle, "/Part/qv_SizingFlow/ls", 0d),
                        Pressuredrop_Pa = magiCom.GetPartAttribute(handle, "/Part/p_SizingFlow/Pa", 0d),
                        SystemType = magiCom.GetPartAttribute(handle, "/Part/System/Type/ID", EWA_SystemType.EWAT_UNKNOWN).ToString(),
                        DuctType = isBend ? (isRectangular ? 3 : 4) : (isRectangular ? 2 : 1),
                        WidthMm = isRectangular ? magiCom.GetPartAttribute(handle, "/Part/Width", 0d) : 0,
                        HeightMm = isRectangular ? magiCom.GetPartAttribute(handle, "/Part/Height", 0d) : 0,
                        DiameterMm = isRectangular ? 0 : magiCom.GetPartAttribute(handle, "/Part/Diameter", 0d),
                        ElbowDuctUniqueId = isBend ? handle : null,
                        SoundsDb = magiCom.GetPartAttribute<string>(handle, "/Part/Sound/Lw")
                    };
                }
                ACADUtils.WriteMessage($"\n{applicationName}: please select a duct{(bendIsAllowed ? " or a bend" : string.Empty)}.");
            }
        }
    }
}
