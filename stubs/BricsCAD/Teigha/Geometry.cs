// Stand-in for BricsCAD's .NET API (Teigha.Geometry): points, vectors and 4x4 matrices with real
// math, written from what the plug-ins call. Not the maker's code.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Teigha.Geometry
{
    /// <summary>
    /// The equality limit for points (their distance).
    /// </summary>
    public struct Tolerance
    {
        /// <summary>
        /// This stub has only a private one-value constructor and no EqualVector. The public Teigha
        /// Tolerance has a public constructor that takes both the vector and the point limit.
        /// </summary>
        private Tolerance(double equalPoint)
        {
            EqualPoint = equalPoint;
        }

        public double EqualPoint { get; }

        public static Tolerance Global { get; } = new Tolerance(1e-10);
    }

    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>
        /// The angle between the two vectors, 0..π, without sign.
        /// </summary>
        public double GetAngleTo(Vector2d vector)
        {
            double lengths = Length * vector.Length;
            if (lengths == 0)
                return 0;
            double cos = (X * vector.X + Y * vector.Y) / lengths;
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        /// <summary>
        /// Rotates counter-clockwise by the angle in radians.
        /// </summary>
        public Vector2d RotateBy(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Vector2d(X * c - Y * s, X * s + Y * c);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }

    public struct Point3d : IEquatable<Point3d>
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

        public Point3d TransformBy(Matrix3d leftSide) => leftSide.Apply(this);

        public Vector3d GetVectorTo(Point3d point) => point - this;

        public double DistanceTo(Point3d point) => (point - this).Length;

        public bool IsEqualTo(Point3d point) => IsEqualTo(point, Tolerance.Global);

        public bool IsEqualTo(Point3d point, Tolerance tolerance) => DistanceTo(point) <= tolerance.EqualPoint;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    public struct Vector3d : IEquatable<Vector3d>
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

        public Vector3d TransformBy(Matrix3d leftSide) => leftSide.Apply(this);

        /// <summary>
        /// The unit vector; a zero vector stays zero.
        /// </summary>
        public Vector3d GetNormal()
        {
            double length = Length;
            return length == 0 ? this : new Vector3d(X / length, Y / length, Z / length);
        }

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>
        /// The angle between the two vectors, 0..π.
        /// </summary>
        public double GetAngleTo(Vector3d vector)
        {
            double lengths = Length * vector.Length;
            if (lengths == 0)
                return 0;
            double cos = DotProduct(vector) / lengths;
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        /// <summary>
        /// Rotates by the angle in radians about the axis, counter-clockwise when the axis points
        /// at the viewer (right-hand rule).
        /// </summary>
        public Vector3d RotateBy(double angle, Vector3d axis) => Matrix3d.Rotation(angle, axis, Point3d.Origin).Apply(this);

        public Vector3d MultiplyBy(double value) => new Vector3d(X * value, Y * value, Z * value);

        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => a.Negate();
        public static Vector3d operator *(Vector3d a, double d) => a.MultiplyBy(d);
        public static Vector3d operator *(double d, Vector3d a) => a.MultiplyBy(d);

        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    public struct CoordinateSystem3d
    {
        internal CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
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
    /// A 4x4 transform that acts on column vectors: p' = M·p. Element (r, c) is row r, column c;
    /// the translation is in column 3. A default or parameterless Matrix3d is the identity.
    /// </summary>
    public struct Matrix3d : IEquatable<Matrix3d>
    {
        // Null stands for the identity, so default(Matrix3d) is the identity too.
        private readonly double[] m;

        public Matrix3d()
        {
            m = null;
        }

        /// <summary>
        /// Takes 16 values in row-major order.
        /// </summary>
        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16)
                throw new ArgumentException("A Matrix3d needs 16 values.", nameof(data));
            m = (double[])data.Clone();
        }

        public static Matrix3d Identity => new Matrix3d();

        public double get_ElementAt(int row, int column)
        {
            if (row < 0 || row > 3 || column < 0 || column > 3)
                throw new ArgumentOutOfRangeException(row < 0 || row > 3 ? nameof(row) : nameof(column));
            return m == null ? (row == column ? 1 : 0) : m[row * 4 + column];
        }

        public double[] ToArray()
        {
            var data = new double[16];
            for (int i = 0; i < 16; i++)
                data[i] = get_ElementAt(i / 4, i % 4);
            return data;
        }

        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(new Point3d(E(0, 3), E(1, 3), E(2, 3)),
                                   new Vector3d(E(0, 0), E(1, 0), E(2, 0)),
                                   new Vector3d(E(0, 1), E(1, 1), E(2, 1)),
                                   new Vector3d(E(0, 2), E(1, 2), E(2, 2)));

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting on [M | I].
            double[,] a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                    a[r, c] = E(r, c);
                a[r, 4 + r] = 1;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                if (Math.Abs(a[pivot, col]) < 1e-300)
                    throw new InvalidOperationException("The matrix is singular and has no inverse.");
                if (pivot != col)
                    for (int c = 0; c < 8; c++)
                        (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                double p = a[col, col];
                for (int c = 0; c < 8; c++)
                    a[col, c] /= p;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col || a[r, col] == 0)
                        continue;
                    double f = a[r, col];
                    for (int c = 0; c < 8; c++)
                        a[r, c] -= f * a[col, c];
                }
            }
            var data = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    data[r * 4 + c] = a[r, 4 + c];
            return new Matrix3d(data);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var data = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                        sum += a.E(r, k) * b.E(k, c);
                    data[r * 4 + c] = sum;
                }
            return new Matrix3d(data);
        }

        public static Matrix3d Displacement(Vector3d vector) =>
            new Matrix3d(new double[] { 1, 0, 0, vector.X, 0, 1, 0, vector.Y, 0, 0, 1, vector.Z, 0, 0, 0, 1 });

        /// <summary>
        /// Rotation by the angle in radians about the axis through the center (right-hand rule).
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            if (u.Length == 0)
                throw new ArgumentException("The rotation axis has zero length.", nameof(axis));
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            double[] r =
            {
                t * x * x + c,     t * x * y - s * z, t * x * z + s * y,
                t * x * y + s * z, t * y * y + c,     t * y * z - s * x,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c
            };
            // Translation keeps the center fixed: p' = R(p - c) + c.
            double tx = center.X - (r[0] * center.X + r[1] * center.Y + r[2] * center.Z);
            double ty = center.Y - (r[3] * center.X + r[4] * center.Y + r[5] * center.Z);
            double tz = center.Z - (r[6] * center.X + r[7] * center.Y + r[8] * center.Z);
            return new Matrix3d(new double[] { r[0], r[1], r[2], tx, r[3], r[4], r[5], ty, r[6], r[7], r[8], tz, 0, 0, 0, 1 });
        }

        /// <summary>
        /// The matrix that maps the "from" coordinate system onto the "to" system: a point with
        /// coordinates (a, b, c) in the first ends at the same (a, b, c) in the second.
        /// </summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
                                                     Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return PlaneToWorld(toOrigin, toXAxis, toYAxis, toZAxis) * PlaneToWorld(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();
        }

        internal static Matrix3d PlaneToWorld(Point3d origin, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, origin.X, x.Y, y.Y, z.Y, origin.Y, x.Z, y.Z, z.Z, origin.Z, 0, 0, 0, 1 });

        internal Point3d Apply(Point3d p)
        {
            if (m == null)
                return p;
            double x = m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3];
            double y = m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7];
            double z = m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11];
            double w = m[12] * p.X + m[13] * p.Y + m[14] * p.Z + m[15];
            return w == 1 || w == 0 ? new Point3d(x, y, z) : new Point3d(x / w, y / w, z / w);
        }

        internal Vector3d Apply(Vector3d v)
        {
            if (m == null)
                return v;
            return new Vector3d(m[0] * v.X + m[1] * v.Y + m[2] * v.Z,
                                m[4] * v.X + m[5] * v.Y + m[6] * v.Z,
                                m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }

        private double E(int row, int column) => m == null ? (row == column ? 1 : 0) : m[row * 4 + column];

        public bool Equals(Matrix3d other)
        {
            for (int i = 0; i < 16; i++)
                if (E(i / 4, i % 4) != other.E(i / 4, i % 4))
                    return false;
            return true;
        }

        public override bool Equals(object obj) => obj is Matrix3d other && Equals(other);

        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 16; i++)
                hash = hash * 31 + E(i / 4, i % 4).GetHashCode();
            return hash;
        }

        public override string ToString() =>
            "(" + string.Join(",", Array.ConvertAll(ToArray(), d => d.ToString(CultureInfo.InvariantCulture))) + ")";
    }

    public class Point3dCollection : Collection<Point3d>
    {
    }

    /// <summary>
    /// The arbitrary axis rule of DXF: the object coordinate system of a planar entity follows from
    /// its normal alone.
    /// </summary>
    internal static class Ocs
    {
        public static Matrix3d ToWorld(Vector3d normal, double elevation)
        {
            Vector3d z = normal.GetNormal();
            Vector3d x = (Math.Abs(z.X) < 1.0 / 64 && Math.Abs(z.Y) < 1.0 / 64)
                ? Vector3d.YAxis.CrossProduct(z).GetNormal()
                : Vector3d.ZAxis.CrossProduct(z).GetNormal();
            Vector3d y = z.CrossProduct(x).GetNormal();
            return Matrix3d.PlaneToWorld(Point3d.Origin + z * elevation, x, y, z);
        }
    }
}
