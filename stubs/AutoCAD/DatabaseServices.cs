// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): an in-memory drawing whose
// objects are kept by handle, with symbol tables, transactions and XData on entities.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum LineWeight { ByLayer = -1 }

    public enum DxfCode { ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001 }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        private readonly Database database;
        private readonly long handle;

        internal ObjectId(Database database, long handle)
        {
            this.database = database;
            this.handle = handle;
        }

        public Handle Handle => new Handle(handle);
        public bool IsNull => database == null;
        public bool IsValid => database != null && database.Objects.ContainsKey(handle);
        internal Database Database => database;
    }

    public class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> Objects = new Dictionary<long, DBObject>();
        private long nextHandle = 1;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
            if (buildDefaultDrawing)
                BuildDefaultDrawing();
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId Clayer { get; set; }

        /// <summary>Throws when no object of the drawing has the handle, as AutoCAD does.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (!Objects.ContainsKey(objHandle.Value))
                throw new ArgumentException("Unknown handle " + objHandle);
            return new ObjectId(this, objHandle.Value);
        }

        /// <summary>
        /// Reads a DXF file into this empty database. The stand-in takes the drawing's tables only;
        /// it reads no entities from the file.
        /// </summary>
        public void DxfIn(string fileName, string logFilename)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException(fileName);
            BuildDefaultDrawing();
        }

        /// <summary>Adds the source drawing's model space as a new block definition.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            BlockTable blocks = (BlockTable)Objects[BlockTableId.Handle.Value];
            BlockTableRecord block = new BlockTableRecord { Name = blockName };
            ObjectId id = blocks.Add(block);
            BlockTableRecord source = (BlockTableRecord)dataBase.Objects[((BlockTable)dataBase.Objects[dataBase.BlockTableId.Handle.Value])[BlockTableRecord.ModelSpace].Handle.Value];
            foreach (Entity entity in source.Entities)
                block.AppendEntity(entity);
            return id;
        }

        /// <summary>
        /// This stub's Dispose does nothing, whereas disposing an AutoCAD Database releases the
        /// drawing it holds in memory.
        /// </summary>
        public void Dispose()
        {
        }

        internal ObjectId AddObject(DBObject obj)
        {
            long handle = nextHandle++;
            obj.ObjectId = new ObjectId(this, handle);
            Objects[handle] = obj;
            Transaction.Current?.Created.Add(obj);
            return obj.ObjectId;
        }

        internal void Remove(DBObject obj)
        {
            Objects.Remove(obj.Handle.Value);
            foreach (DBObject owner in Objects.Values)
            {
                (owner as BlockTableRecord)?.Entities.Remove(obj as Entity);
                (owner as SymbolTable)?.Records.Where(r => r.Value.Handle.Value == obj.Handle.Value).ToList().ForEach(r => ((SymbolTable)owner).Records.Remove(r.Key));
            }
        }

        private void BuildDefaultDrawing()
        {
            BlockTable blocks = new BlockTable();
            BlockTableId = AddObject(blocks);
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blocks.Add(new BlockTableRecord { Name = "*Paper_Space" });
            LayerTable layers = new LayerTable();
            LayerTableId = AddObject(layers);
            Clayer = layers.Add(new LayerTableRecord { Name = "0", Color = Color.FromColorIndex(ColorMethod.ByAci, 7) });
            RegAppTable regApps = new RegAppTable();
            RegAppTableId = AddObject(regApps);
            regApps.Add(new RegAppTableRecord { Name = "ACAD" });
        }
    }

    public class TransactionManager
    {
        internal TransactionManager()
        {
        }

        public Transaction StartTransaction() => new Transaction();
    }

    /// <summary>
    /// Opens objects of the drawing. Objects added while the transaction is open are taken out of
    /// the drawing again when it is aborted, or disposed of without a commit; a nested
    /// transaction's commit hands them on to the one around it.
    /// </summary>
    public class Transaction : IDisposable
    {
        private static readonly List<Transaction> open = new List<Transaction>();
        private bool ended;
        internal readonly List<DBObject> Created = new List<DBObject>();

        internal Transaction()
        {
            open.Add(this);
        }

        internal static Transaction Current => open.LastOrDefault();

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        /// <summary>
        /// The open mode and openErased are ignored in this stub, which hands back the stored
        /// object as it is; AutoCAD opens the object for reading or for writing as asked, and by
        /// default refuses an erased object.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull || !id.Database.Objects.TryGetValue(id.Handle.Value, out DBObject obj))
                throw new ArgumentException("Null or unknown object id");
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (!add)
                obj.Database.Remove(obj);
        }

        public void Commit()
        {
            int index = open.IndexOf(this);
            if (index > 0)
                open[index - 1].Created.AddRange(Created);
            End();
        }

        public void Abort()
        {
            if (!ended)
                Created.ForEach(obj => obj.Database.Remove(obj));
            End();
        }

        public void Dispose()
        {
            Abort();
        }

        private void End()
        {
            ended = true;
            open.Remove(this);
        }
    }

    public abstract class DBObject : Drawable, IDisposable
    {
        public ObjectId ObjectId { get; internal set; }
        public ObjectId Id => ObjectId;
        public Handle Handle => ObjectId.Handle;
        public Database Database => ObjectId.Database;

        /// <summary>
        /// The body is empty in this stub, whereas AutoCAD upgrades an object that was opened for
        /// reading so that it becomes open for writing.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void Dispose()
        {
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Add(TypedValue value) => values.Add(value);

        public TypedValue[] AsArray() => values.ToArray();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A drawable object of the drawing. Its XData is kept per registered application: each run
    /// starts with an ExtendedDataRegAppName value naming the application.
    /// </summary>
    public abstract class Entity : DBObject
    {
        private readonly List<TypedValue[]> xdata = new List<TypedValue[]>();

        public ObjectId LayerId { get; private set; }
        public LineWeight LineWeight { get; set; }

        public ResultBuffer XData
        {
            set
            {
                TypedValue[] values = value.AsArray();
                // The host keeps each extended data string to 255 characters.
                if (values.Any(v => v.Value is string text && text.Length > 255))
                    throw new ArgumentException("An extended data string is longer than 255 characters.");
                // This stub stores the runs without checking the application names, whereas
                // AutoCAD throws when a run names an application that is not in the drawing's
                // RegAppTable.
                for (int start = 0; start < values.Length; start++)
                {
                    int end = start + 1;
                    while (end < values.Length && values[end].TypeCode != (short)DxfCode.ExtendedDataRegAppName)
                        end++;
                    xdata.RemoveAll(run => Equals(run[0].Value, values[start].Value));
                    xdata.Add(values.Skip(start).Take(end - start).ToArray());
                    start = end - 1;
                }
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            TypedValue[] run = xdata.FirstOrDefault(r => Equals(r[0].Value, applicationName));
            return run == null ? null : new ResultBuffer(run);
        }

        /// <summary>
        /// Only the line weight is set in this stub; AutoCAD also takes the entity's layer, color,
        /// linetype and other properties from the database's current settings.
        /// </summary>
        public void SetDatabaseDefaults()
        {
            LineWeight = LineWeight.ByLayer;
        }

        public void SetLayerId(ObjectId newValue, bool doSubents)
        {
            LayerId = newValue;
        }

        public abstract void TransformBy(Matrix3d transform);
    }

    public class MText : Entity
    {
        public Point3d Location { get; set; }
        public Vector3d Direction { get; set; } = Vector3d.XAxis;
        public double Width { get; set; }
        public double TextHeight { get; set; }
        public string Contents { get; set; }

        /// <summary>
        /// This stub moves only the location and the direction. AutoCAD transforms the whole MText,
        /// so a scaling matrix also changes its text height and width.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Location = Location.TransformBy(transform);
            Direction = Direction.TransformBy(transform);
        }
    }

    /// <summary>A table of named records; names are compared without regard to case.</summary>
    public abstract class SymbolTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string key] => Records[key];

        public bool Has(string key) => Records.ContainsKey(key);

        protected ObjectId AddRecord(SymbolTableRecord record)
        {
            ObjectId id = Database.AddObject(record);
            Records[record.Name] = id;
            return id;
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class BlockTable : SymbolTable
    {
        public ObjectId Add(BlockTableRecord value) => AddRecord(value);
    }

    public class BlockTableRecord : SymbolTableRecord
    {
        public const string ModelSpace = "*Model_Space";

        internal readonly List<Entity> Entities = new List<Entity>();

        /// <summary>Adds the entity to the drawing; with no layer set it goes on the current one.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            if (entity.LayerId.IsNull)
                entity.SetLayerId(Database.Clayer, true);
            Entities.Add(entity);
            return entity.ObjectId.IsNull ? Database.AddObject(entity) : entity.ObjectId;
        }
    }

    public class LayerTable : SymbolTable
    {
        public ObjectId Add(LayerTableRecord value) => AddRecord(value);
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; }
    }

    public class RegAppTable : SymbolTable
    {
        public ObjectId Add(RegAppTableRecord value) => AddRecord(value);
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
    }

    public static class SymbolUtilityServices
    {
        public static string GetSymbolNameFromPathName(string pathName, string extensionName)
        {
            string name = Path.GetFileName(pathName.Replace('\\', '/'));
            string extension = "." + extensionName;
            return name.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - extension.Length) : name;
        }

        /// <summary>Replaces each character that a symbol name may not hold with an underscore.</summary>
        public static string RepairSymbolName(string symbolName, bool allowVerticalBar)
        {
            char[] invalid = allowVerticalBar ? "<>/\\\":;?*,=`".ToCharArray() : "<>/\\\":;?*|,=`".ToCharArray();
            return new string(symbolName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
