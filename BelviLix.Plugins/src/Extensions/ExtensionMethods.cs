using System;

namespace BelviLix.Plugins.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Major, minor and build joined by the separator, minor and build padded with zeros to the
        /// given width: 2.3.5 gives "2.3.5" with (".", 1) and "20305" with ("", 2).
        /// </summary>
        public static string ToStringType(this Version version, string separator, int width = 1)
        {
            return version.Major + separator +
                   Math.Max(version.Minor, 0).ToString().PadLeft(width, '0') + separator +
                   Math.Max(version.Build, 0).ToString().PadLeft(width, '0');
        }

        /// <summary>
        /// The version as one number, e.g. 2.3.5 gives 20305.
        /// </summary>
        public static int ToIntegerType(this Version version)
        {
            return int.Parse(version.ToStringType(string.Empty, 2));
        }

        public static bool IsApproximatelyEqualTo(this double value, double other, double tolerance = 1e-6)
        {
            return Math.Abs(value - other) <= tolerance;
        }

        public static bool IsValidInteger(this string value)
        {
            return int.TryParse(value, out _);
        }

        public static bool IsPdfMimeType(this string mimeType)
        {
            return IsMimeType(mimeType, "application/pdf");
        }

        public static bool IsTextHtmlMimeType(this string mimeType)
        {
            return IsMimeType(mimeType, "text/html");
        }

        public static bool IsTextPlainMimeType(this string mimeType)
        {
            return IsMimeType(mimeType, "text/plain");
        }

        // Parameters such as "; charset=utf-8" are ignored.
        private static bool IsMimeType(string mimeType, string expected)
        {
            return mimeType != null && mimeType.Split(';')[0].Trim().Equals(expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
