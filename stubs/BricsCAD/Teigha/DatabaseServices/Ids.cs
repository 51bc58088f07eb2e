// Stand-in for BricsCAD's .NET API (Teigha.DatabaseServices): handles, object ids and small value
// types of the in-memory drawing. Written from the plug-ins' calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    /// <summary>
    /// How IntersectWith treats the two entities; only their real extent is supported.
    /// </summary>
    public enum Intersect
    {
        OnBothOperands
    }

    /// <summary>
    /// A drawing-wide object number. ToString gives it in hexadecimal, e.g. 419 gives "1A3".
    /// </summary>
    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public bool Equals(Handle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Handle h && Equals(h);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Names one object of one database. The default value is ObjectId.Null.
    /// </summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly Database database;
        private readonly long handle;

        internal ObjectId(Database database, long handle)
        {
            this.database = database;
            this.handle = handle;
        }

        public static ObjectId Null => default;

        public Handle Handle => new Handle(handle);

        public Database Database => database;

        public bool IsNull => database == null || handle == 0;

        /// <summary>
        /// True while the object is in its database (erased objects included).
        /// </summary>
        public bool IsValid => !IsNull && database.Find(handle) != null;

        public bool IsErased => IsValid && database.Find(handle).IsErased;

        internal DBObject Object => IsNull ? null : database.Find(handle);

        public bool Equals(ObjectId other) => ReferenceEquals(database, other.database) && handle == other.handle
                                              || IsNull && other.IsNull;
        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
        public override int GetHashCode() => IsNull ? 0 : handle.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + handle.ToString(CultureInfo.InvariantCulture) + ")";
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject)
        {
            DBObject = dbObject;
        }

        public DBObject DBObject { get; }
    }

    /// <summary>
    /// An axis-aligned box in world coordinates.
    /// </summary>
    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d point)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, point.X), Math.Min(MinPoint.Y, point.Y), Math.Min(MinPoint.Z, point.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, point.X), Math.Max(MaxPoint.Y, point.Y), Math.Max(MaxPoint.Z, point.Z));
        }

        internal static Extents3d? FromPoints(IEnumerable<Point3d> points)
        {
            Extents3d? result = null;
            foreach (var point in points)
            {
                if (result == null)
                {
                    result = new Extents3d(point, point);
                    continue;
                }
                var extents = result.Value;
                extents.AddPoint(point);
                result = extents;
            }
            return result;
        }

        public override string ToString() => $"({MinPoint},{MaxPoint})";
    }

    /// <summary>
    /// One item of a result buffer: a DXF group code and its value.
    /// </summary>
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        public override string ToString() => $"({TypeCode},{Convert.ToString(Value, CultureInfo.InvariantCulture)})";
    }

    /// <summary>
    /// DXF group codes for the values kept in result buffers.
    /// </summary>
    public enum DxfCode
    {
        Text = 1
    }

    /// <summary>
    /// A list of typed values, as kept in Xrecords.
    /// </summary>
    public sealed class ResultBuffer
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer()
        {
        }

        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Add(TypedValue value) => values.Add(value);

        public TypedValue[] AsArray() => values.ToArray();

        internal ResultBuffer Copy() => new ResultBuffer(values.ToArray());
    }
}
