using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Welvidor.PluginService
{
    /// <summary>
    /// Static helpers over the MagiCom wrapper for version checks, handle tests, part-type lookup,
    /// system lists and coordinate formatting.
    /// </summary>
    public static class MagiComCommonUtils
    {
        /// <summary>
        /// Gets BelviLix version
        /// </summary>
        /// <returns>Returns 0 if BelviLix not loaded (ATTACHED TO AUTOCAD) or version number using BelviLix YYMMDD nn format (nn is BelviLix build version)</returns>
        public static int GetVersion()
        {
            // GetInstance checks the cached connection on every call and reconnects if the version
            // read fails.
            return MagiCom.GetInstance().GetVersion();
        }

        /// <summary>
        /// Checks that BelviLix is loaded
        /// </summary>
        /// <param name="_VersionNumber">minimum version needed to work with history</param>
        /// <returns>Returns true if BelviLix is loaded and BelviLix version >= _VersionNumber</returns>
        public static bool IsBelviLixLoaded(int _VersionNumber = 0)
        {
            // The check runs cheapest first: COM connection, then version, then the active
            // drawing's project.
            if (!MagiCom.GetInstance().IsLoaded())
                return false;

            // A _VersionNumber of 0 or less skips the version check, so the default means "any
            // version".
            if (_VersionNumber > 0 && MagiCom.GetInstance().GetVersion() < _VersionNumber)
            {
                return false;
            }

            // An empty handle queries the drawing rather than a part. An empty project file name
            // means the active drawing has no project, so it counts as not loaded.
            try
            {
                if ( string.IsNullOrEmpty( MagiComAttributeUtils.GetPartAttribute<string>( "", "/dwg/epjfilename", "" ) ) )
                    return false;
            }
            catch( Exception )
            {
                // Any failure here, including a failure from the COM call, is turned into this
                // user-facing message. The original exception text is not kept.
                throw new Welvidor.GlobalEntities.CustomException( "Failed read BelviLix project. Please make sure that BelviLix drawing is the active window in AutoCAD" );
            }
            
            
            return true;
        }

        /// <summary>
        /// Real means not null and not zero handle
        /// </summary>
        /// <param name="PartHandle"></param>
        /// <returns></returns>
        public static bool IsRealAcadHandle(string PartHandle)
        {
            // "0" is treated as the null handle, the same as an empty or whitespace string.
            return !string.IsNullOrWhiteSpace(PartHandle) && PartHandle != "0";
        }

        /// <summary>
        /// Gets belvilix part type define by QuickProductDefinition class name
        /// </summary>
        /// <param name="qpd_class_name"></param>
        /// <returns></returns>
        public static string GetTypeDefineByQPDClassName(string qpd_class_name)
        {
            // Only these QPD class names are mapped. Any other name, including null, throws
            // ArgumentException.
            switch (qpd_class_name)
            {
                case "hZoneValveType": return "EWAPART_ZONEVALVE";
                case "hStopValveType": return "EWAPART_STOPVALVE";
                case "dSupplyType": return "EWAPART_SUPPLY";
                case "dExtractType": return "EWAPART_EXTRACT";
                case "dOutdoorType": return "EWAPART_OUTDOOR";
                case "dExhaustType": return "EWAPART_EXHAUST";
                case "dSilencerType": return "EWAPART_SILENCER";

                default:
                    throw new System.ArgumentException("GetTypeDefineByQPDClassName: Unhandled qpd class " + qpd_class_name);
            }

        }

        /// <summary>
        /// Returns every system under /Project/&lt;SystemName&gt;, in index order 0..Count-1.
        /// </summary>
        public static List<BelviLixSystem> GetSystems(string SystemName)
        {
            //sentralAir supply, extract, exhaust, outdoor systems using this path
            var cnt = MagiComAttributeUtils.GetPartAttribute<int>("", "Count(/Project/" + SystemName + "/System)", -1);
            // -1 is the default passed to the count read, so here it stands for an unknown path. A
            // valid group with no systems gives 0 and an empty list.
            if (cnt == -1)
                throw new System.ArgumentException("Wrong system name \"" + SystemName + "\"");

            List<BelviLixSystem> result = new List<BelviLixSystem>();
            for (int i = 0; i < cnt; i++)
            {
                // Each system costs four separate attribute reads, so a group of n systems makes
                // 4n+1 COM calls.
                result.Add(new BelviLixSystem(MagiComAttributeUtils.GetPartAttribute<string>("", "/Project/" + SystemName + "/System[" + i + "]/ID"), MagiComAttributeUtils.GetPartAttribute<string>("", "/Project/" + SystemName + "/System[" + i + "]/Name"), (global::MagiDefines.EWA_SystemType)MagiComAttributeUtils.GetPartAttribute<int>("", "/Project/" + SystemName + "/System[" + i + "]/Type/ID"), MagiComAttributeUtils.GetPartAttribute<string>("", "/Project/" + SystemName + "/System[" + i + "]/UserCode")));
            }
            return result;
        }

        /// <summary>
        /// Loads the whole system list first and then filters it in memory, so the predicate never
        /// reduces the number of COM reads.
        /// </summary>
        public static List<BelviLixSystem> GetBelviLixSystems(string systemName, Func<BelviLixSystem, bool> predicate)
        {
            List<BelviLixSystem> systems = GetSystems(systemName);

            return systems.Where(predicate).ToList();
        }

        /// <summary>
        /// Mainly for magi service "X Y Z" format
        /// "1 2 3" as string from Point3D or Vector3D
        /// </summary>
        /// <param name="pointOrVector"></param>
        /// <returns></returns>
        public static string POrVTostring<T>(T pointOrVector) 
            where T : IFormattable
        {
            // Any IFormattable type other than Point3D or Vector3D falls through and returns an
            // empty string.
            string result = "";
            if (pointOrVector is Point3D)
            {
                Point3D core = (Point3D)(object)pointOrVector;
                // Invariant culture keeps '.' as the decimal mark, so the service never sees a
                // locale comma. For example, Point3D(1.5, 2, 3) gives "1.5 2 3".
                result = core.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                result += " ";
                result += core.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                result += " ";
                result += core.Z.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (pointOrVector is Vector3D)
            {
                Vector3D core = (Vector3D)(object)pointOrVector;
                result = core.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                result += " ";
                result += core.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                result += " ";
                result += core.Z.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return result;
        }
    }
}
