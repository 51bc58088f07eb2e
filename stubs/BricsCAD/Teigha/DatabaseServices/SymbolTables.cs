// Stand-in for BricsCAD's .NET API (Teigha.DatabaseServices): symbol tables (blocks, layers, text
// styles, viewports) and their records. Written from the plug-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Records kept by name; names are compared without case, erased records are left out.
    /// </summary>
    public abstract class SymbolTable : DBObject
    {
        private List<ObjectId> records = new List<ObjectId>();

        public bool Has(string key) => FindRecord(key) != null;

        public ObjectId this[string key] =>
            FindRecord(key)?.ObjectId ?? throw new ArgumentException("eKeyNotFound: the table has no record " + key + ".", nameof(key));

        /// <summary>
        /// Adds the record to the table and the database. The name must be new to the table.
        /// </summary>
        public ObjectId Add(SymbolTableRecord value)
        {
            if (Database == null)
                throw new InvalidOperationException("eNoDatabase: the table is not in a database.");
            if (value == null || !Accepts(value))
                throw new ArgumentException("eWrongObjectType: the record does not belong in this table.", nameof(value));
            if (string.IsNullOrEmpty(value.Name))
                throw new ArgumentException("eInvalidInput: the record has no name.", nameof(value));
            if (Has(value.Name))
                throw new ArgumentException("eDuplicateRecordName: the table already has " + value.Name + ".", nameof(value));
            WillChange();
            var id = Database.AddObject(value, ObjectId);
            records.Add(id);
            return id;
        }

        internal abstract bool Accepts(SymbolTableRecord record);

        internal SymbolTableRecord FindRecord(string name)
        {
            foreach (var id in records)
                if (!id.IsErased && id.Object is SymbolTableRecord record && string.Equals(record.Name, name, StringComparison.OrdinalIgnoreCase))
                    return record;
            return null;
        }

        internal override void CopyLists()
        {
            records = new List<ObjectId>(records);
        }

        internal override void RemoveOwned(ObjectId id)
        {
            records.Remove(id);
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        private string name = string.Empty;

        public string Name
        {
            get => name;
            set
            {
                WillChange();
                name = value;
            }
        }
    }

    public class BlockTable : SymbolTable
    {
        internal override bool Accepts(SymbolTableRecord record) => record is BlockTableRecord;
    }

    public class LayerTable : SymbolTable
    {
        internal override bool Accepts(SymbolTableRecord record) => record is LayerTableRecord;
    }

    public class TextStyleTable : SymbolTable
    {
        internal override bool Accepts(SymbolTableRecord record) => record is TextStyleTableRecord;
    }

    public class ViewportTable : SymbolTable
    {
        internal override bool Accepts(SymbolTableRecord record) => record is ViewportTableRecord;
    }

    /// <summary>
    /// A block definition (model space is one): enumerating it gives the ids of its entities, in
    /// the order they were appended, without the erased ones.
    /// </summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        private List<ObjectId> entities = new List<ObjectId>();
        private Point3d origin = Point3d.Origin;

        /// <summary>
        /// The base point: the point of the block that lands on a reference's position.
        /// </summary>
        public Point3d Origin
        {
            get => origin;
            set
            {
                WillChange();
                origin = value;
            }
        }

        public ObjectId AppendEntity(Entity entity)
        {
            if (Database == null)
                throw new InvalidOperationException("eNoDatabase: the block is not in a database.");
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            WillChange();
            var id = Database.AddObject(entity, ObjectId);
            entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void CopyLists()
        {
            entities = new List<ObjectId>(entities);
        }

        internal override void RemoveOwned(ObjectId id)
        {
            entities.Remove(id);
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private Color color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        private bool isLocked;

        public Color Color
        {
            get => color;
            set
            {
                WillChange();
                color = value ?? throw new ArgumentNullException(nameof(value));
            }
        }

        /// <summary>
        /// Entities on a locked layer can't be opened for write (unless forced).
        /// </summary>
        public bool IsLocked
        {
            get => isLocked;
            set
            {
                WillChange();
                isLocked = value;
            }
        }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        private FontDescriptor font;
        private double priorSize;

        public FontDescriptor Font
        {
            get => font;
            set
            {
                WillChange();
                font = value;
            }
        }

        /// <summary>
        /// The text height last used with the style.
        /// </summary>
        public double PriorSize
        {
            get => priorSize;
            set
            {
                WillChange();
                priorSize = value;
            }
        }
    }

    /// <summary>
    /// What a view shows: the target point, the direction it is seen from (pointing from the
    /// target toward the viewer), the size and the twist angle.
    /// </summary>
    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        private double height;
        private double width;
        private Point3d target;
        private Vector3d viewDirection = Vector3d.ZAxis;
        private double viewTwist;

        public double Height
        {
            get => height;
            set
            {
                WillChange();
                height = value;
            }
        }

        public double Width
        {
            get => width;
            set
            {
                WillChange();
                width = value;
            }
        }

        public Point3d Target
        {
            get => target;
            set
            {
                WillChange();
                target = value;
            }
        }

        public Vector3d ViewDirection
        {
            get => viewDirection;
            set
            {
                WillChange();
                viewDirection = value;
            }
        }

        public double ViewTwist
        {
            get => viewTwist;
            set
            {
                WillChange();
                viewTwist = value;
            }
        }

        internal void CopyViewFrom(AbstractViewTableRecord view)
        {
            height = view.height;
            width = view.width;
            target = view.target;
            viewDirection = view.viewDirection;
            viewTwist = view.viewTwist;
        }
    }

    /// <summary>
    /// A tiled viewport; "*Active" is the one the editor shows.
    /// </summary>
    public class ViewportTableRecord : AbstractViewTableRecord
    {
    }

    public class ViewTableRecord : AbstractViewTableRecord
    {
    }
}
