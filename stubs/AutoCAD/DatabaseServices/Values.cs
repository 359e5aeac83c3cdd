// Stand-in for AutoCAD (not Autodesk code): ids, handles, typed values and extents of the in-memory drawing.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2,
    }

    public enum DxfCode
    {
        Operator = -4,
        Start = 0,
        Text = 1,
    }

    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(Handle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Handle h && Equals(h);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString("X");
    }

    /// <summary>Names an object of a drawing: the drawing and the object's handle. Value equality.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(Database db, long handle) { this.db = db; this.handle = handle; }
        internal readonly Database db;
        internal readonly long handle;

        public static ObjectId Null => default(ObjectId);
        public bool IsNull => db == null;
        public Database Database => db;
        public Handle Handle => new Handle(handle);
        /// <summary>True when the object was erased or no longer exists (its creation was rolled back).</summary>
        public bool IsErased { get { if (db == null) return false; var o = db.Lookup(handle); return o == null || o.erased; } }

        /// <summary>Opens the object; works outside any transaction too.</summary>
        public DBObject GetObject(OpenMode mode)
        {
            // The mode is ignored, so ForRead and ForWrite return the same object with no open
            // state and no lock check. AutoCAD opens the object in that mode and can throw, for
            // example for an entity on a locked layer.
            if (db == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            var o = db.Lookup(handle);
            if (o == null) throw new Runtime.Exception(ErrorStatus.WasErased);
            return o;
        }

        /// <summary>Opens the object outside any transaction; disposing it closes it (nothing to do here).</summary>
        public DBObject Open(OpenMode mode) => GetObject(mode);

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public bool Equals(ObjectId other) => db == other.db && handle == other.handle;
        public override bool Equals(object obj) => obj is ObjectId o && Equals(o);
        public override int GetHashCode() => db == null ? 0 : handle.GetHashCode();
        public override string ToString() => db == null ? "(0)" : "(" + handle.ToString("X") + ")";
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer
    {
        internal readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public void Add(TypedValue value) => values.Add(value);
        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(values.ToArray());
        internal ResultBuffer Clone() { var r = new ResultBuffer(); r.values.AddRange(values); return r; }
    }

    public class ResultBufferEnumerator
    {
        private readonly TypedValue[] values;
        private int index = -1;
        internal ResultBufferEnumerator(TypedValue[] values) { this.values = values; }
        public TypedValue Current => values[index];
        public bool MoveNext() => ++index < values.Length;
    }

    public struct Extents3d : IEquatable<Extents3d>
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        /// <summary>Transforms the box in place: the new box holds the eight transformed corners.</summary>
        public void TransformBy(Matrix3d m)
        {
            Point3d a = MinPoint, b = MaxPoint;
            Extents3d? r = null;
            for (int i = 0; i < 8; i++)
                r = Add(r, m.Apply(new Point3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z)));
            this = r.Value;
        }

        internal static Extents3d Add(Extents3d? e, Point3d p)
        {
            if (!e.HasValue) return new Extents3d(p, p);
            var v = e.Value;
            return new Extents3d(
                new Point3d(Math.Min(v.MinPoint.X, p.X), Math.Min(v.MinPoint.Y, p.Y), Math.Min(v.MinPoint.Z, p.Z)),
                new Point3d(Math.Max(v.MaxPoint.X, p.X), Math.Max(v.MaxPoint.Y, p.Y), Math.Max(v.MaxPoint.Z, p.Z)));
        }

        public bool Equals(Extents3d other) => MinPoint.Equals(other.MinPoint) && MaxPoint.Equals(other.MaxPoint);
        public override bool Equals(object obj) => obj is Extents3d e && Equals(e);
        public override int GetHashCode() => MinPoint.GetHashCode() ^ (MaxPoint.GetHashCode() * 7);
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    public struct Extents2d : IEquatable<Extents2d>
    {
        public Extents2d(double minX, double minY, double maxX, double maxY)
        {
            MinPoint = new Point2d(minX, minY);
            MaxPoint = new Point2d(maxX, maxY);
        }
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
        public bool Equals(Extents2d other) => MinPoint.Equals(other.MinPoint) && MaxPoint.Equals(other.MaxPoint);
        public override bool Equals(object obj) => obj is Extents2d e && Equals(e);
        public override int GetHashCode() => MinPoint.GetHashCode() ^ (MaxPoint.GetHashCode() * 7);
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    /// <summary>The drawing's current annotation scale, e.g. "1:100" with Scale 0.01 (paper units per drawing unit).</summary>
    public class AnnotationScale
    {
        internal AnnotationScale(string name, double scale) { Name = name; Scale = scale; }
        public string Name { get; }
        public double Scale { get; }
    }
}
