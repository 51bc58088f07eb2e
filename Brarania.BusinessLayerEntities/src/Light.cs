/*
 * Light product that writes its mounting type into the QPD parameters and places its LightSource
 * label next to the fitting. The label offset (-190, 25) is moved 80 further along local Y for
 * PendantEvacF mountings. It is then turned about the light's position by the angle between
 * Direction and the X axis, with 180 degrees taken off for lights facing left or along -Y.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.Geometry;
using System.Runtime.Serialization;




namespace Brarania.BusinessLayerEntities
{
    [Serializable()]
    [DataContract]
    public class Light : ElectricProduct
    {
        // QPD
        //################################################################################################### QPD

        [DataMemberAttribute]
        public eMountType MountingType { get; set; }
        /// <summary>
        /// Only MountingType and LightSource carry DataMember, so IsAdditionalText is left out of
        /// data contract serialization.
        /// </summary>
        [DataMemberAttribute]
        public string LightSource { get; set; }
        public bool IsAdditionalText { get; set; }

        //########################################################################################## QPD

        /// <summary>
        /// override for generation of QPD string.
        /// </summary>
        /// <returns></returns>
        public override string GenerateQPDParams()
        {
            // QpdParams is replaced by what OverwriteQPDParam gives for key "MT" and the enum's
            // integer value, so generating also updates the stored text.
            QpdParams = OverwriteQPDParam("MT", ((int)this.MountingType).ToString());
            return this.QpdParams;
        }
        public string GetInfoText()
        {
            return LightSource;
        }

        public Point3D GetInfoTextLocation()
        {
            double x = Position.X;
            double y = Position.Y;
            double z = Position.Z;

            Point3d pos3dFrom = new Point3d(x, y, z);
            Point3d pos3dTo = new Point3d(x - 190, y + 25, z);

            double AbsAlpha = (float)Vector3D.AngleBetween(this.Direction, new Vector3D(1, 0, 0));

            // The 80 shift goes in opposite directions because the mirrored case is later turned a
            // further 180 degrees. For Direction (-1, 0, 0) the angle 180 becomes 0, so a
            // PendantEvacF label lands at (-190, -55) from Position; for (1, 0, 0) it lands at
            // (-190, 105).
            if (MountingType == eMountType.PendantEvacF)
            {
                if (AbsAlpha > 90 ||
                    (Math.Abs(AbsAlpha - 90) < 0.01 && Direction.Y < 0.01))
                {
                    pos3dTo = pos3dTo.Subtract(new Vector3d(0, 80, 0));
                }
                else
                {
                    pos3dTo = pos3dTo.Add(new Vector3d(0, 80, 0));
                }
            }



            Matrix3d MattMoveOut = Matrix3d.Displacement(pos3dFrom.GetVectorTo(pos3dTo));

            if (AbsAlpha > 90 ||
                (Math.Abs(AbsAlpha - 90) < 0.01 && Direction.Y < 0.01))
            {
                AbsAlpha -= 180;
            }

            double radAlpha = 2 * Math.PI / 360 * AbsAlpha;
            radAlpha *= (this.Direction.Y < 0) ? -1 : 1;

            Matrix3d Rotation = Matrix3d.Rotation(radAlpha, new Vector3d(0, 0, 1), pos3dFrom);
            MattMoveOut = Rotation.PostMultiplyBy(MattMoveOut);

            pos3dTo = pos3dFrom.TransformBy(MattMoveOut);

            return new Point3D(pos3dTo.X, pos3dTo.Y, pos3dTo.Z);
        }
    }
    //################################################################################################### !QPD
}
