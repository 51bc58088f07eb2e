/*
 * Shows float and double zeros as blank text in WPF bindings, and turns edited text back into a
 * float. Blank input gives 0f, and text that cannot be parsed leaves the bound source unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelviLix.Plugins.Application.Converters
{
    public class ZeroToEmptyStringConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only float and double are blanked; an int or decimal zero still shows "0". Negative
            // zero also equals 0, so it shows blank too.
            if ((value is float) && ((float) value == 0))
            {
                return string.Empty;
            }

            if ((value is double) && (System.Convert.ToDouble(value) == 0))
            {
                return string.Empty;
            }

            return value.ToString();
        }

        public object ConvertBack(
    object value,
    Type targetType,
    object parameter,
    CultureInfo culture)
        {
            // An empty field converts back to float zero, the same type that parsed input
            // returns.
            if (string.IsNullOrWhiteSpace(value as string))
            {
                return 0f;
            }

            // Parsed with the current culture, so "12.5" gives 12.5f; "abc" gives UnsetValue,
            // which tells the binding not to update the source.
            if (float.TryParse(value as string, out float floatValue))
            {
                return floatValue;
            }
            else
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }
    }
}
