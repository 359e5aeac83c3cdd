// Stand-in for AutoCAD (not Autodesk code): the entities the plug-ins create or read, with their geometric
// extents and transformations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Entity : DBObject
    {
        public Color Color { get; set; }
        public ObjectId LayerId { get; set; }
        public bool Visible { get; set; } = true;

        /// <summary>World extents; throws when the entity has no geometry.</summary>
        public Extents3d GeometricExtents => Bounds ?? throw new Runtime.Exception(ErrorStatus.InvalidExtents);

        /// <summary>World extents; null when the entity has no geometry.</summary>
        public Extents3d? Bounds
        {
            get
            {
                Extents3d? e = null;
                foreach (var p in Points(0)) e = Extents3d.Add(e, p);
                return e;
            }
        }

        public void TransformBy(Matrix3d m)
        {
            Touch();
            Transform(m);
        }

        /// <summary>
        /// Empty here; in AutoCAD this marks the entity's graphics for regeneration, so this call
        /// changes and redraws nothing in the stub.
        /// </summary>
        public void RecordGraphicsModified(bool setModified) { }

        /// <summary>Name used by selection filters (DXF entity name).</summary>
        internal virtual string DxfName => "";

        /// <summary>Points whose box is the entity's extents (depth guards nested blocks).</summary>
        internal virtual IEnumerable<Point3d> Points(int depth) => Enumerable.Empty<Point3d>();

        internal virtual void Transform(Matrix3d m) { }

        internal static Point3d Offset(Point3d p, double dx, double dy, double angle)
            => new Point3d(p.X + dx * Math.Cos(angle) - dy * Math.Sin(angle), p.Y + dx * Math.Sin(angle) + dy * Math.Cos(angle), p.Z);

        /// <summary>Angle and length of the transformed X axis of a rotation.</summary>
        internal static void TransformedAxis(Matrix3d m, double rotation, out double angle, out double factor)
        {
            var v = m.Apply(new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0));
            angle = Math.Atan2(v.Y, v.X);
            factor = v.Length;
        }
    }

    public class Line : Entity
    {
        internal Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; internal set; }
        public Point3d EndPoint { get; internal set; }
        internal override string DxfName => "LINE";
        internal override IEnumerable<Point3d> Points(int depth) => new[] { StartPoint, EndPoint };
        internal override void Transform(Matrix3d m) { StartPoint = m.Apply(StartPoint); EndPoint = m.Apply(EndPoint); }
    }

    /// <summary>Lightweight polyline: 2-D vertices at an elevation.</summary>
    public class Polyline : Entity
    {
        internal struct Vertex
        {
            public Point2d Point;
            public double Bulge, StartWidth, EndWidth;
        }

        internal List<Vertex> vertices = new List<Vertex>();
        internal double Elevation;

        public Polyline() { }
        public Polyline(int vertices) { this.vertices = new List<Vertex>(vertices); }

        public bool Closed { get; set; }
        public int NumberOfVertices => vertices.Count;

        public Point3d GetPoint3dAt(int index)
        {
            CheckIndex(index);
            return new Point3d(vertices[index].Point.X, vertices[index].Point.Y, Elevation);
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            if (index < 0 || index > vertices.Count) throw new Runtime.Exception(ErrorStatus.InvalidIndex);
            vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        public void SetPointAt(int index, Point2d pt)
        {
            CheckIndex(index);
            var v = vertices[index];
            v.Point = pt;
            vertices[index] = v;
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= vertices.Count) throw new Runtime.Exception(ErrorStatus.InvalidIndex);
        }

        internal override string DxfName => "LWPOLYLINE";
        /// <summary>
        /// Only the vertex points form the box, and bulges and widths are ignored. An arc segment
        /// that bulges past its end points therefore lies outside these extents, unlike in AutoCAD,
        /// whose extents take in the arcs.
        /// </summary>
        internal override IEnumerable<Point3d> Points(int depth) => vertices.Select(v => new Point3d(v.Point.X, v.Point.Y, Elevation)).ToArray();

        internal override void Transform(Matrix3d m)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                var p = m.Apply(GetPoint3dAt(i));
                var v = vertices[i];
                v.Point = new Point2d(p.X, p.Y);
                vertices[i] = v;
            }
            if (vertices.Count > 0) Elevation = m.Apply(new Point3d(0, 0, Elevation)).Z;
        }

        internal override void CloneCollections() { vertices = new List<Vertex>(vertices); }
    }

    /// <summary>Single-line text; Position is the left end of its base line.</summary>
    public class DBText : Entity
    {
        public DBText() { }
        public Point3d Position { get; set; }
        public double Height { get; set; } = 2.5;
        public string TextString { get; set; } = "";
        public ObjectId TextStyleId { get; set; }
        internal double Rotation;
        internal double WidthFactor = 1.0;

        internal override string DxfName => "TEXT";

        /// <summary>Width of a text line: full-width (CJK) characters count one height, others 0.6 of it.</summary>
        internal static double TextWidth(string text, double height)
            => (text ?? "").Sum(c => c >= 0x2E80 ? 1.0 : 0.6) * height;

        /// <summary>
        /// The box is estimated with TextWidth, which counts 0.6 or 1.0 of the height per
        /// character. AutoCAD measures the font's glyphs, so here the extents of text and window
        /// picks on text are approximate.
        /// </summary>
        internal override IEnumerable<Point3d> Points(int depth)
        {
            if (string.IsNullOrEmpty(TextString)) return Enumerable.Empty<Point3d>();
            var w = TextWidth(TextString, Height) * WidthFactor;
            return new[] { Position, Offset(Position, w, 0, Rotation), Offset(Position, w, Height, Rotation), Offset(Position, 0, Height, Rotation) };
        }

        internal override void Transform(Matrix3d m)
        {
            TransformedAxis(m, Rotation, out var angle, out var factor);
            Position = m.Apply(Position);
            Rotation = angle;
            Height *= factor;
        }
    }

    /// <summary>Multi-line text; Location is its top-left corner.</summary>
    public class MText : Entity
    {
        internal MText() { }
        public Point3d Location { get; internal set; }
        internal string Contents = "";
        internal double TextHeight = 2.5;
        internal double Width;
        internal double Rotation;

        /// <summary>The text without formatting codes; paragraphs are separated by "\r\n".</summary>
        public string Text => StripFormatting(Contents);

        internal override string DxfName => "MTEXT";

        internal static string StripFormatting(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < (s ?? "").Length; i++)
            {
                char c = s[i];
                if (c == '{' || c == '}') continue;
                if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
                char k = s[++i];
                switch (k)
                {
                    case 'P': sb.Append("\r\n"); break;
                    case '~': sb.Append(' '); break;
                    case '\\': case '{': case '}': sb.Append(k); break;
                    case 'S':
                        int end = s.IndexOf(';', i);
                        if (end < 0) end = s.Length;
                        sb.Append(s.Substring(i + 1, end - i - 1).Replace('^', '/').Replace('#', '/'));
                        i = end;
                        break;
                    case 'L': case 'l': case 'O': case 'o': case 'K': case 'k': break;
                    default:
                        // codes with an argument up to ';' (\A1; \C2; \fArial|b0; \H2.5; \Q; \T; \W)
                        int semi = s.IndexOf(';', i);
                        if (semi >= 0) i = semi; else sb.Append(k);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// These sizes are estimates made from character counts, where AutoCAD measures the
        /// formatted text. When Width is zero, the width comes from the longest line. The height is
        /// (5n − 2)/3 text heights for n lines, so 2 lines of height 2.5 give 2.5 × 8 / 3 ≈ 6.67.
        /// </summary>
        internal override IEnumerable<Point3d> Points(int depth)
        {
            var lines = Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (lines.All(string.IsNullOrEmpty)) return Enumerable.Empty<Point3d>();
            var w = Width > 0 ? Width : lines.Max(l => DBText.TextWidth(l, TextHeight));
            var h = TextHeight * (lines.Length * 5 - 2) / 3.0;
            return new[] { Location, Offset(Location, w, 0, Rotation), Offset(Location, w, -h, Rotation), Offset(Location, 0, -h, Rotation) };
        }

        internal override void Transform(Matrix3d m)
        {
            TransformedAxis(m, Rotation, out var angle, out var factor);
            Location = m.Apply(Location);
            Rotation = angle;
            TextHeight *= factor;
            Width *= factor;
        }
    }

    /// <summary>Attribute template inside a block definition (not shown by the block's references).</summary>
    public class AttributeDefinition : DBText
    {
        internal AttributeDefinition() { }
        public string Tag { get; internal set; } = "";
        internal override string DxfName => "ATTDEF";
    }

    /// <summary>Attribute value carried by a block reference.</summary>
    public class AttributeReference : DBText
    {
        internal AttributeReference() { }
        public string Tag { get; internal set; } = "";
        internal override string DxfName => "ATTRIB";
    }

    /// <summary>Ids of a block reference's attributes.</summary>
    public class AttributeCollection : IEnumerable<ObjectId>
    {
        internal readonly List<ObjectId> ids = new List<ObjectId>();
        public IEnumerator<ObjectId> GetEnumerator() => ((IEnumerable<ObjectId>)ids.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An insertion of a block definition at Position, rotated (radians) and scaled.</summary>
    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; internal set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; internal set; } = new Scale3d(1, 1, 1);
        public ObjectId BlockTableRecord { get; }
        public AttributeCollection AttributeCollection { get; private set; } = new AttributeCollection();

        /// <summary>
        /// Gives the same box as GeometricExtents, whereas AutoCAD computes a separate best-fit
        /// box.
        /// </summary>
        public Extents3d GeometryExtentsBestFit() => GeometricExtents;

        internal override string DxfName => "INSERT";

        /// <summary>Block coordinates → world: scale about the block's base point, rotate, move to Position.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                var btr = BlockTableRecord.IsNull ? null : BlockTableRecord.db.Lookup(BlockTableRecord.handle) as BlockTableRecord;
                var origin = btr?.Origin ?? Point3d.Origin;
                return Matrix3d.Displacement(Position - Point3d.Origin)
                    * Matrix3d.Rotation(Rotation, new Vector3d(0, 0, 1), Point3d.Origin)
                    * Matrix3d.Scaling(ScaleFactors.X, ScaleFactors.Y, ScaleFactors.Z)
                    * Matrix3d.Displacement(Point3d.Origin - origin);
            }
        }

        internal override IEnumerable<Point3d> Points(int depth)
        {
            var result = new List<Point3d>();
            if (depth > 16 || BlockTableRecord.IsNull) return result;
            var btr = BlockTableRecord.db.Lookup(BlockTableRecord.handle) as BlockTableRecord;
            if (btr == null) return result;
            var m = BlockTransform;
            foreach (var id in btr)
                if (id.db.Lookup(id.handle) is Entity e && e.Visible && !(e is AttributeDefinition))
                    result.AddRange(e.Points(depth + 1).Select(p => m.Apply(p)));
            foreach (var id in AttributeCollection)
                if (id.db?.Lookup(id.handle) is Entity a && a.Visible && !a.erased) result.AddRange(a.Points(depth + 1));
            return result;
        }

        internal override void Transform(Matrix3d m)
        {
            TransformedAxis(m, Rotation, out var angle, out var factor);
            Position = m.Apply(Position);
            Rotation = angle;
            ScaleFactors = new Scale3d(ScaleFactors.X * factor, ScaleFactors.Y * factor, ScaleFactors.Z * factor);
            foreach (var id in AttributeCollection)
                if (id.db?.Lookup(id.handle) is Entity a) a.TransformBy(m);
        }

        internal override void CloneCollections()
        {
            var c = new AttributeCollection();
            c.ids.AddRange(AttributeCollection.ids);
            AttributeCollection = c;
        }
    }

    public enum CellAlignment
    {
        MiddleLeft = 4,
        MiddleCenter = 5,
    }

    public class Cell
    {
        internal Cell() { }
        public CellAlignment? Alignment { get; set; }
        public double? TextHeight { get; set; }
        public string TextString { get; set; }
    }

    public class CellRange
    {
        private readonly Table table;
        internal CellRange(Table table) { this.table = table; }
        public Cell this[int row, int column]
        {
            get
            {
                if (row < 0 || column < 0 || row >= table.cells.GetLength(0) || column >= table.cells.GetLength(1))
                    throw new Runtime.Exception(ErrorStatus.InvalidIndex);
                return table.cells[row, column];
            }
        }
    }

    public class Column
    {
        internal Column() { }
        public double Width { get; set; } = 60;
        public string Name { get; set; }
    }

    public class ColumnsCollection
    {
        private readonly Table table;
        internal ColumnsCollection(Table table) { this.table = table; }
        public Column this[int index]
        {
            get
            {
                if (index < 0 || index >= table.columns.Length) throw new Runtime.Exception(ErrorStatus.InvalidIndex);
                return table.columns[index];
            }
        }
    }

    /// <summary>A table; Position is its top-left corner.</summary>
    public class Table : Entity
    {
        internal Cell[,] cells = new Cell[0, 0];
        internal Column[] columns = new Column[0];
        internal double[] rowHeights = new double[0];

        public Table() { }

        public CellRange Cells => new CellRange(this);
        public ColumnsCollection Columns => new ColumnsCollection(this);
        public ObjectId TableStyle { get; set; }
        public Point3d Position { get; set; }
        public double HorizontalCellMargin { get; set; } = 1.5;

        public void SetSize(int rows, int columns)
        {
            var old = cells;
            cells = new Cell[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    cells[r, c] = r < old.GetLength(0) && c < old.GetLength(1) ? old[r, c] : new Cell();
            var cols = new Column[columns];
            for (int c = 0; c < columns; c++) cols[c] = c < this.columns.Length ? this.columns[c] : new Column();
            this.columns = cols;
            var heights = new double[rows];
            for (int r = 0; r < rows; r++) heights[r] = r < rowHeights.Length ? rowHeights[r] : 10;
            rowHeights = heights;
        }

        public void SetRowHeight(double height)
        {
            for (int r = 0; r < rowHeights.Length; r++) rowHeights[r] = height;
        }

        /// <summary>Lays the cells out; sizes are kept as set, nothing else to compute here.</summary>
        public void GenerateLayout() { }

        internal override string DxfName => "ACAD_TABLE";

        internal override IEnumerable<Point3d> Points(int depth)
        {
            if (columns.Length == 0 || rowHeights.Length == 0) return Enumerable.Empty<Point3d>();
            double w = columns.Sum(c => c.Width), h = rowHeights.Sum();
            return new[] { Position, new Point3d(Position.X + w, Position.Y - h, Position.Z) };
        }

        /// <summary>
        /// Only the top-left corner moves, and the rotation and scale of the matrix are dropped, so
        /// the table keeps its size and stays axis-aligned. AutoCAD applies the whole
        /// transformation to a table.
        /// </summary>
        internal override void Transform(Matrix3d m) { Position = m.Apply(Position); }

        internal override void CloneCollections()
        {
            var c = new Cell[cells.GetLength(0), cells.GetLength(1)];
            for (int r = 0; r < c.GetLength(0); r++)
                for (int k = 0; k < c.GetLength(1); k++)
                {
                    var o = cells[r, k];
                    c[r, k] = new Cell { Alignment = o.Alignment, TextHeight = o.TextHeight, TextString = o.TextString };
                }
            cells = c;
            columns = columns.Select(o => new Column { Width = o.Width, Name = o.Name }).ToArray();
            rowHeights = (double[])rowHeights.Clone();
        }
    }
}
