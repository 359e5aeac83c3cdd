// Stand-in for AutoCAD (not Autodesk code): the stand-in's own drawing file, a JSON text (Newtonsoft.Json).
// It holds the drawing's settings, layers, text styles, block definitions, model and paper space entities
// (with their handles) and extension dictionaries with their Xrecords. Layouts and page setups are not kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.StandIn
{
    internal static class DrawingFile
    {
        private const string Format = "AutoCAD stand-in drawing 1";

        // ---- write ----

        internal static void Write(Database db, string path)
        {
            var root = new JObject
            {
                ["format"] = Format,
                ["tileMode"] = db.TileMode,
                ["cannoscale"] = new JObject { ["name"] = db.Cannoscale.Name, ["scale"] = db.Cannoscale.Scale },
                ["nextHandle"] = Hex(db.nextHandle),
            };
            var layers = new JArray();
            foreach (var id in Table<LayerTable>(db, db.LayerTableId))
                if (Get(id) is LayerTableRecord l && !l.erased)
                    layers.Add(WithExt(new JObject { ["handle"] = Hex(l.handle), ["name"] = l.Name, ["color"] = ColorText(l.Color), ["frozen"] = l.IsFrozen, ["plottable"] = l.IsPlottable }, l));
            root["layers"] = layers;
            var styles = new JArray();
            foreach (var id in Table<TextStyleTable>(db, db.TextStyleTableId))
                if (Get(id) is TextStyleTableRecord t && !t.erased)
                    styles.Add(new JObject { ["handle"] = Hex(t.handle), ["name"] = t.Name, ["fileName"] = t.FileName, ["bigFontFileName"] = t.BigFontFileName, ["textSize"] = t.TextSize, ["xScale"] = t.XScale });
            root["textStyles"] = styles;
            root["currentTextStyle"] = db.Textstyle.IsNull ? null : (Get(db.Textstyle) as SymbolTableRecord)?.Name;
            var blocks = new JArray();
            foreach (var id in Table<BlockTable>(db, db.BlockTableId))
                if (Get(id) is BlockTableRecord b && !b.erased)
                    blocks.Add(WithExt(new JObject
                    {
                        ["handle"] = Hex(b.handle),
                        ["name"] = b.Name,
                        ["origin"] = Pt(b.Origin),
                        ["entities"] = new JArray(b.Select(e => WriteEntity((Entity)Get(e))).Where(e => e != null)),
                    }, b));
            root["blocks"] = blocks;
            var nod = (DBDictionary)Get(db.NamedObjectsDictionaryId);
            // Top-level named-object entries whose key starts with ACAD_ are left out, so
            // AutoCAD's own dictionaries such as ACAD_GROUP or ACAD_LAYOUT are not kept. Only the
            // other entries survive a save.
            root["namedObjects"] = WriteDictionary(nod, key => !key.StartsWith("ACAD_", StringComparison.OrdinalIgnoreCase));
            // arrays of plain values (points, typed values) on one line (JSON strings hold no raw line breaks)
            var text = Regex.Replace(root.ToString(Formatting.Indented), @"\[[^\[\]{}]*\]", m => Regex.Replace(Regex.Replace(m.Value, @"\[\s*\n\s*|\s*\n\s*\]", x => x.Value.Trim()), @",\s*\n\s*", ", "));
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }

        private static JObject WriteEntity(Entity e)
        {
            var o = new JObject { ["type"] = e.DxfName, ["handle"] = Hex(e.handle) };
            var layer = e.LayerId.IsNull ? null : Get(e.LayerId) as SymbolTableRecord;
            if (layer != null && layer.Name != "0") o["layer"] = layer.Name;
            if (e.Color != null) o["color"] = ColorText(e.Color);
            if (!e.Visible) o["visible"] = false;
            switch (e)
            {
                case Line l:
                    o["start"] = Pt(l.StartPoint); o["end"] = Pt(l.EndPoint);
                    break;
                case Polyline p:
                    // Each vertex keeps X, Y and an optional bulge. The start and end widths that
                    // AutoCAD keeps per lightweight polyline vertex are not saved, and reading
                    // passes 0 for both.
                    o["vertices"] = new JArray(p.vertices.Select(v => v.Bulge == 0 ? new JArray(v.Point.X, v.Point.Y) : new JArray(v.Point.X, v.Point.Y, v.Bulge)));
                    o["closed"] = p.Closed;
                    if (p.Elevation != 0) o["elevation"] = p.Elevation;
                    break;
                case AttributeDefinition ad:
                    WriteText(o, ad); o["tag"] = ad.Tag;
                    break;
                case DBText t:
                    WriteText(o, t);
                    break;
                case MText m:
                    o["location"] = Pt(m.Location); o["contents"] = m.Contents; o["height"] = m.TextHeight;
                    if (m.Width != 0) o["width"] = m.Width;
                    if (m.Rotation != 0) o["rotation"] = m.Rotation;
                    break;
                case BlockReference br:
                    o["block"] = (Get(br.BlockTableRecord) as SymbolTableRecord)?.Name;
                    o["position"] = Pt(br.Position);
                    if (br.Rotation != 0) o["rotation"] = br.Rotation;
                    o["scale"] = new JArray(br.ScaleFactors.X, br.ScaleFactors.Y, br.ScaleFactors.Z);
                    var atts = new JArray();
                    foreach (var id in br.AttributeCollection)
                        if (Get(id) is AttributeReference a && !a.erased)
                        {
                            var ao = new JObject { ["handle"] = Hex(a.handle), ["tag"] = a.Tag };
                            WriteText(ao, a);
                            atts.Add(WithExt(ao, a));
                        }
                    if (atts.Count > 0) o["attributes"] = atts;
                    break;
                case Table tb:
                    o["position"] = Pt(tb.Position);
                    o["columns"] = new JArray(tb.columns.Select(c => new JObject { ["name"] = c.Name, ["width"] = c.Width }));
                    o["rowHeights"] = new JArray(tb.rowHeights);
                    var rows = new JArray();
                    for (int r = 0; r < tb.cells.GetLength(0); r++)
                    {
                        var row = new JArray();
                        for (int c = 0; c < tb.cells.GetLength(1); c++)
                        {
                            var cell = tb.cells[r, c];
                            row.Add(new JObject { ["text"] = cell.TextString, ["height"] = cell.TextHeight, ["alignment"] = cell.Alignment?.ToString() });
                        }
                        rows.Add(row);
                    }
                    o["cells"] = rows;
                    break;
                default:
                    // Entity types not listed above, such as circles, arcs, hatches and
                    // dimensions, are silently left out of the saved block. AutoCAD saves every
                    // entity of a drawing.
                    return null;
            }
            return WithExt(o, e);
        }

        private static void WriteText(JObject o, DBText t)
        {
            o["position"] = Pt(t.Position); o["text"] = t.TextString; o["height"] = t.Height;
            if (t.Rotation != 0) o["rotation"] = t.Rotation;
            if (t.WidthFactor != 1) o["widthFactor"] = t.WidthFactor;
            var style = t.TextStyleId.IsNull ? null : Get(t.TextStyleId) as SymbolTableRecord;
            if (style != null) o["style"] = style.Name;
        }

        private static JObject WithExt(JObject o, DBObject obj)
        {
            if (!obj.extensionDictionary.IsNull && Get(obj.extensionDictionary) is DBDictionary d && !d.erased)
                o["extensionDictionary"] = WriteDictionary(d, k => true);
            return o;
        }

        /// <summary>{ key: { "xrecord": [[code, value], …] } or { "dictionary": { … } } }</summary>
        private static JObject WriteDictionary(DBDictionary d, Func<string, bool> keep)
        {
            var o = new JObject();
            foreach (var e in d)
            {
                if (!keep(e.Key)) continue;
                switch (Get(e.Value))
                {
                    case Xrecord x:
                        var data = new JArray();
                        if (x.Data != null)
                            foreach (var tv in x.Data.values) data.Add(new JArray(tv.TypeCode, tv.Value == null ? null : JToken.FromObject(tv.Value)));
                        o[e.Key] = WithExt(new JObject { ["handle"] = Hex(x.handle), ["xrecord"] = data }, x);
                        break;
                    case DBDictionary sub:
                        o[e.Key] = WithExt(new JObject { ["handle"] = Hex(sub.handle), ["dictionary"] = WriteDictionary(sub, k => true) }, sub);
                        break;
                }
            }
            return o;
        }

        // ---- read ----

        internal static Database Read(string path)
        {
            JObject root;
            try { root = JObject.Parse(File.ReadAllText(path)); }
            catch (JsonException) { throw new Runtime.Exception(Runtime.ErrorStatus.BadDxf); }
            if ((string)root["format"] != Format) throw new Runtime.Exception(Runtime.ErrorStatus.BadDxf);
            var db = new Database();
            db.TileMode = (bool?)root["tileMode"] ?? true;
            if (root["cannoscale"] is JObject cs) db.Cannoscale = new AnnotationScale((string)cs["name"], (double)cs["scale"]);
            db.nextHandle = Math.Max(db.nextHandle, ParseHex((string)root["nextHandle"]));

            var lt = (LayerTable)Get(db.LayerTableId);
            foreach (JObject l in root["layers"] ?? new JArray())
            {
                var name = (string)l["name"];
                var rec = lt.Has(name) ? (LayerTableRecord)Get(lt[name]) : null;
                if (rec == null) { rec = new LayerTableRecord { Name = name }; Add(db, lt, rec, l); }
                rec.Color = ParseColor((string)l["color"]);
                rec.IsFrozen = (bool?)l["frozen"] ?? false;
                rec.IsPlottable = (bool?)l["plottable"] ?? true;
                ReadExt(db, rec, l);
            }
            var tst = (TextStyleTable)Get(db.TextStyleTableId);
            foreach (JObject t in root["textStyles"] ?? new JArray())
            {
                var name = (string)t["name"];
                var rec = tst.Has(name) ? (TextStyleTableRecord)Get(tst[name]) : null;
                if (rec == null) { rec = new TextStyleTableRecord { Name = name }; Add(db, tst, rec, t); }
                rec.FileName = (string)t["fileName"] ?? "";
                rec.BigFontFileName = (string)t["bigFontFileName"] ?? "";
                rec.TextSize = (double?)t["textSize"] ?? 0;
                rec.XScale = (double?)t["xScale"] ?? 1;
            }
            var current = (string)root["currentTextStyle"];
            if (current != null && tst.Has(current)) db.Textstyle = tst[current];

            // all block definitions first, so that references find them
            var bt = (BlockTable)Get(db.BlockTableId);
            var blocks = (root["blocks"] ?? new JArray()).Cast<JObject>().ToList();
            foreach (var b in blocks)
            {
                var name = (string)b["name"];
                if (bt.Has(name)) continue;
                Add(db, bt, new BlockTableRecord { Name = name }, b);
            }
            foreach (var b in blocks)
            {
                var btr = (BlockTableRecord)Get(bt[(string)b["name"]]);
                btr.Origin = ReadPt(b["origin"]);
                ReadExt(db, btr, b);
                foreach (JObject e in b["entities"] ?? new JArray()) ReadEntity(db, bt, btr, e);
            }
            if (root["namedObjects"] is JObject nod) ReadDictionary(db, (DBDictionary)Get(db.NamedObjectsDictionaryId), nod);
            return db;
        }

        private static void Add(Database db, SymbolTable table, SymbolTableRecord rec, JObject o)
        {
            db.Register(rec, table.ObjectId, ParseHex((string)o["handle"]));
            table.records.Add(rec.ObjectId);
        }

        private static void ReadEntity(Database db, BlockTable bt, BlockTableRecord owner, JObject o)
        {
            Entity e;
            var type = ((string)o["type"] ?? "").ToUpperInvariant();
            switch (type)
            {
                case "LINE":
                    e = new Line(ReadPt(o["start"]), ReadPt(o["end"]));
                    break;
                case "LWPOLYLINE":
                    var p = new Polyline();
                    foreach (JArray v in o["vertices"] ?? new JArray())
                        p.AddVertexAt(p.NumberOfVertices, new Point2d((double)v[0], (double)v[1]), v.Count > 2 ? (double)v[2] : 0, 0, 0);
                    p.Closed = (bool?)o["closed"] ?? false;
                    p.Elevation = (double?)o["elevation"] ?? 0;
                    e = p;
                    break;
                case "TEXT":
                    e = ReadText(db, new DBText(), o);
                    break;
                case "ATTDEF":
                    e = ReadText(db, new AttributeDefinition { Tag = (string)o["tag"] ?? "" }, o);
                    break;
                case "MTEXT":
                    e = new MText
                    {
                        Location = ReadPt(o["location"]), Contents = (string)o["contents"] ?? "",
                        TextHeight = (double?)o["height"] ?? 2.5, Width = (double?)o["width"] ?? 0, Rotation = (double?)o["rotation"] ?? 0,
                    };
                    break;
                case "INSERT":
                    var name = (string)o["block"];
                    if (name == null || !bt.Has(name)) throw new Runtime.Exception(Runtime.ErrorStatus.BadDxf);
                    var s = o["scale"] as JArray;
                    e = new BlockReference(ReadPt(o["position"]), bt[name])
                    {
                        Rotation = (double?)o["rotation"] ?? 0,
                        ScaleFactors = s == null ? new Scale3d(1, 1, 1) : new Scale3d((double)s[0], (double)s[1], (double)s[2]),
                    };
                    break;
                case "ACAD_TABLE":
                    var tb = new Table { Position = ReadPt(o["position"]) };
                    var rows = (o["cells"] as JArray) ?? new JArray();
                    var cols = (o["columns"] as JArray) ?? new JArray();
                    tb.SetSize(rows.Count, cols.Count);
                    for (int c = 0; c < cols.Count; c++) { tb.columns[c].Name = (string)cols[c]["name"]; tb.columns[c].Width = (double?)cols[c]["width"] ?? 60; }
                    var heights = (o["rowHeights"] as JArray) ?? new JArray();
                    for (int r = 0; r < rows.Count && r < heights.Count; r++) tb.rowHeights[r] = (double)heights[r];
                    for (int r = 0; r < rows.Count; r++)
                        for (int c = 0; c < cols.Count && c < ((JArray)rows[r]).Count; c++)
                        {
                            var cell = rows[r][c];
                            tb.cells[r, c].TextString = (string)cell["text"];
                            tb.cells[r, c].TextHeight = (double?)cell["height"];
                            var al = (string)cell["alignment"];
                            if (al != null) tb.cells[r, c].Alignment = (CellAlignment)Enum.Parse(typeof(CellAlignment), al);
                        }
                    e = tb;
                    break;
                default:
                    throw new Runtime.Exception(Runtime.ErrorStatus.BadDxf);
            }
            var layer = (string)o["layer"] ?? "0";
            var lt = (LayerTable)Get(db.LayerTableId);
            if (!lt.Has(layer)) lt.Add(new LayerTableRecord { Name = layer });
            e.LayerId = lt[layer];
            e.Color = ParseColor((string)o["color"]);
            e.Visible = (bool?)o["visible"] ?? true;
            db.Register(e, owner.ObjectId, ParseHex((string)o["handle"]));
            owner.entities.Add(e.ObjectId);
            ReadExt(db, e, o);
            if (e is BlockReference br)
                foreach (JObject a in o["attributes"] ?? new JArray())
                {
                    var att = (AttributeReference)ReadText(db, new AttributeReference { Tag = (string)a["tag"] ?? "" }, a);
                    att.LayerId = e.LayerId;
                    db.Register(att, e.ObjectId, ParseHex((string)a["handle"]));
                    br.AttributeCollection.ids.Add(att.ObjectId);
                    ReadExt(db, att, a);
                }
        }

        private static DBText ReadText(Database db, DBText t, JObject o)
        {
            t.Position = ReadPt(o["position"]);
            t.TextString = (string)o["text"] ?? "";
            t.Height = (double?)o["height"] ?? 2.5;
            t.Rotation = (double?)o["rotation"] ?? 0;
            t.WidthFactor = (double?)o["widthFactor"] ?? 1;
            var style = (string)o["style"];
            var tst = (TextStyleTable)Get(db.TextStyleTableId);
            if (style != null && tst.Has(style)) t.TextStyleId = tst[style];
            return t;
        }

        private static void ReadExt(Database db, DBObject obj, JObject o)
        {
            if (!(o["extensionDictionary"] is JObject ext)) return;
            var d = new DBDictionary();
            obj.extensionDictionary = db.Register(d, obj.ObjectId);
            ReadDictionary(db, d, ext);
        }

        private static void ReadDictionary(Database db, DBDictionary d, JObject o)
        {
            foreach (var p in o.Properties())
            {
                if (!(p.Value is JObject v)) continue;
                DBObject obj;
                if (v["xrecord"] is JArray data)
                {
                    var rb = new ResultBuffer();
                    foreach (JArray tv in data) rb.Add(new TypedValue((int)tv[0], ReadValue((int)tv[0], tv[1])));
                    obj = new Xrecord { Data = rb };
                }
                else if (v["dictionary"] is JObject) obj = new DBDictionary();
                else continue;
                db.Register(obj, d.ObjectId, ParseHex((string)v["handle"]));
                d.entries.Add(new DBDictionaryEntry(p.Name, obj.ObjectId));
                if (obj is DBDictionary sub) ReadDictionary(db, sub, (JObject)v["dictionary"]);
                ReadExt(db, obj, v);
            }
        }

        /// <summary>The value's type follows its DXF group code.</summary>
        private static object ReadValue(int code, JToken v)
        {
            if (v == null || v.Type == JTokenType.Null) return null;
            bool In(int a, int b) => code >= a && code <= b;
            // Group codes outside these ranges come back as strings. So values under codes 310–319
            // (byte arrays in AutoCAD) and 330–369 (ObjectIds in AutoCAD) are not restored to
            // those types.
            if (In(10, 59) || In(110, 149) || In(210, 239) || In(460, 469) || In(1010, 1059)) return (double)v;
            if (In(60, 79) || In(170, 179) || In(270, 289) || In(370, 389) || In(400, 409) || In(1060, 1070)) return (short)v;
            if (In(90, 99) || In(420, 429) || In(440, 449) || code == 1071) return (int)v;
            if (In(160, 169)) return (long)v;
            if (In(290, 299)) return (bool)v;
            return (string)v;
        }

        // ---- helpers ----

        private static DBObject Get(ObjectId id) => id.db.Lookup(id.handle);
        private static IEnumerable<ObjectId> Table<T>(Database db, ObjectId id) where T : SymbolTable => (T)Get(id);

        private static string Hex(long h) => h.ToString("X", CultureInfo.InvariantCulture);
        private static long ParseHex(string s)
            => s != null && long.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h) ? h : 0;

        private static JArray Pt(Point3d p) => new JArray(p.X, p.Y, p.Z);
        private static Point3d ReadPt(JToken t)
        {
            if (!(t is JArray a) || a.Count < 2) return Point3d.Origin;
            return new Point3d((double)a[0], (double)a[1], a.Count > 2 ? (double)a[2] : 0);
        }

        /// <summary>
        /// Only the RGB value is written. AutoCAD colors can also be ByLayer, ByBlock or an index
        /// number, and this format has no field to record which method a color used.
        /// </summary>
        private static string ColorText(Colors.Color c)
            => c == null ? null : "#" + c.ColorValue.R.ToString("X2") + c.ColorValue.G.ToString("X2") + c.ColorValue.B.ToString("X2");
        private static Colors.Color ParseColor(string s)
            => string.IsNullOrEmpty(s) ? null : Colors.Color.FromColor(System.Drawing.ColorTranslator.FromHtml(s));
    }
}
