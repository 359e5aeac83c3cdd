// Stand-in for AutoCAD (not Autodesk code): symbol tables (blocks, layers, text styles) and their records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>Named records (case-insensitive names) in the order they were added.</summary>
    public class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> records = new List<ObjectId>();

        public ObjectId this[string key]
        {
            get
            {
                var id = Find(key);
                if (id.IsNull) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
                return id;
            }
        }

        public bool Has(string key) => !Find(key).IsNull;

        public ObjectId Add(SymbolTableRecord value)
        {
            if (database == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            if (string.IsNullOrEmpty(value.Name)) value.Name = "*U" + (records.Count + 1);
            if (Has(value.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateKey);
            Touch();
            var id = database.Register(value, ObjectId);
            records.Add(id);
            return id;
        }

        private ObjectId Find(string key)
        {
            foreach (var id in records)
            {
                var r = (SymbolTableRecord)database.Lookup(id.handle);
                if (r != null && !r.erased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase)) return id;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Yields every added record, erased ones included. AutoCAD's enumeration leaves out erased
        /// records unless IncludingErased is set.
        /// </summary>
        public IEnumerator<ObjectId> GetEnumerator() => ((IEnumerable<ObjectId>)records.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void CloneCollections() { records = new List<ObjectId>(records); }
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }

    /// <summary>A block definition (or model/paper space): its entities in the order they were appended.</summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public static string ModelSpace => "*Model_Space";
        public static string PaperSpace => "*Paper_Space";

        internal List<ObjectId> entities = new List<ObjectId>();
        /// <summary>Base point of the block.</summary>
        internal Point3d Origin;

        public BlockTableRecord() { }

        public ObjectId AppendEntity(Entity entity)
        {
            if (database == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            Touch();
            var id = database.Register(entity, ObjectId);
            if (entity.LayerId.IsNull) entity.LayerId = ((LayerTable)database.Lookup(database.LayerTableId.handle))["0"];
            entities.Add(id);
            return id;
        }

        /// <summary>The entities that are not erased, in drawing order.</summary>
        public IEnumerator<ObjectId> GetEnumerator()
            => ((IEnumerable<ObjectId>)entities.Where(id => database.Lookup(id.handle) is DBObject o && !o.erased).ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void CloneCollections() { entities = new List<ObjectId>(entities); }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public LayerTableRecord() { }
        public Color Color { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsPlottable { get; set; } = true;
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public TextStyleTableRecord() { }
        public double TextSize { get; set; }
        public double XScale { get; set; } = 1.0;
        public string BigFontFileName { get; set; } = "";
        public string FileName { get; set; } = "";
    }

    /// <summary>A copy of a view of the drawing (Editor.GetCurrentView / SetCurrentView).</summary>
    public class ViewTableRecord : DisposableWrapper
    {
        public Point2d CenterPoint { get; set; }
        public double Width { get; set; } = 1000;
        public double Height { get; set; } = 1000;
        public Point3d Target { get; internal set; }
        public Vector3d ViewDirection { get; internal set; } = new Vector3d(0, 0, 1);
        public double ViewTwist { get; internal set; }

        internal ViewTableRecord Copy() => (ViewTableRecord)MemberwiseClone();
    }
}
