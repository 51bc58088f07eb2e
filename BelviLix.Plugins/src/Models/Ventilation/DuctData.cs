/*
 * Holds one duct's airflow, sound levels and cross-section for XML output, and derives the written
 * type and size strings from DuctType and the dimensions. Setting SoundsDb also refreshes the
 * integer-rounded copy in SoundsDbInt.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    [XmlRoot(ElementName = "duct_data")]
    public class DuctData
    {
        private string soundsDb;

        [XmlIgnore] public double WidthMm { get; set; }

        [XmlIgnore] public double HeightMm { get; set; }

        [XmlIgnore] public double DiameterMm { get; set; }

        [XmlElement("airflow")] public double AirFlowLs { get; set; }

        [XmlElement("sound")]
        public string SoundsDb
        {
            get => soundsDb;
            set
            {
                // The raw string is stored first, so it is kept even when parsing fails.
                soundsDb = value;
                var soundLevel = string.Empty;
                try
                {
                    if (string.IsNullOrEmpty(SoundsDb))
                        return;

                    // Values are split on single spaces and parsed with the invariant culture, and
                    // Math.Round sends halves to even, so "62.5 55.6" becomes "62 56". A bad value
                    // or a double space throws, the exception is swallowed, and SoundsDbInt keeps
                    // its previous value, initially eight zeros.
                    var dBValues = SoundsDb.Split(' ');
                    var valuesDouble = dBValues.Select(dBValue =>
                            double.Parse(dBValue, CultureInfo.InvariantCulture))
                        .ToList();

                    foreach (var valueDouble in valuesDouble)
                        soundLevel += string.Format("{0} ", (int) Math.Round(valueDouble));

                    SoundsDbInt = soundLevel.TrimEnd();
                }
                catch
                {
                }
            }
        }

        [XmlIgnore] public int DuctType { get; set; }

        [XmlElement("direction")] public string Direction { get; set; } = string.Empty;

        [XmlIgnore] public string SoundsDbInt { get; set; } = "0 0 0 0 0 0 0 0";

        [XmlElement("type")]
        public string Type
        {
            // DuctType 3 or above writes "B", anything else "S". The empty setter ignores values
            // read from XML.
            get => DuctType > 2 ? "B" : "S";
            set { }
        }

        [XmlElement("size")]
        public string Size
        {
            get
            {
                // Types 1 and 4 write the diameter; all others write "width;height", so 400 by 200
                // gives "400;200". Both use the current culture's number format.
                if (DuctType == 1 || DuctType == 4)
                    return DiameterMm.ToString();

                return string.Format("{0};{1}", WidthMm, HeightMm);
            }
            set { }
        }

        [XmlElement("system_type")] public string SystemType { get; set; }

        [XmlIgnore] public string ElbowDuctUniqueId { get; set; }
    }
}
