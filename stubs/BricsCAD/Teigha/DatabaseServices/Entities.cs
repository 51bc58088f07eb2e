// Stand-in for BricsCAD's .NET API (Teigha.DatabaseServices): the drawing's entities with real
// geometry (transforms, extents, line intersections, block references and explode). Written from
// the plug-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Models drawing entities that carry their own geometry. Each subclass keeps its points in
    /// fields and maps them through a matrix in TransformBy. It also supplies the points whose box
    /// becomes Bounds and GeometricExtents, and the straight edges that IntersectWith tests pair by
    /// pair. Setters call WillChange before they write a field. Block references hold a placement
    /// matrix and reach their block's entities through ObjectId.Object, cloning and transforming
    /// each one to give extents, edges and exploded copies.
    /// </summary>
    public abstract class Entity : DBObject
    {
        private ObjectId layerId;
        private int colorIndex = 256;

        /// <summary>
        /// The colour index: 1-255, 0 for "by block", 256 for "by layer" (the default).
        /// </summary>
        public int ColorIndex
        {
            get => colorIndex;
            set
            {
                if (value < 0 || value > 256)
                    throw new ArgumentOutOfRangeException(nameof(value));
                WillChange();
                colorIndex = value;
            }
        }

        public ObjectId LayerId
        {
            get => layerId;
            set
            {
                WillChange();
                layerId = value;
            }
        }

        /// <summary>
        /// doSubents is ignored here, unlike BricsCAD's API, where a true value also applies the
        /// new layer to the entity's subentities.
        /// </summary>
        public void SetLayerId(ObjectId newValue, bool doSubents) => LayerId = newValue;

        /// <summary>
        /// Takes the current layer (and, per entity type, other defaults) from the working
        /// database.
        /// </summary>
        public void SetDatabaseDefaults() => SetDatabaseDefaults(HostApplicationServices.WorkingDatabase);

        public virtual void SetDatabaseDefaults(Database database)
        {
            LayerId = database.Clayer;
            ColorIndex = 256;
        }

        public abstract void TransformBy(Matrix3d transform);

        /// <summary>
        /// The world box around the entity; an entity without geometry throws.
        /// </summary>
        public Extents3d GeometricExtents => Bounds ?? throw new InvalidOperationException("eInvalidExtents: the entity has no extents.");

        public Extents3d? Bounds => Extents3d.FromPoints(ExtentPoints());

        /// <summary>
        /// Adds the points where the straight edges of this entity and the other meet (for
        /// overlapping edges, the ends of the overlap). Curved edges are not intersected.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            // intersectType and both graphic system markers are ignored, so segments are never
            // extended past their ends, unlike the real API, where Intersect values other than
            // OnBothOperands extend one or both entities before intersecting.
            if (entityPointer == null)
                throw new ArgumentNullException(nameof(entityPointer));
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            foreach (var a in Edges())
                foreach (var b in entityPointer.Edges())
                    foreach (var point in SegmentIntersections(a[0], a[1], b[0], b[1]))
                        if (!points.Any(p => p.IsEqualTo(point)))
                            points.Add(point);
        }

        internal bool IsOnLockedLayer => layerId.Object is LayerTableRecord layer && layer.IsLocked;

        /// <summary>
        /// Points whose box is the entity's box.
        /// </summary>
        internal abstract IEnumerable<Point3d> ExtentPoints();

        /// <summary>
        /// The straight edges, as start/end pairs.
        /// </summary>
        internal virtual IEnumerable<Point3d[]> Edges() => Enumerable.Empty<Point3d[]>();

        private static IEnumerable<Point3d> SegmentIntersections(Point3d a0, Point3d a1, Point3d b0, Point3d b1)
        {
            double tol = Tolerance.Global.EqualPoint;
            Vector3d d1 = a1 - a0, d2 = b1 - b0, r = b0 - a0;
            double len1 = d1.Length, len2 = d2.Length;
            if (len1 <= tol || len2 <= tol)
                yield break;
            Vector3d n = d1.CrossProduct(d2);
            if (n.Length <= tol * Math.Max(len1, len2))
            {
                // Parallel: only collinear segments meet, along their overlap.
                if (r.CrossProduct(d1).Length / len1 > tol)
                    yield break;
                double s0 = r.DotProduct(d1) / (len1 * len1);
                double s1 = (b1 - a0).DotProduct(d1) / (len1 * len1);
                double lo = Math.Max(0, Math.Min(s0, s1)), hi = Math.Min(1, Math.Max(s0, s1));
                double eps = tol / len1;
                if (lo > hi + eps)
                    yield break;
                yield return a0 + d1 * lo;
                if (hi - lo > eps)
                    yield return a0 + d1 * hi;
                yield break;
            }
            // Lines that do not share a plane do not meet.
            if (Math.Abs(r.DotProduct(n)) / n.Length > tol)
                yield break;
            double nn = n.DotProduct(n);
            double s = r.CrossProduct(d2).DotProduct(n) / nn;
            double t = r.CrossProduct(d1).DotProduct(n) / nn;
            if (s < -tol / len1 || s > 1 + tol / len1 || t < -tol / len2 || t > 1 + tol / len2)
                yield break;
            yield return a0 + d1 * s;
        }
    }

    public abstract class Curve : Entity
    {
        public abstract Point3d StartPoint { get; set; }

        public abstract Point3d EndPoint { get; set; }
    }

    public class Line : Curve
    {
        private Point3d startPoint;
        private Point3d endPoint;

        public Line(Point3d pointer1, Point3d pointer2)
        {
            startPoint = pointer1;
            endPoint = pointer2;
        }

        public override Point3d StartPoint
        {
            get => startPoint;
            set
            {
                WillChange();
                startPoint = value;
            }
        }

        public override Point3d EndPoint
        {
            get => endPoint;
            set
            {
                WillChange();
                endPoint = value;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            WillChange();
            startPoint = startPoint.TransformBy(transform);
            endPoint = endPoint.TransformBy(transform);
        }

        internal override IEnumerable<Point3d> ExtentPoints() => new[] { startPoint, endPoint };

        internal override IEnumerable<Point3d[]> Edges() => new[] { new[] { startPoint, endPoint } };
    }

    /// <summary>
    /// A planar polyline: 2D vertices in the plane given by Normal and Elevation (DXF's object
    /// coordinate system). Bulges and widths are not kept: the edges are straight.
    /// </summary>
    public class Polyline : Curve
    {
        private List<Point2d> vertices = new List<Point2d>();
        private Vector3d normal = Vector3d.ZAxis;
        private double elevation;
        private bool closed;

        public int NumberOfVertices => vertices.Count;

        public bool Closed
        {
            get => closed;
            set
            {
                WillChange();
                closed = value;
            }
        }

        public Vector3d Normal
        {
            get => normal;
            set
            {
                WillChange();
                normal = value.GetNormal();
            }
        }

        public double Elevation
        {
            get => elevation;
            set
            {
                WillChange();
                elevation = value;
            }
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            if (index < 0 || index > vertices.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            WillChange();
            vertices.Insert(index, pt);
        }

        public Point3d GetPoint3dAt(int index) => ToWorld(vertices[index]);

        public override Point3d StartPoint
        {
            get => GetPoint3dAt(0);
            set => SetPointAt(0, value);
        }

        public override Point3d EndPoint
        {
            get => GetPoint3dAt(vertices.Count - 1);
            set => SetPointAt(vertices.Count - 1, value);
        }

        public override void TransformBy(Matrix3d transform)
        {
            WillChange();
            var ocs = Ocs.ToWorld(normal, elevation);
            var world = vertices.Select(v => ToWorld(v).TransformBy(transform)).ToList();
            Vector3d x = ocs.CoordinateSystem3d.Xaxis.TransformBy(transform);
            Vector3d y = ocs.CoordinateSystem3d.Yaxis.TransformBy(transform);
            normal = x.CrossProduct(y).GetNormal();
            // The plane's own origin point stays on the plane, so it gives the new elevation.
            Point3d onPlane = ocs.CoordinateSystem3d.Origin.TransformBy(transform);
            elevation = (onPlane - Point3d.Origin).DotProduct(normal);
            var toPlane = Ocs.ToWorld(normal, 0).Inverse();
            for (int i = 0; i < vertices.Count; i++)
            {
                var p = world[i].TransformBy(toPlane);
                vertices[i] = new Point2d(p.X, p.Y);
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints() => vertices.Select(ToWorld);

        internal override IEnumerable<Point3d[]> Edges()
        {
            for (int i = 0; i + 1 < vertices.Count; i++)
                yield return new[] { GetPoint3dAt(i), GetPoint3dAt(i + 1) };
            if (closed && vertices.Count > 2)
                yield return new[] { GetPoint3dAt(vertices.Count - 1), GetPoint3dAt(0) };
        }

        internal override void CopyLists()
        {
            vertices = new List<Point2d>(vertices);
        }

        private Point3d ToWorld(Point2d point) => new Point3d(point.X, point.Y, 0).TransformBy(Ocs.ToWorld(normal, elevation));

        private void SetPointAt(int index, Point3d point)
        {
            WillChange();
            var p = point.TransformBy(Ocs.ToWorld(normal, elevation).Inverse());
            vertices[index] = new Point2d(p.X, p.Y);
        }
    }

    /// <summary>
    /// A circle (read from DXF files).
    /// </summary>
    public class Circle : Curve
    {
        private Point3d center;
        private double radius;
        private Vector3d normal = Vector3d.ZAxis;

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            this.center = center;
            this.normal = normal.GetNormal();
            this.radius = radius;
        }

        /// <summary>
        /// The point at angle 0 (on the X axis of the circle's plane).
        /// </summary>
        public override Point3d StartPoint
        {
            get => center + Ocs.ToWorld(normal, 0).CoordinateSystem3d.Xaxis * radius;
            set => throw new NotSupportedException("A circle has no settable start point.");
        }

        public override Point3d EndPoint
        {
            get => StartPoint;
            set => throw new NotSupportedException("A circle has no settable end point.");
        }

        public override void TransformBy(Matrix3d transform)
        {
            WillChange();
            var axes = Ocs.ToWorld(normal, 0).CoordinateSystem3d;
            Vector3d x = axes.Xaxis.TransformBy(transform), y = axes.Yaxis.TransformBy(transform);
            center = center.TransformBy(transform);
            radius *= x.Length;
            normal = x.CrossProduct(y).GetNormal();
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            // Along each world axis the circle reaches r·sqrt(1 - n²) from its center.
            var d = new Vector3d(radius * Math.Sqrt(Math.Max(0, 1 - normal.X * normal.X)),
                                 radius * Math.Sqrt(Math.Max(0, 1 - normal.Y * normal.Y)),
                                 radius * Math.Sqrt(Math.Max(0, 1 - normal.Z * normal.Z)));
            return new[] { center - d, center + d };
        }
    }

    /// <summary>
    /// A three- or four-sided planar face (DXF 3DFACE).
    /// </summary>
    public class Face : Entity
    {
        private Point3d[] vertices = new Point3d[4];
        private bool[] edgeVisible = { true, true, true, true };

        public Face(Point3d pointer0, Point3d pointer1, Point3d pointer2, Point3d pointer3,
                    bool edge1Visibility, bool edge2Visibility, bool edge3Visibility, bool edge4Visibility)
        {
            vertices = new[] { pointer0, pointer1, pointer2, pointer3 };
            edgeVisible = new[] { edge1Visibility, edge2Visibility, edge3Visibility, edge4Visibility };
        }

        public override void TransformBy(Matrix3d transform)
        {
            WillChange();
            for (int i = 0; i < 4; i++)
                vertices[i] = vertices[i].TransformBy(transform);
        }

        internal override IEnumerable<Point3d> ExtentPoints() => vertices;

        internal override IEnumerable<Point3d[]> Edges()
        {
            for (int i = 0; i < 4; i++)
                if (edgeVisible[i] && !vertices[i].IsEqualTo(vertices[(i + 1) % 4]))
                    yield return new[] { vertices[i], vertices[(i + 1) % 4] };
        }

        internal override void CopyLists()
        {
            vertices = (Point3d[])vertices.Clone();
            edgeVisible = (bool[])edgeVisible.Clone();
        }
    }

    public enum AttachmentPoint
    {
        TopLeft = 1,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6
    }

    /// <summary>
    /// Paragraph text. Location is the attachment point; the text runs along Direction.
    /// </summary>
    public class MText : Entity
    {
        private Point3d location;
        private Vector3d direction = Vector3d.XAxis;
        private Vector3d normal = Vector3d.ZAxis;
        private double width;
        private double textHeight = 2.5;
        private string contents = string.Empty;
        private ObjectId textStyleId;
        private AttachmentPoint attachment = AttachmentPoint.TopLeft;

        public Point3d Location
        {
            get => location;
            set
            {
                WillChange();
                location = value;
            }
        }

        public Vector3d Direction
        {
            get => direction;
            set
            {
                WillChange();
                direction = value.GetNormal();
            }
        }

        /// <summary>
        /// The width of the text box; 0 lets each line run as long as it is.
        /// </summary>
        public double Width
        {
            get => width;
            set
            {
                WillChange();
                width = value;
            }
        }

        public double TextHeight
        {
            get => textHeight;
            set
            {
                WillChange();
                textHeight = value;
            }
        }

        public string Contents
        {
            get => contents;
            set
            {
                WillChange();
                contents = value ?? string.Empty;
            }
        }

        public ObjectId TextStyleId
        {
            get => textStyleId;
            set
            {
                WillChange();
                textStyleId = value;
            }
        }

        public AttachmentPoint Attachment
        {
            get => attachment;
            set
            {
                WillChange();
                attachment = value;
            }
        }

        /// <summary>
        /// Also takes the current text style and text height, and attaches at the top left.
        /// </summary>
        public override void SetDatabaseDefaults(Database database)
        {
            base.SetDatabaseDefaults(database);
            TextStyleId = database.Textstyle;
            TextHeight = database.Textsize;
            Attachment = AttachmentPoint.TopLeft;
        }

        public override void TransformBy(Matrix3d transform)
        {
            WillChange();
            Vector3d d = direction.TransformBy(transform);
            double scale = d.Length;
            location = location.TransformBy(transform);
            direction = d.GetNormal();
            normal = normal.TransformBy(transform).GetNormal();
            width *= scale;
            textHeight *= scale;
        }

        /// <summary>
        /// A box of the text's width (or, without one, 0.6 × height per character of the longest
        /// line) and line count (lines 5/3 of the height apart), placed by the attachment point.
        /// </summary>
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            var lines = contents.Replace("\\P", "\n").Split('\n');
            double boxWidth = width > 0 ? width : lines.Max(l => l.Length) * textHeight * 0.6;
            double boxHeight = textHeight * (1 + (lines.Length - 1) * 5.0 / 3.0);
            int column = ((int)attachment - 1) % 3, row = ((int)attachment - 1) / 3;
            double left = -boxWidth * column / 2.0;
            double top = row == 0 ? 0 : row == 1 ? boxHeight / 2 : boxHeight;
            Vector3d up = normal.CrossProduct(direction).GetNormal();
            foreach (var x in new[] { left, left + boxWidth })
                foreach (var y in new[] { top, top - boxHeight })
                    yield return location + direction * x + up * y;
        }
    }

    /// <summary>
    /// A solid; CreateFrustum makes a frustum along Z centred on the origin, which TransformBy
    /// then places.
    /// </summary>
    public class Solid3d : Entity
    {
        private bool hasShape;
        private double height;
        private double xRadius;
        private double yRadius;
        private double topXRadius;
        private Matrix3d transform;

        /// <summary>
        /// The base ellipse (radii xRadius, yRadius) lies at z = -height/2, the top one (topXRadius
        /// and the same ratio) at z = +height/2.
        /// </summary>
        public void CreateFrustum(double height, double xRadius, double yRadius, double topXRadius)
        {
            if (height <= 0 || xRadius < 0 || yRadius < 0 || topXRadius < 0 || xRadius == 0 && topXRadius == 0)
                throw new ArgumentException("eInvalidInput: the frustum has no volume.");
            WillChange();
            hasShape = true;
            this.height = height;
            this.xRadius = xRadius;
            this.yRadius = yRadius;
            this.topXRadius = topXRadius;
            transform = Matrix3d.Identity;
        }

        public override void TransformBy(Matrix3d transform)
        {
            WillChange();
            this.transform = transform * this.transform;
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            if (!hasShape)
                yield break;
            double ratio = xRadius == 0 ? 1 : yRadius / xRadius;
            const int steps = 72;
            for (int i = 0; i < steps; i++)
            {
                double a = 2 * Math.PI * i / steps;
                yield return new Point3d(xRadius * Math.Cos(a), yRadius * Math.Sin(a), -height / 2).TransformBy(transform);
                yield return new Point3d(topXRadius * Math.Cos(a), topXRadius * ratio * Math.Sin(a), height / 2).TransformBy(transform);
            }
        }
    }

    /// <summary>
    /// An insert of a block definition. BlockTransform maps the block's coordinates to the world:
    /// the block's origin lands on Position.
    /// </summary>
    public class BlockReference : Entity
    {
        private ObjectId blockTableRecord;
        // Maps block coordinates (taken relative to the block's origin) to the world.
        private Matrix3d placement;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            this.blockTableRecord = blockTableRecord;
            placement = Matrix3d.Displacement(position - Point3d.Origin);
        }

        public ObjectId BlockTableRecord
        {
            get => blockTableRecord;
            set
            {
                WillChange();
                blockTableRecord = value;
            }
        }

        public string Name => Block?.Name ?? string.Empty;

        public Point3d Position
        {
            get => Point3d.Origin.TransformBy(placement);
            set
            {
                WillChange();
                placement = Matrix3d.Displacement(value - Position) * placement;
            }
        }

        public Matrix3d BlockTransform => placement * Matrix3d.Displacement(Point3d.Origin - (Block?.Origin ?? Point3d.Origin));

        public override void TransformBy(Matrix3d transform)
        {
            WillChange();
            placement = transform * placement;
        }

        /// <summary>
        /// Adds a transformed copy of each entity of the block to the space that holds this
        /// reference. The reference itself stays.
        /// </summary>
        public void ExplodeToOwnerSpace()
        {
            if (!(OwnerId.Object is BlockTableRecord owner))
                throw new InvalidOperationException("eNotInDatabase: the reference is not in a block.");
            foreach (var entity in TransformedContents())
                owner.AppendEntity(entity);
        }

        internal void SetPlacement(Matrix3d value) => placement = value;

        internal override IEnumerable<Point3d> ExtentPoints() => TransformedContents().SelectMany(e => e.ExtentPoints());

        internal override IEnumerable<Point3d[]> Edges() => TransformedContents().SelectMany(e => e.Edges());

        private BlockTableRecord Block => blockTableRecord.Object as BlockTableRecord;

        private IEnumerable<Entity> TransformedContents()
        {
            var block = Block;
            if (block == null)
                yield break;
            var toWorld = BlockTransform;
            foreach (var id in block)
            {
                if (!(id.Object is Entity entity))
                    continue;
                var copy = (Entity)entity.Clone();
                copy.TransformBy(toWorld);
                yield return copy;
            }
        }
    }
}
