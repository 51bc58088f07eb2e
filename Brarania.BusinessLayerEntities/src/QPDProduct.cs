/*
 * Holds a product's identifiers, its placement geometry and a parameter string made of
 * "key=value;" pairs. GenerateQpdParamsDic parses that string into a dictionary, and
 * OverwriteQPDParam reuses that parse to rebuild the string with one value replaced. Equality
 * depends on the runtime type and ProductCode only, and the hash code follows ProductCode to
 * match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using Welvidor.GlobalEntities;

using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace Brarania.BusinessLayerEntities
{
    [Serializable]
    [DataContract]
    public class QPDProduct : IQpdProduct, IProductGeometry
    {

        [IgnoreDataMember]
        public string Handle { get; set; }

        [DataMember]
        public string QpdServerID { get; set; }
        [DataMember]
        public string QpdClassId { get; set; }
        [DataMember]
        public string ProductCode { get; set; }
        [DataMember]
        public string QpdParams { get; set; }
        /// <summary>
        /// Returns an empty string here; it is virtual so derived product types can override it.
        /// </summary>
        public virtual string GenerateQPDParams()
        {
            return "";
        }
        [IgnoreDataMember]
        public string DxfFilePath { get; set; }
        [IgnoreDataMember]
        public MemoryStream Image { get; set; }

        [DataMember]
        public string InfoTextId { get; set; }

        /// <summary>Width and height of the info text written beside the product in the drawing.</summary>
        public double TextWidth { get; set; } = 500;
        public double TextHeight { get; set; } = 50;

        public QPDProduct()
        {
            Image = new MemoryStream();
        }

        public Dictionary<string, string> GenerateQpdParamsDic()
        {
            if (QpdParams == null)
            {
                return new Dictionary<string, string>();
            }
            // For example, "A=1;B=2;" splits into "A=1", "B=2" and "". The empty tail and any
            // piece without exactly one '=' (such as "C=x=y") are skipped, and a repeated key
            // keeps its last value.
            string[] paramPairs = QpdParams.Split(';');
            Dictionary<string, string> returnDict = new Dictionary<string, string>();
            foreach (string paramPair in paramPairs)
            {
                string[] keyValuePair = paramPair.Split('=');
                if (keyValuePair.Count() == 2)
                {
                    returnDict[keyValuePair[0]] = keyValuePair[1];
                }
            }
            return returnDict;
        }

        /// <summary>
        /// overwrites an qpd param value and returns the new qpd Params
        /// </summary>
        /// <param name="paramKey"></param>
        /// <param name="NewValue"></param>
        /// <returns>returns the new Qpd Params</returns>
        public string OverwriteQPDParam(string paramKey, string NewValue)
        {
            string newQpdParams = string.Empty;
            string value = string.Empty;
            Dictionary<string, string> keyValues = GenerateQpdParamsDic();
            // Only a key that is already present is replaced; an unknown key is not added. The
            // result omits skipped pieces and ends each pair with ";". A null QpdParams gives an
            // empty string. QpdParams itself is left unchanged, so the caller must store the
            // returned string.
            if ( keyValues.TryGetValue(paramKey, out value))
            {
                keyValues[paramKey] = NewValue;
            }
            foreach ( var kv in keyValues)
            {
                newQpdParams = newQpdParams + kv.Key + "=" + kv.Value + ";";
            }
            return newQpdParams;
        }

        [DataMember]
        public Point3D Position { get; set; }

        [DataMember]
        public Vector3D Normal { get; set; }

        [DataMember]
        public Vector3D Direction { get; set; }

        public static bool operator ==(QPDProduct x, QPDProduct y)
        {
            // Is the Product Code of the Products equal ?
            if (x is null && y is null)
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Two objects of different runtime types are unequal even when their ProductCode
            // values match.
            if (x.GetType() != y.GetType())
                return false;

            return (x.ProductCode == y.ProductCode);
        }

        public static bool operator !=(QPDProduct x, QPDProduct y)
        {
            return !(x == y);
        }

        public override bool Equals(object o)
        {
            try
            {
                // Casting a non-QPDProduct throws InvalidCastException, which is caught and
                // returns false. A null argument casts without error and then compares unequal to
                // this.
                return this == (QPDProduct)o;
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // A null ProductCode hashes to 0. Objects that compare equal share a ProductCode, so
            // their hashes agree.
            return ProductCode == null ? 0 : ProductCode.GetHashCode();
        }

        public bool IsRectangleProduct()
        {
            // Matches the prefixes case-insensitively by upper-casing first. ProductCode must be
            // non-null here.
            if (ProductCode.ToUpper().StartsWith("FH")
                || ProductCode.ToUpper().StartsWith("RH")
                || ProductCode.ToUpper().StartsWith("RV"))
            {
                return true;
            }
            return false;
        }
    }
}
