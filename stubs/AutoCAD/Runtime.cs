// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime, and the Internal and
// BoundaryRepresentation namespaces that plug-ins import): what a plug-in declares to its host.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Marks a method the host runs when the named command is entered.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
        }
    }

    /// <summary>A plug-in's entry point: the host calls Initialize on load and Terminate on exit.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace Autodesk.AutoCAD.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    internal static class NamespaceMarker
    {
    }
}
