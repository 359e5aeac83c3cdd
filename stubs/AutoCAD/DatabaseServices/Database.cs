// Stand-in for AutoCAD (not Autodesk code): the in-memory drawing database and its transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A drawing held in memory: objects by handle, the symbol tables, the named-objects dictionary.</summary>
    public sealed class Database
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal long nextHandle = 1;
        internal readonly List<Transaction> transactions = new List<Transaction>();

        /// <summary>A new drawing with model and paper space, layer "0", text style "Standard", the layouts
        /// "Model" and "Layout1" and an empty page setup dictionary.</summary>
        internal Database()
        {
            TransactionManager = new TransactionManager(this);
            var bt = new BlockTable();
            BlockTableId = Register(bt, ObjectId.Null);
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            var lt = new LayerTable();
            LayerTableId = Register(lt, ObjectId.Null);
            lt.Add(new LayerTableRecord { Name = "0" });
            var tst = new TextStyleTable();
            TextStyleTableId = Register(tst, ObjectId.Null);
            Textstyle = tst.Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt" });
            var nod = new DBDictionary();
            NamedObjectsDictionaryId = Register(nod, ObjectId.Null);
            var layouts = new DBDictionary();
            LayoutDictionaryId = nod.SetAt("ACAD_LAYOUT", layouts);
            layouts.SetAt("Model", new Layout("Model", true, bt[BlockTableRecord.ModelSpace]));
            layouts.SetAt("Layout1", new Layout("Layout1", false, bt[BlockTableRecord.PaperSpace]));
            PlotSettingsDictionaryId = nod.SetAt("ACAD_PLOTSETTINGS", new DBDictionary());
            if (nextHandle < 0x100) nextHandle = 0x100;
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId TextStyleTableId { get; }
        internal ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId LayoutDictionaryId { get; }
        /// <summary>Named page setups (PlotSettings.AddToPlotSettingsDictionary).</summary>
        internal ObjectId PlotSettingsDictionaryId { get; }
        /// <summary>Current text style.</summary>
        public ObjectId Textstyle { get; internal set; }
        /// <summary>Current table style: the drawing has none.</summary>
        public ObjectId Tablestyle => ObjectId.Null;
        /// <summary>True while model space is the active space.</summary>
        public bool TileMode { get; set; } = true;
        public AnnotationScale Cannoscale { get; internal set; } = new AnnotationScale("1:1", 1.0);

        /// <summary>Id for a handle; ObjectId.Null when the drawing has no such object.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
            => objects.ContainsKey(objHandle.Value) ? new ObjectId(this, objHandle.Value) : ObjectId.Null;

        internal DBObject Lookup(long handle) => objects.TryGetValue(handle, out var o) ? o : null;

        /// <summary>Makes the object part of this drawing (keeping <paramref name="handle"/> when free).</summary>
        internal ObjectId Register(DBObject obj, ObjectId owner, long handle = 0)
        {
            if (obj.database != null) return obj.ObjectId;
            if (handle <= 0 || objects.ContainsKey(handle)) handle = nextHandle;
            if (handle >= nextHandle) nextHandle = handle + 1;
            obj.database = this;
            obj.handle = handle;
            obj.ownerId = owner;
            objects.Add(handle, obj);
            if (transactions.Count > 0) transactions[transactions.Count - 1].added.Add(obj);
            return obj.ObjectId;
        }

        internal void Unregister(DBObject obj)
        {
            objects.Remove(obj.handle);
            obj.database = null;
            obj.handle = 0;
        }

        internal void Touch(DBObject obj)
        {
            if (transactions.Count > 0) transactions[transactions.Count - 1].Record(obj);
        }

        internal BlockTableRecord Space(string name)
            => (BlockTableRecord)Lookup(((BlockTable)Lookup(BlockTableId.handle))[name].handle);

        /// <summary>Entities of model space, in drawing order.</summary>
        internal IEnumerable<Entity> ModelSpaceEntities()
            => Space(BlockTableRecord.ModelSpace).Select(id => (Entity)Lookup(id.handle)).ToArray();

        /// <summary>Entities of the active space (model space when TileMode is on).</summary>
        internal IEnumerable<Entity> CurrentSpaceEntities()
            => Space(TileMode ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace)
                .Select(id => Lookup(id.handle) as Entity).Where(e => e != null).ToArray();
    }

    public class TransactionManager
    {
        private readonly Database db;
        internal TransactionManager(Database db) { this.db = db; }

        /// <summary>Starts a transaction nested in the running one.</summary>
        public Transaction StartTransaction()
        {
            var tr = new Transaction(db);
            db.transactions.Add(tr);
            return tr;
        }
    }

    /// <summary>Commit keeps what was changed; disposing without Commit restores every object it opened and
    /// removes the objects it added.</summary>
    public class Transaction : IDisposable
    {
        private readonly Database db;
        private readonly Dictionary<DBObject, DBObject> snapshots = new Dictionary<DBObject, DBObject>();
        internal readonly List<DBObject> added = new List<DBObject>();
        private bool ended;

        internal Transaction(Database db) { this.db = db; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            var obj = id.GetObject(mode);
            if (obj.erased) throw new Runtime.Exception(ErrorStatus.WasErased);
            Record(obj);
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.database == null) db.Register(obj, ObjectId.Null);
        }

        internal void Record(DBObject obj)
        {
            if (!ended && !added.Contains(obj) && !snapshots.ContainsKey(obj)) snapshots.Add(obj, obj.Snapshot());
        }

        public void Commit()
        {
            if (ended) return;
            End();
            var outer = db.transactions.LastOrDefault();
            if (outer == null) return;
            // the outer transaction can still roll back what this one did
            foreach (var s in snapshots)
                if (!outer.added.Contains(s.Key) && !outer.snapshots.ContainsKey(s.Key)) outer.snapshots.Add(s.Key, s.Value);
            outer.added.AddRange(added);
        }

        public void Abort()
        {
            if (ended) return;
            End();
            foreach (var s in snapshots) Restore(s.Key, s.Value);
            foreach (var obj in added) if (obj.database == db) db.Unregister(obj);
        }

        public void Dispose() => Abort();

        private void End()
        {
            ended = true;
            db.transactions.Remove(this);
        }

        private static void Restore(DBObject live, DBObject snapshot)
        {
            for (var t = live.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(live, f.GetValue(snapshot));
        }
    }

    /// <summary>Services of the host application.</summary>
    public abstract class HostApplicationServices
    {
        /// <summary>The active document's drawing.</summary>
        public static Database WorkingDatabase => ApplicationServices.Application.DocumentManager.MdiActiveDocument?.Database;
    }
}
