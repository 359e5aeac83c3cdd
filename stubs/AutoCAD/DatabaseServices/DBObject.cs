// Stand-in for AutoCAD (not Autodesk code): objects of the in-memory drawing, dictionaries and extension data.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>An object of a drawing. Opening modes are not enforced; Dispose does not invalidate it.</summary>
    public class DBObject : RXObject
    {
        internal Database database;
        internal long handle;
        internal ObjectId ownerId;
        internal bool erased;
        internal ObjectId extensionDictionary;

        public ObjectId ObjectId => database == null ? ObjectId.Null : new ObjectId(database, handle);
        public ObjectId Id => ObjectId;
        public ObjectId ExtensionDictionary => extensionDictionary;

        /// <summary>The host's automation object: here the object itself.</summary>
        public object AcadObject => this;

        public void CreateExtensionDictionary()
        {
            if (!extensionDictionary.IsNull) return;
            if (database == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            Touch();
            extensionDictionary = database.Register(new DBDictionary(), ObjectId);
        }

        public void Erase()
        {
            Touch();
            erased = true;
        }

        public void UpgradeOpen() { }

        /// <summary>Records the object's state in the running transaction, so that an abort restores it.</summary>
        internal void Touch() => database?.Touch(this);

        internal DBObject Snapshot()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.CloneCollections();
            return copy;
        }

        /// <summary>Gives a snapshot its own copies of the collections it holds.</summary>
        internal virtual void CloneCollections() { }
    }

    public struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>Keyed entries (case-insensitive keys) naming other objects of the drawing.</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        internal List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        /// <summary>get: the entry's id (boxed); set: adds or replaces the entry with the object.</summary>
        public object this[string key]
        {
            get => GetAt(key);
            set => SetAt(key, (DBObject)value);
        }

        public ObjectId GetAt(string key)
        {
            int i = IndexOf(key);
            if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            return entries[i].Value;
        }

        public bool Contains(string key) => IndexOf(key) >= 0;

        internal ObjectId SetAt(string key, DBObject value)
        {
            if (database == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            Touch();
            var id = value.database == null ? database.Register(value, ObjectId) : value.ObjectId;
            value.ownerId = ObjectId;
            int i = IndexOf(key);
            if (i >= 0) entries[i] = new DBDictionaryEntry(entries[i].Key, id);
            else entries.Add(new DBDictionaryEntry(key, id));
            return id;
        }

        private int IndexOf(string key)
        {
            for (int i = 0; i < entries.Count; i++)
                if (string.Equals(entries[i].Key, key, StringComparison.OrdinalIgnoreCase) && !entries[i].Value.IsErased)
                    return i;
            return -1;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            foreach (var e in entries.ToArray())
                if (!e.Value.IsErased) yield return e;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void CloneCollections() { entries = new List<DBDictionaryEntry>(entries); }
    }

    /// <summary>Extension data: a list of typed values.</summary>
    public class Xrecord : DBObject
    {
        public Xrecord() { }
        public ResultBuffer Data { get; set; }
        internal override void CloneCollections() { Data = Data?.Clone(); }
    }
}
