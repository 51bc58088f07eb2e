/*
 * WPF value converters for bindings. MountingConverter shows a mounting name with a space after a
 * leading "Pendant" and a dash after "Evac". Its ConvertBack strips spaces and dashes again before
 * converting to the bound type. IsEmptyToNumberConverter sends values both ways through the target
 * type's TypeConverter and maps an empty string to 0. Both hand the input back unchanged when that
 * TypeConverter throws.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Globalization;
using Autodesk.AutoCAD.Geometry;
using System.ComponentModel;

namespace Brarania.BusinessLayerEntities
{
    public class MountingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
             // Arrays are handed back as they are. Any other value is shown through its ToString
             // text, and the dash form after "Pendant" is never used here.
             if (value is Array)
                return value;
             else
                 return ConvertMounting(value.ToString(), false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty string gives 0, a null gives null, and any other value has its spaces and
            // dashes removed, undoing ConvertMounting, and is converted to the target type.
            if (value as string == string.Empty)
                return 0;            
            return value == null ? null : Convert(((string)value).Replace(" ", string.Empty).Replace("-", string.Empty), targetType);
        }

        public static string ConvertMounting(string mounting, bool addLineAfterPendantWord)
        {
            // this is for InfoArea           
            string ret = mounting;

            if (ret.StartsWith("Pendant"))
            {
                // Index 7 is just past the seven letters of "Pendant", so "PendantEvacF" becomes
                // "Pendant EvacF", or "Pendant-EvacF" when the flag is set.
                ret = ret.Insert(7, addLineAfterPendantWord ? "-" : " ");
            }
            if (ret.Contains("Evac"))
            {
                // A dash goes after the first "Evac" only, so "Pendant EvacF" becomes "Pendant
                // Evac-F".
                ret = ret.Insert(ret.IndexOf("Evac", StringComparison.InvariantCulture) + 4, "-");
            }
            return ret;
        }

        private object Convert(object value, Type targetType)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(targetType);
            try
            {
                if (converter.CanConvertFrom(value.GetType()))
                {
                    return converter.ConvertFrom(value);
                }
                else
                {
                    return converter.ConvertFrom(value.ToString());
                }
            }
            catch (Exception)
            {
                // Any failure, including text the converter cannot parse, returns the unconverted
                // value to the binding instead of an exception.
                return value;
            }
        }
    }

    public class IsEmptyToNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty text box maps to the boxed integer 0, whatever the target type is.
            if (value as string == string.Empty)
                return 0;
            else
                return Convert(value, targetType);
        }

        private object Convert(object value, Type targetType)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(targetType);
            try
            {
                // A null value makes GetType throw inside the try, so the catch returns null.
                if (converter.CanConvertFrom(value.GetType()))
                {
                    return converter.ConvertFrom(value);
                }
                else
                {
                    return converter.ConvertFrom(value.ToString());
                }
            }
            catch (Exception)
            {
                return value;
            }
        }
    }
}
