// Stand-in for BricsCAD's .NET API (Teigha.Runtime, with the placeholder namespaces
// Teigha.ApplicationServices and Bricscad.Runtime that the plug-ins import). Written from the
// plug-ins' calls.
using System;
using System.Globalization;

namespace Teigha.Runtime
{
    /// <summary>
    /// A plug-in's start class: the host calls Initialize when it loads the assembly and Terminate
    /// when it shuts down.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    /// <summary>
    /// Marks a method as a command of the host's command line under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
        }
    }

    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    public sealed class DynamicLinker
    {
        internal DynamicLinker()
        {
        }

        /// <summary>
        /// The locale id of the product's language: the user interface culture of this process.
        /// </summary>
        public int ProductLcid => CultureInfo.CurrentUICulture.LCID;
    }
}

namespace Teigha.ApplicationServices
{
    /// <summary>
    /// Only here so that the namespace exists; the plug-ins import it but use nothing from it.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bricscad.Runtime
{
    /// <summary>
    /// Only here so that the namespace exists; the plug-ins import it but use nothing from it.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
