// Stand-in for BricsCAD's .NET API (Teigha.DatabaseServices): the base of every drawing object,
// with extension dictionaries (Xrecords). Written from the plug-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Teigha.GraphicsInterface;

namespace Teigha.DatabaseServices
{
    public abstract class DBObject : Drawable, IDisposable
    {
        private Database database;
        private long handle;
        private ObjectId ownerId;
        private bool erased;
        private ObjectId extensionDictionary;

        public Database Database => database;

        public ObjectId ObjectId => database == null ? ObjectId.Null : new ObjectId(database, handle);

        public ObjectId Id => ObjectId;

        public Handle Handle => new Handle(handle);

        public ObjectId OwnerId => ownerId;

        public bool IsErased => erased;

        /// <summary>
        /// The object's extension dictionary, or ObjectId.Null before CreateExtensionDictionary.
        /// </summary>
        public ObjectId ExtensionDictionary => extensionDictionary;

        public void CreateExtensionDictionary()
        {
            if (!extensionDictionary.IsNull)
                return;
            if (database == null)
                throw new InvalidOperationException("eNoDatabase: the object is not in a database.");
            WillChange();
            extensionDictionary = database.AddObject(new DBDictionary(), ObjectId);
        }

        public void Erase()
        {
            if (database == null)
                throw new InvalidOperationException("eNoDatabase: the object is not in a database.");
            WillChange();
            erased = true;
        }

        /// <summary>
        /// Opens the object for write within the open transaction, which then can undo changes.
        /// </summary>
        public void UpgradeOpen() => WillChange();

        public void DowngradeOpen()
        {
        }

        /// <summary>
        /// A copy that is in no database.
        /// </summary>
        public virtual object Clone()
        {
            var copy = CopyState();
            copy.database = null;
            copy.handle = 0;
            copy.ownerId = ObjectId.Null;
            copy.erased = false;
            copy.extensionDictionary = ObjectId.Null;
            return copy;
        }

        public void Dispose()
        {
        }

        // --- internal model ---

        internal void Attach(Database owner, long newHandle, ObjectId owningId)
        {
            database = owner;
            handle = newHandle;
            ownerId = owningId;
        }

        internal void Detach()
        {
            database = null;
            handle = 0;
            ownerId = ObjectId.Null;
        }

        /// <summary>
        /// Lets the open transaction keep the state from before a change, to restore it on abort.
        /// </summary>
        internal void WillChange() => database?.TransactionManager.TopTransaction?.RecordChange(this);

        /// <summary>
        /// A copy of the whole state; lists are copied, not shared.
        /// </summary>
        internal DBObject CopyState()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.CopyLists();
            return copy;
        }

        /// <summary>
        /// Gives this object the state of a copy made by CopyState.
        /// </summary>
        internal void RestoreState(DBObject state)
        {
            for (var type = GetType(); type != null && type != typeof(Drawable); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(this, field.GetValue(state));
        }

        /// <summary>
        /// Called on a fresh MemberwiseClone to give it its own lists.
        /// </summary>
        internal virtual void CopyLists()
        {
        }

        /// <summary>
        /// Drops an owned object (a record, an entity, a dictionary entry) from this container.
        /// </summary>
        internal virtual void RemoveOwned(ObjectId id)
        {
        }
    }

    /// <summary>
    /// Named data kept in a dictionary, usually the extension dictionary of an entity.
    /// </summary>
    public class Xrecord : DBObject
    {
        private ResultBuffer data;

        public ResultBuffer Data
        {
            get => data?.Copy();
            set
            {
                WillChange();
                data = value?.Copy();
            }
        }

        internal override void CopyLists()
        {
            data = data?.Copy();
        }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>
    /// Objects kept under names (compared without case), e.g. the Xrecords of an extension
    /// dictionary.
    /// </summary>
    public class DBDictionary : DBObject
    {
        private List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        public bool Contains(string entryName) => FindEntry(entryName) != null;

        public ObjectId GetAt(string entryName) =>
            FindEntry(entryName)?.Value ?? throw new ArgumentException("eKeyNotFound: the dictionary has no entry " + entryName + ".", nameof(entryName));

        /// <summary>
        /// Stores the object under the name, adding it to the database if needed. An object that
        /// was under the name before is erased.
        /// </summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (Database == null)
                throw new InvalidOperationException("eNoDatabase: the dictionary is not in a database.");
            WillChange();
            var old = FindEntry(searchKey);
            if (old != null)
            {
                entries.RemoveAll(e => e.Value == old.Value.Value);
                if (old.Value.Value != newValue.ObjectId)
                    old.Value.Value.Object?.Erase();
            }
            var id = newValue.Database == null ? Database.AddObject(newValue, ObjectId) : newValue.ObjectId;
            entries.Add(new DBDictionaryEntry(searchKey, id));
            return id;
        }

        private IEnumerable<DBDictionaryEntry> Live => entries.Where(e => e.Value.IsValid && !e.Value.IsErased);

        private DBDictionaryEntry? FindEntry(string key)
        {
            foreach (var entry in Live)
                if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                    return entry;
            return null;
        }

        internal override void CopyLists()
        {
            entries = new List<DBDictionaryEntry>(entries);
        }

        internal override void RemoveOwned(ObjectId id)
        {
            entries.RemoveAll(e => e.Value == id);
        }
    }
}
