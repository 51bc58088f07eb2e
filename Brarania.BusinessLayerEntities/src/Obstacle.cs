/*
 * Describes an obstacle as a QPD product with three integer dimensions and a geometry type, all
 * serialized as data members. GenerateQPDParams turns them into a semicolon-separated key=value
 * string, stores it in QpdParams and returns it, so QpdParams reflects the current dimensions only
 * after that call.
 */
using Welvidor.IRTParams;
namespace Brarania.BusinessLayerEntities
{
    using System;
    using System.Text;
    using System.Xml.Serialization;
    
    // QPD
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract]
    public class Obstacle : QPDProduct
    {
        [DataMemberAttribute]
        public int dim1 { get; set; }
        [DataMemberAttribute]
        public int dim2 { get; set; }
        [DataMemberAttribute]
        public int dim3 { get; set; }
        [DataMemberAttribute]
        public eGeometryType GeometryType { get; set; }

        //################################################################################################### QPD
        public Obstacle()
        {
        }

        /// <summary>
        /// Box writes H, W and L from dim1..dim3; Cylinder writes H and D from dim1 and dim2. Any
        /// other geometry gives an empty string.
        /// </summary>
        public override string GenerateQPDParams()
        {
            StringBuilder qpdParamSb = new StringBuilder();

            switch (this.GeometryType)
            {
                case eGeometryType.Rectangular:
                    // E.g. dim1 100, dim2 200 and dim3 300 give "H=100;W=200;L=300;"; every pair,
                    // including the last, ends with a semicolon.
                    qpdParamSb.Append(string.Format("H={0};W={1};L={2};", this.dim1.ToString(), this.dim2.ToString(), this.dim3.ToString()));
                    break;

                case eGeometryType.Circular:
                    // dim3 is not written for this geometry.
                    qpdParamSb.Append(string.Format("H={0};D={1};", this.dim1.ToString(), this.dim2.ToString()));
                    break;
            }

            // An unmatched geometry overwrites any earlier QpdParams with an empty string.
            this.QpdParams = qpdParamSb.ToString();
            return this.QpdParams;
        }
        //################################################################################################### !QPD
    }
}
