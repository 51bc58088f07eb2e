// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Geometry): points, vectors and 4x4 matrices
// with the plain math of a 3D affine space.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>A vector takes the matrix's linear part only, not its translation.</summary>
        public Vector3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 0, (x, y, z) => new Vector3d(x, y, z));

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public Vector3d GetVectorTo(Point3d p) => p - this;

        public Point3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 1, (x, y, z) => new Point3d(x, y, z));

        public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);

        public Point3d Subtract(Vector3d v) => new Point3d(X - v.X, Y - v.Y, Z - v.Z);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
            Zaxis = zAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get; }
    }

    /// <summary>
    /// A 4x4 matrix acting on column vectors. As in AutoCAD, a default Matrix3d is all zeros.
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] m;

        private Matrix3d(double[] values)
        {
            m = values;
        }

        /// <summary>
        /// Reading an element is private in this stub, while AutoCAD's Matrix3d has a public
        /// row-and-column indexer. A default matrix has no array, so every element reads as zero.
        /// </summary>
        private double this[int row, int col] => m == null ? 0 : m[row * 4 + col];

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        /// <summary>The matrix whose columns are the three axes and the origin of a frame.</summary>
        private static Matrix3d FromFrame(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }

        public static Matrix3d Displacement(Vector3d v) => FromFrame(new Point3d(v.X, v.Y, v.Z), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

        public static Matrix3d Scaling(double s, Point3d center)
        {
            Vector3d c = center - Point3d.Origin;
            Matrix3d scale = FromFrame(Point3d.Origin, new Vector3d(s, 0, 0), new Vector3d(0, s, 0), new Vector3d(0, 0, s));
            return Displacement(c).PostMultiplyBy(scale).PostMultiplyBy(Displacement(c.Negate()));
        }

        /// <summary>Counter-clockwise rotation by angle (radians) about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            double len = axis.Length;
            double x = axis.X / len, y = axis.Y / len, z = axis.Z / len;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Matrix3d rotation = new Matrix3d(new double[]
            {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
                0, 0, 0, 1
            });
            Vector3d v = center - Point3d.Origin;
            return Displacement(v).PostMultiplyBy(rotation).PostMultiplyBy(Displacement(v.Negate()));
        }

        /// <summary>The matrix that carries the "from" frame onto the "to" frame.</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
                                                     Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return FromFrame(toOrigin, toXAxis, toYAxis, toZAxis).PostMultiplyBy(FromFrame(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse());
        }

        /// <summary>This matrix times rightSide: rightSide acts first.</summary>
        public Matrix3d PostMultiplyBy(Matrix3d rightSide)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += this[i, k] * rightSide[k, j];
            return new Matrix3d(r);
        }

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(
            new Point3d(this[0, 3], this[1, 3], this[2, 3]),
            new Vector3d(this[0, 0], this[1, 0], this[2, 0]),
            new Vector3d(this[0, 1], this[1, 1], this[2, 1]),
            new Vector3d(this[0, 2], this[1, 2], this[2, 2]));

        /// <summary>Inverse of an affine matrix (linear part by cofactors, then the translation).</summary>
        private Matrix3d Inverse()
        {
            // Inverse is private in this stub, while AutoCAD's Matrix3d.Inverse is public. It
            // inverts only the 3x3 linear part by cofactors, then the translation, and sets the
            // bottom row to 0 0 0 1. This is enough for the frame matrices that
            // AlignCoordinateSystem passes in.
            double a = this[0, 0], b = this[0, 1], c = this[0, 2];
            double d = this[1, 0], e = this[1, 1], f = this[1, 2];
            double g = this[2, 0], h = this[2, 1], k = this[2, 2];
            double det = a * (e * k - f * h) - b * (d * k - f * g) + c * (d * h - e * g);
            double[] i3 =
            {
                (e * k - f * h) / det, (c * h - b * k) / det, (b * f - c * e) / det,
                (f * g - d * k) / det, (a * k - c * g) / det, (c * d - a * f) / det,
                (d * h - e * g) / det, (b * g - a * h) / det, (a * e - b * d) / det
            };
            double[] r = new double[16];
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                    r[row * 4 + col] = i3[row * 3 + col];
                r[row * 4 + 3] = -(i3[row * 3] * this[0, 3] + i3[row * 3 + 1] * this[1, 3] + i3[row * 3 + 2] * this[2, 3]);
            }
            r[15] = 1;
            return new Matrix3d(r);
        }

        internal T Apply<T>(double x, double y, double z, double w, Func<double, double, double, T> make)
        {
            return make(this[0, 0] * x + this[0, 1] * y + this[0, 2] * z + this[0, 3] * w,
                        this[1, 0] * x + this[1, 1] * y + this[1, 2] * z + this[1, 3] * w,
                        this[2, 0] * x + this[2, 1] * y + this[2, 2] * z + this[2, 3] * w);
        }
    }

    public class Tolerance
    {
        public static Tolerance Global { get; } = new Tolerance();

        public double EqualPoint => 1e-10;
    }
}
