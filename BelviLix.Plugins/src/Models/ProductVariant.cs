/*
 * A product variant read from XML. It extends DBCommon with geometry model parameters, a selection
 * attribute and extra key-value properties. XmlInclude lets XmlSerializer handle the listed
 * subclasses through this base type. GetGeometryModelParameterValue pulls one integer out of the
 * semicolon-separated name=value text in GeometryModelParams.
 */
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Models.Pump;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    [XmlInclude(typeof(AirDeviceVariant))]
    [XmlInclude(typeof(ClimateBeamVariant))]
    [XmlInclude(typeof(PumpVariant))]
    [XmlInclude(typeof(FanVariant))]
    [XmlInclude(typeof(FanCoilVariant))]
    public class ProductVariant : DBCommon
    {
        [XmlIgnore]
        public float Offset { get; set; } = 2400;

        /// <summary>
        /// Geometry model parameters for sizing.
        /// </summary>
        [XmlElement("geometry_model_params")]
        public string GeometryModelParams { get; set; }

        /// <summary>
        /// User code selected by Magi.
        /// </summary>
        [XmlIgnore]
        public string UserCode { get; set; }

        [XmlAttribute("selected")]
        public string Selected { get; set; }

        [XmlArray("additional_params")]
        [XmlArrayItem(ElementName = "param")]
        public List<KeyValueItem> AdditionalProperties { get; set; }

        [XmlArray("additional_instance_params")]
        [XmlArrayItem(ElementName = "instance_param")]
        public List<KeyValueItem> AdditionalInstanceProperties { get; set; }

        public bool GetGeometryModelParameterValue(string paramName, out short paramValue)
        {
            // paramValue stays 0 on every path that returns false, including a caught exception.
            paramValue = 0;

            try
            {
                if (string.IsNullOrEmpty(GeometryModelParams))
                {
                    return false;
                }

                // A plain substring search, so the first occurrence of name followed by "=" is
                // used.
                var parameterStringToFind = paramName + "=";

                var parameterPosition = GeometryModelParams.IndexOf(parameterStringToFind, StringComparison.InvariantCulture);

                if (parameterPosition >= 0)
                {
                    var valuePosition = parameterPosition + parameterStringToFind.Length;
                    // The value runs to the next semicolon or, when there is none, to the end of
                    // the string. An empty value returns false.
                    var tempEnd = GeometryModelParams.IndexOf(";", valuePosition, StringComparison.InvariantCulture);
                    if (tempEnd == -1) tempEnd = GeometryModelParams.Length;

                    if (tempEnd > valuePosition)
                    {
                        // Example: params "A=10;B=25" and name "B" give the substring "25" and
                        // return true. Text that is not an integer returns false.
                        var valueBeforeCast = int.TryParse(GeometryModelParams.Substring(valuePosition, tempEnd - valuePosition), out int value);
                        if (valueBeforeCast)
                        {
                            // In the default unchecked context, values outside -32768 to 32767
                            // wrap when narrowed to short; for example, 40000 becomes -25536.
                            paramValue = (short)value;
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
