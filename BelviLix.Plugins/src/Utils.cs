/*
 * Gives the plugins a product file import, searches of a WPF visual tree, and the XML round trip
 * of ventilation products. ExtractFile asks the user for a file and unpacks or copies it into a
 * folder. SerializeProductToXml and DeserializeToProduct go through XmlSerializeUtils, and the
 * root element name picks the product type on the way back. The nested flags enum and string
 * constants hold no state of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Shared helpers and constants of the plugins.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Bit flags, so values combine: Heating | Cooling is 3 (HeatingCooling), and Heating |
        /// Primary is 5; the upper-case names are aliases of the same bits.
        /// </summary>
        [Flags]
        public enum PipeSystemType
        {
            Undefined = 0,
            NONE = Undefined,
            Heating = 1,
            HEATING_SUPPLY = Heating,
            Cooling = 2,
            COOLING_SUPPLY = Cooling,
            HeatingCooling = Heating | Cooling,
            Primary = 4,
            Secondary = 8,
            Common = 16,
            Spare = 32
        }

        /// <summary>
        /// QPD product class names.
        /// </summary>
        public static class DallasType
        {
            public const string SupplyType = "dSupplyType";
            public const string ExtractType = "dExtractType";
            public const string ExhaustType = "dExhaustType";
            public const string OutdoorType = "dOutdoorType";
            public const string FanType = "dFanType";
            public const string FlowDamperType = "dFlowDamperType";
            public const string FireDamperType = "dFireDamperType";
            public const string SilencerType = "dSilencerType";
            public const string CoolingBeamType = "CoolingBeamType";
            public const string FancoilUnitType = "FancoilUnitType";
        }

        /// <summary>
        /// Lets the user pick a product file and extracts it into the given folder: a zip archive
        /// is unpacked, any other file is copied. False when the user cancels or the file cannot be
        /// read.
        /// </summary>
        public static bool ExtractFile(string targetDirectory)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Product files (*.zip)|*.zip|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (dialog.ShowDialog() != true)
                return false;

            // Any IO or archive error ends in false, and files already written before the error
            // stay in the folder.
            try
            {
                Directory.CreateDirectory(targetDirectory);
                // The extension test ignores case, so ".ZIP" is unpacked too; any other file is
                // copied and overwrites a file of the same name.
                if (!string.Equals(Path.GetExtension(dialog.FileName), ".zip", StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(dialog.FileName, Path.Combine(targetDirectory, Path.GetFileName(dialog.FileName)), true);
                    return true;
                }

                using (ZipArchive archive = ZipFile.OpenRead(dialog.FileName))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string path = Path.Combine(targetDirectory, entry.FullName);
                        // An entry with an empty Name is a folder entry (its FullName ends in a
                        // slash), so only the folder is made.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        // Parent folders are made for each file, because an archive need not list
                        // its folder entries.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// First visual descendant of the given type, depth first; null when there is none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            // Each child is tested before its own subtree and before the next sibling: if the
            // first child has a matching grandchild and the second child matches, the grandchild
            // is returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                T descendant = FindChild<T>(child);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }

        /// <summary>
        /// Lazily yields every match in the same depth-first order, and it keeps searching below a
        /// match, so nested matches are returned too.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Product XML as stored with a drawing object, written under the root element of the
        /// product's own type.
        /// </summary>
        public static string SerializeProductToXml(AirDevice airDevice)
        {
            // The serializer is built from the runtime type, so a derived product such as a Fan is
            // written under its own root element.
            return XmlSerializeUtils.SerializeObject(airDevice);
        }

        /// <summary>
        /// Reads product XML back into the type its root element names (air_device, fan,
        /// climate_beam, fan_coil, flow_damper, fire_damper).
        /// </summary>
        public static AirDevice DeserializeToProduct(string xml)
        {
            string root;
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent skips the XML declaration and whitespace to reach the first
                // element, and LocalName leaves out any namespace prefix.
                reader.MoveToContent();
                root = reader.LocalName;
            }

            switch (root)
            {
                case "fan": return XmlSerializeUtils.DeserializeObject<Fan>(xml);
                case "climate_beam": return XmlSerializeUtils.DeserializeObject<ClimateBeam>(xml);
                case "fan_coil": return XmlSerializeUtils.DeserializeObject<FanCoil>(xml);
                case "flow_damper": return XmlSerializeUtils.DeserializeObject<FlowDamper>(xml);
                case "fire_damper": return XmlSerializeUtils.DeserializeObject<FireDamper>(xml);
                case "silencer": return XmlSerializeUtils.DeserializeObject<Silencer>(xml);
                // A root name with no case of its own is read as the base AirDevice type.
                default: return XmlSerializeUtils.DeserializeObject<AirDevice>(xml);
            }
        }
    }
}
