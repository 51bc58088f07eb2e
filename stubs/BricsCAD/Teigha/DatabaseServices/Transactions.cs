// Stand-in for BricsCAD's .NET API (Teigha.DatabaseServices): transactions that open objects and
// undo their changes when aborted or disposed without commit. Written from the plug-ins' calls.
using System;
using System.Collections.Generic;

namespace Teigha.DatabaseServices
{
    public class TransactionManager
    {
        private readonly Database database;
        private readonly List<Transaction> active = new List<Transaction>();

        internal TransactionManager(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// The innermost open transaction, or null.
        /// </summary>
        public Transaction TopTransaction => active.Count == 0 ? null : active[active.Count - 1];

        public Transaction StartTransaction()
        {
            var transaction = new Transaction(this, database);
            active.Add(transaction);
            return transaction;
        }

        /// <summary>
        /// Opens the object in the innermost open transaction.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) =>
            (TopTransaction ?? throw new InvalidOperationException("eNoActiveTransactions: no transaction is open."))
            .GetObject(id, mode);

        internal Transaction Below(Transaction transaction)
        {
            int index = active.IndexOf(transaction);
            return index > 0 ? active[index - 1] : null;
        }

        internal void End(Transaction transaction) => active.Remove(transaction);
    }

    /// <summary>
    /// Changes made through a transaction stay when it is committed (into the enclosing
    /// transaction, if any) and are undone when it is aborted or disposed without commit: new
    /// objects leave the database, changed objects and the header values get their old state back.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly TransactionManager manager;
        private readonly Database database;
        private readonly Database.HeaderValues header;
        private readonly List<DBObject> created = new List<DBObject>();
        private readonly List<KeyValuePair<DBObject, DBObject>> changed = new List<KeyValuePair<DBObject, DBObject>>();
        private readonly HashSet<DBObject> known = new HashSet<DBObject>();
        private bool ended;

        internal Transaction(TransactionManager manager, Database database)
        {
            this.manager = manager;
            this.database = database;
            header = database.Header.Copy();
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        /// <summary>
        /// Opens the object. An erased object needs openErased; opening an entity on a locked layer
        /// for write needs forceOpenOnLockedLayer.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            CheckOpen();
            if (id.IsNull)
                throw new ArgumentException("eNullObjectId: the id is null.", nameof(id));
            var obj = id.Object ?? throw new ArgumentException("eUnknownHandle: the id names no object.", nameof(id));
            if (obj.IsErased && !openErased)
                throw new InvalidOperationException("eWasErased: the object " + id.Handle + " is erased.");
            if (mode == OpenMode.ForWrite)
            {
                if (!forceOpenOnLockedLayer && obj is Entity entity && entity.IsOnLockedLayer)
                    throw new InvalidOperationException("eOnLockedLayer: the object " + id.Handle + " is on a locked layer.");
                RecordChange(obj);
            }
            return obj;
        }

        /// <summary>
        /// Confirms a new object that was appended in this transaction; with add false the
        /// transaction no longer takes it out of the database on abort.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            CheckOpen();
            if (obj?.Database == null)
                throw new InvalidOperationException("eNoDatabase: the object is not in a database.");
            if (!add)
                created.Remove(obj);
        }

        public void Commit()
        {
            CheckOpen();
            var outer = manager.Below(this);
            if (outer != null)
            {
                foreach (var change in changed)
                    outer.KeepChange(change.Key, change.Value);
                foreach (var obj in created)
                    outer.RecordCreated(obj);
            }
            End();
        }

        public void Abort()
        {
            CheckOpen();
            for (int i = changed.Count - 1; i >= 0; i--)
                changed[i].Key.RestoreState(changed[i].Value);
            for (int i = created.Count - 1; i >= 0; i--)
                database.RemoveObject(created[i]);
            database.Header = header;
            End();
        }

        public void Dispose()
        {
            if (!ended)
                Abort();
        }

        internal void RecordCreated(DBObject obj)
        {
            if (known.Add(obj))
                created.Add(obj);
        }

        internal void RecordChange(DBObject obj)
        {
            if (known.Add(obj))
                changed.Add(new KeyValuePair<DBObject, DBObject>(obj, obj.CopyState()));
        }

        private void KeepChange(DBObject obj, DBObject state)
        {
            if (known.Add(obj))
                changed.Add(new KeyValuePair<DBObject, DBObject>(obj, state));
        }

        private void CheckOpen()
        {
            if (ended)
                throw new InvalidOperationException("eNotTopTransaction: the transaction has ended.");
        }

        private void End()
        {
            ended = true;
            manager.End(this);
        }
    }
}
