using System;
using System.Globalization;

namespace Brarania.Application.Entities
{
    /// <summary>
    /// Discipline names of the MEP CAD project: Ductwork is the system group read with GetSystems,
    /// Ventilation the discipline written into the statistics.
    /// </summary>
    public static class Discipline
    {
        public const string Ductwork = "DuctWork";
        public const string Ventilation = "Ventilation";
    }

    /// <summary>
    /// Part attribute paths of the MEP CAD COM server that the importer reads and writes.
    /// </summary>
    public static class PluginAttributes
    {
        public const string PartPosition = "/Part/Position/WCS";
        public const string PartUserCode = "/Part/UserCode";
        // How the parts of a product package follow their main part: moved, hidden, main or member.
        public const string PMove = "/Part/Package/Move";
        public const string PHiding = "/Part/Package/Hiding";
        public const string PBehavior = "/Part/Package/Behavior";
    }

    public static class ErrorMessages
    {
        /// <summary>The marker QPDUtils gives a product key or family ID it could not read.</summary>
        public const string errorString = "ERROR";
    }

    public static class StringExtensions
    {
        /// <summary>Reads a number written with '.' or ','; text that is no number throws.</summary>
        public static decimal ToDecimal(this string text)
        {
            return decimal.Parse(text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}
