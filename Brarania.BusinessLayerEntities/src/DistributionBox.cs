/*
 * Distribution box product whose QPD parameter text is returned as stored and whose Sign is shown
 * as an info label. The label sits at a fixed offset from the box, turned with the box's
 * direction.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.Geometry;
using System.Runtime.Serialization;

namespace Brarania.BusinessLayerEntities
{
    using System;
    // QPD

    [Serializable()]
    [DataContract]
    public class DistributionBox : ElectricProduct
    {
        public DistributionBox()
        {            
        }

        public bool IsAdditionalText { get; set; }

        public string Sign { get; set; }
        //################################################################################################### QPD

        public override string GenerateQPDParams()
        {
            return this.QpdParams;
        }

        public string GetInfoText()
        {
            return Sign;
        }

        public Point3D GetInfoTextLocation()
        {
            double x = Position.X;
            double y = Position.Y;
            double z = Position.Z;

            Point3d pos3dFrom = new Point3d(x, y, z);
            Point3d pos3dTo = new Point3d(x - 260, y + 400, z);

            // AngleBetween gives an unsigned angle in degrees from 0 to 180. Boxes facing left, or
            // pointing along -Y, get the mirrored offset (260, -370) and have 180 taken off the
            // angle.
            double AbsAlpha = (float)Vector3D.AngleBetween(this.Direction, new Vector3D(1, 0, 0));

            if (AbsAlpha > 90 ||
                (Math.Abs(AbsAlpha - 90) < 0.01 && Direction.Y < 0.01))
            {
                pos3dTo = new Point3d(x + 260, y - 370, z);
                AbsAlpha -= 180;
            }

            Matrix3d MattMoveOut = Matrix3d.Displacement(pos3dFrom.GetVectorTo(pos3dTo));
            double radAlpha = 2 * Math.PI / 360 * AbsAlpha;
            radAlpha *= (this.Direction.Y < 0) ? -1 : 1;

            Matrix3d Rotation = Matrix3d.Rotation(radAlpha, new Vector3d(0, 0, 1), pos3dFrom);
            // The displacement is applied first, then the turn about the box position. For
            // Direction (0, 1, 0) the angle is 90 degrees, so (-260, 400) turns to (-400, -260)
            // from Position.
            MattMoveOut = Rotation.PostMultiplyBy(MattMoveOut);

            pos3dTo = pos3dFrom.TransformBy(MattMoveOut);

            return new Point3D(pos3dTo.X, pos3dTo.Y, pos3dTo.Z);
        }
        //################################################################################################### !QPD
    }
}
