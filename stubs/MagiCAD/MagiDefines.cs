// Stand-in for the MEP CAD application's defines (namespace MagiDefines: system type ids)
// and for two of its libraries that the plug-ins only import (namespaces ODBCAccess and QPReader).
namespace MagiDefines
{
    /// <summary>
    /// System type ids of the application's systems (/Project/.../System[i]/Type/ID): 0 supply
    /// air, 1 extract air. Other ids are kept as their number.
    /// </summary>
    public enum EWA_SystemType
    {
        MAGI_ST_SUPP = 0,
        MAGI_ST_EXT = 1
    }
}

namespace ODBCAccess
{
    // The plug-ins only import this namespace of the application's database access library.
    internal static class NamespaceOnly { }
}

namespace QPReader
{
    // The plug-ins only import this namespace of the application's product reader library.
    internal static class NamespaceOnly { }
}
