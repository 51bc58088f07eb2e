using System;
 using System.Reflection;
 using System.Resources;
 using System.Runtime.InteropServices;
 using static BelviLix.Plugins.Models.CustomerData;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("BelviLix.Plugins.CalteRia.ConnectionModule")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Vent Company")]
[assembly: AssemblyProduct("BelviLix.Plugins.CalteRia.ConnectionModule")]
[assembly: AssemblyCopyright("Copyright © Example Vent Company 2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// This sets the default COM visibility of types in the assembly to invisible.
// If you need to expose a type to COM, use [ComVisible(true)] on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("03ccb9e2-381a-4a0a-95d5-a308c1389651")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version
//      Build Number
//      Revision
// An attribute takes a constant: CustomerSpecificData.PluginAppVersion is the plugin's version, set at run time.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
