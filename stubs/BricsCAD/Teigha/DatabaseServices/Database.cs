// Stand-in for BricsCAD's .NET API (Teigha.DatabaseServices): the in-memory drawing database,
// keyed by handle, with its symbol tables, header values, DXF import and block insertion.
// Written from the plug-ins' calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace Teigha.DatabaseServices
{
    public class Database : IDisposable
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long handseed = 1;
        internal HeaderValues Header = new HeaderValues();

        /// <summary>
        /// A new drawing: model and paper space, layer "0", text style "Standard" and the "*Active"
        /// viewport (a plan view of 420 x 297 units). Both flags are accepted as given; every new
        /// database starts with these.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);

            var blockTable = new BlockTable();
            BlockTableId = AddObject(blockTable, ObjectId.Null);
            var modelSpace = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            blockTable.Add(modelSpace);
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });

            var layerTable = new LayerTable();
            LayerTableId = AddObject(layerTable, ObjectId.Null);
            var layer0 = new LayerTableRecord { Name = "0" };
            layerTable.Add(layer0);

            var textStyleTable = new TextStyleTable();
            TextStyleTableId = AddObject(textStyleTable, ObjectId.Null);
            var standard = new TextStyleTableRecord { Name = "Standard", Font = new FontDescriptor("txt", false, false, 0, 0) };
            textStyleTable.Add(standard);

            var viewportTable = new ViewportTable();
            ViewportTableId = AddObject(viewportTable, ObjectId.Null);
            viewportTable.Add(new ViewportTableRecord
            {
                Name = "*Active",
                Height = 297,
                Width = 420,
                Target = Point3d.Origin,
                ViewDirection = Vector3d.ZAxis
            });

            Header.CurrentSpaceId = modelSpace.ObjectId;
            Header.Clayer = layer0.ObjectId;
            Header.Textstyle = standard.ObjectId;
            Header.Textsize = 2.5;
        }

        public event ObjectEventHandler ObjectAppended;

        public TransactionManager TransactionManager { get; }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId ViewportTableId { get; }

        public ObjectId CurrentSpaceId => Header.CurrentSpaceId;

        /// <summary>
        /// The current layer; new entities get it from SetDatabaseDefaults.
        /// </summary>
        public ObjectId Clayer
        {
            get => Header.Clayer;
            set => Header.Clayer = CheckRecord<LayerTableRecord>(value);
        }

        public ObjectId Textstyle
        {
            get => Header.Textstyle;
            set => Header.Textstyle = CheckRecord<TextStyleTableRecord>(value);
        }

        /// <summary>
        /// The default width of new polyline segments.
        /// </summary>
        public double Plinewid
        {
            get => Header.Plinewid;
            set => Header.Plinewid = value;
        }

        /// <summary>
        /// The default height of new text.
        /// </summary>
        public double Textsize
        {
            get => Header.Textsize;
            set => Header.Textsize = value;
        }

        public DatabaseSummaryInfo SummaryInfo
        {
            get => Header.SummaryInfo;
            set => Header.SummaryInfo = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The id of the object with the handle. An unknown handle throws, unless
        /// createIfNotFound is set: then an id that names no object yet is returned.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (objHandle.Value > 0 && (objects.ContainsKey(objHandle.Value) || createIfNotFound))
                return new ObjectId(this, objHandle.Value);
            throw new ArgumentException("eUnknownHandle: no object has the handle " + objHandle + ".", nameof(objHandle));
        }

        /// <summary>
        /// Reads an ASCII DXF file into this database: layers, block definitions and the LINE,
        /// LWPOLYLINE, CIRCLE, 3DFACE and INSERT entities of model space and the blocks. Other
        /// entity types are skipped and listed in the log file.
        /// </summary>
        public void DxfIn(string fileName, string logFilename)
        {
            DxfReader.Read(this, fileName, logFilename);
        }

        /// <summary>
        /// Copies the model space of the source database into a block definition of this
        /// database named blockName (replacing the contents of a block with that name) and returns
        /// the block's id. Layers and nested block definitions are copied by name where missing.
        /// </summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            if (string.IsNullOrEmpty(blockName))
                throw new ArgumentException("eInvalidInput: the block needs a name.", nameof(blockName));
            if (dataBase == null)
                throw new ArgumentNullException(nameof(dataBase));
            var blockTable = (BlockTable)Find(BlockTableId.Handle.Value);
            var block = blockTable.FindRecord(blockName) as BlockTableRecord;
            if (block == null)
            {
                block = new BlockTableRecord { Name = blockName };
                blockTable.Add(block);
            }
            else
            {
                foreach (var id in block.ToList())
                    id.Object.Erase();
            }
            var sourceBlocks = (BlockTable)dataBase.Find(dataBase.BlockTableId.Handle.Value);
            var sourceModelSpace = (BlockTableRecord)sourceBlocks.FindRecord(BlockTableRecord.ModelSpace);
            var copied = new Dictionary<ObjectId, ObjectId>();
            block.Origin = sourceModelSpace.Origin;
            CopyEntities(sourceModelSpace, block, copied);
            return block.ObjectId;
        }

        public void Dispose()
        {
        }

        // --- internal model ---

        internal DBObject Find(long handle) => objects.TryGetValue(handle, out var obj) ? obj : null;

        /// <summary>
        /// Makes the object part of this database, owned by ownerId, and tells the open
        /// transaction (if any) that it is new.
        /// </summary>
        internal ObjectId AddObject(DBObject obj, ObjectId ownerId)
        {
            if (obj.Database != null)
                throw new InvalidOperationException("eAlreadyInDb: the object is already in a database.");
            long handle = handseed++;
            obj.Attach(this, handle, ownerId);
            objects.Add(handle, obj);
            TransactionManager.TopTransaction?.RecordCreated(obj);
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            return obj.ObjectId;
        }

        /// <summary>
        /// Takes a new object out of the database again (used when its transaction is aborted).
        /// </summary>
        internal void RemoveObject(DBObject obj)
        {
            if (obj.Database != this)
                return;
            obj.OwnerId.Object?.RemoveOwned(obj.ObjectId);
            objects.Remove(obj.Handle.Value);
            obj.Detach();
        }

        private ObjectId CheckRecord<T>(ObjectId id) where T : SymbolTableRecord
        {
            if (!(id.Object is T) || id.Database != this)
                throw new ArgumentException("eInvalidInput: the id does not name a " + typeof(T).Name + " of this database.");
            return id;
        }

        private void CopyEntities(BlockTableRecord source, BlockTableRecord target, Dictionary<ObjectId, ObjectId> copiedBlocks)
        {
            foreach (var id in source)
            {
                if (!(id.Object is Entity entity))
                    continue;
                var copy = (Entity)entity.Clone();
                copy.LayerId = MapLayer(entity.LayerId);
                if (copy is BlockReference reference)
                    reference.BlockTableRecord = MapBlock(reference.BlockTableRecord, copiedBlocks);
                target.AppendEntity(copy);
            }
        }

        private ObjectId MapLayer(ObjectId sourceLayer)
        {
            var layerTable = (LayerTable)Find(LayerTableId.Handle.Value);
            if (!(sourceLayer.Object is LayerTableRecord source))
                return Clayer;
            var existing = layerTable.FindRecord(source.Name);
            if (existing != null)
                return existing.ObjectId;
            var layer = new LayerTableRecord { Name = source.Name, Color = source.Color, IsLocked = source.IsLocked };
            return layerTable.Add(layer);
        }

        private ObjectId MapBlock(ObjectId sourceBlock, Dictionary<ObjectId, ObjectId> copiedBlocks)
        {
            if (sourceBlock.Database == this)
                return sourceBlock;
            if (copiedBlocks.TryGetValue(sourceBlock, out var done))
                return done;
            var source = (BlockTableRecord)sourceBlock.Object;
            var blockTable = (BlockTable)Find(BlockTableId.Handle.Value);
            var existing = blockTable.FindRecord(source.Name);
            if (existing != null)
                return copiedBlocks[sourceBlock] = existing.ObjectId;
            var block = new BlockTableRecord { Name = source.Name, Origin = source.Origin };
            var id = blockTable.Add(block);
            copiedBlocks[sourceBlock] = id;
            CopyEntities(source, block, copiedBlocks);
            return id;
        }

        /// <summary>
        /// The header values that a transaction restores when it is aborted.
        /// </summary>
        internal class HeaderValues
        {
            public ObjectId CurrentSpaceId;
            public ObjectId Clayer;
            public ObjectId Textstyle;
            public double Plinewid;
            public double Textsize;
            public DatabaseSummaryInfo SummaryInfo = new DatabaseSummaryInfo(new Dictionary<string, string>());

            public HeaderValues Copy() => (HeaderValues)MemberwiseClone();
        }
    }

    /// <summary>
    /// The drawing's document properties; only the custom (name, value) properties are kept.
    /// </summary>
    public sealed class DatabaseSummaryInfo
    {
        private readonly Dictionary<string, string> custom;

        internal DatabaseSummaryInfo(Dictionary<string, string> custom)
        {
            this.custom = custom;
        }

        public IDictionaryEnumerator CustomProperties => new Dictionary<string, string>(custom).GetEnumerator();

        internal Dictionary<string, string> Custom => custom;
    }

    /// <summary>
    /// Edits a copy of the document properties; ToDatabaseSummaryInfo gives the result to store in
    /// Database.SummaryInfo.
    /// </summary>
    public sealed class DatabaseSummaryInfoBuilder
    {
        public DatabaseSummaryInfoBuilder(DatabaseSummaryInfo info)
        {
            foreach (var pair in info.Custom)
                CustomPropertyTable[pair.Key] = pair.Value;
        }

        public IDictionary CustomPropertyTable { get; } = new Hashtable();

        public DatabaseSummaryInfo ToDatabaseSummaryInfo()
        {
            var custom = new Dictionary<string, string>();
            foreach (DictionaryEntry entry in CustomPropertyTable)
                custom[Convert.ToString(entry.Key)] = Convert.ToString(entry.Value);
            return new DatabaseSummaryInfo(custom);
        }
    }

    public static class HostApplicationServices
    {
        private static Database workingDatabase;

        /// <summary>
        /// The database that commands work on: the active document's, unless set.
        /// </summary>
        public static Database WorkingDatabase
        {
            get => workingDatabase ?? Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            set => workingDatabase = value;
        }
    }

    public static class SymbolUtilityServices
    {
        private const string InvalidCharacters = "<>/\\\":;?*|,=`";

        /// <summary>
        /// The file name without its folder and without the given extension, e.g.
        /// ("C:\temp\fan.dxf", "dxf") gives "fan".
        /// </summary>
        public static string GetSymbolNameFromPathName(string pathName, string extensionName)
        {
            string name = pathName.Substring(pathName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (!string.IsNullOrEmpty(extensionName) && name.EndsWith("." + extensionName.TrimStart('.'), StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - extensionName.TrimStart('.').Length - 1);
            return name;
        }

        /// <summary>
        /// Replaces each character that a symbol name may not hold with '_'.
        /// </summary>
        public static string RepairSymbolName(string symbol, bool allowVerticalBar)
        {
            var chars = symbol.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '|' && allowVerticalBar)
                    continue;
                if (char.IsControl(chars[i]) || InvalidCharacters.IndexOf(chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }
    }
}
