// Stand-in for AutoCAD (not Autodesk code): the command line of a document. Prompts are answered with the lines
// the user types (HostServices.ReadLine); messages go to HostServices.Output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.StandIn;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        private readonly Document document;
        private ViewTableRecord view = new ViewTableRecord();
        private ObjectId[] implied = new ObjectId[0];
        // nominal size in pixels of the drawing window (PointToWorld)
        private const int ScreenWidth = 1000, ScreenHeight = 1000;

        internal Editor(Document document) { this.document = document; }

        /// <summary>User coordinate system → world: the stand-in works in world coordinates.</summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        public ViewTableRecord GetCurrentView() => view.Copy();
        public void SetCurrentView(ViewTableRecord value) { view = value.Copy(); }

        /// <summary>
        /// The form argument is ignored and nothing is hidden. AutoCAD hides the modal form while
        /// the user works in the drawing and shows it again when the interaction is disposed.
        /// </summary>
        public EditorUserInteraction StartUserInteraction(System.Windows.Forms.Control modalForm) => new EditorUserInteraction();

        /// <summary>
        /// Empty here; AutoCAD redraws the drawing window.
        /// </summary>
        public void UpdateScreen() { }

        public void WriteMessage(string message, params object[] parameter)
        {
            var text = parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter);
            HostServices.Output.Write(text);
            HostServices.Output.Flush();
        }

        /// <summary>Screen pixel of the drawing window → world point of the current view.</summary>
        public Point3d PointToWorld(System.Drawing.Point pt)
        {
            double unit = Math.Max(view.Width / ScreenWidth, view.Height / ScreenHeight);
            return new Point3d(view.CenterPoint.X + (pt.X - ScreenWidth / 2.0) * unit,
                view.CenterPoint.Y - (pt.Y - ScreenHeight / 2.0) * unit, 0);
        }

        public PromptPointResult GetPoint(string message) => ReadPoint(message);

        /// <summary>Drags the jig: one typed point is sampled; Enter gives None, a cancel gives Cancel.</summary>
        public PromptResult Drag(Jig jig) => new PromptResult(jig.Run(new TypedJigPrompts(this)));

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        /// <summary>Reads selection lines until an empty line (SingleOnly: one line that selects something).</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            // SingleOnly is the only option read. Prompt texts such as MessageForAdding are not
            // shown, and the fixed "Select objects: " prompt is used instead.
            var picked = new List<ObjectId>();
            while (true)
            {
                var line = ReadLine("\nSelect objects: ");
                if (IsCancel(line)) return new PromptSelectionResult(PromptStatus.Cancel, null);
                line = line.Trim();
                if (line.Length == 0) break;
                var found = ParseSelection(line);
                if (found == null) { WriteMessage("\n*Invalid selection*"); continue; }
                var ok = Filter(found, filter).ToArray();
                picked.AddRange(ok);
                WriteMessage("\n{0} found", ok.Length);
                if (options.SingleOnly && picked.Count > 0) break;
            }
            return Result(picked.Distinct());
        }

        public PromptSelectionResult SelectAll(SelectionFilter filter) => Result(Filter(Entities(), filter));

        /// <summary>Entities whose extents lie inside or cross the window.</summary>
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter)
            => Result(Filter(InWindow(pt1, pt2, true), filter));

        /// <summary>The pickfirst set; Value is null when it is empty.</summary>
        public PromptSelectionResult SelectImplied()
        {
            var ids = implied.Where(id => !id.IsErased && id.db != null && id.db.Lookup(id.handle) != null).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        internal void SetImpliedSelectionCore(ObjectId[] ids)
        {
            implied = (ids ?? new ObjectId[0]).ToArray();
            document.RaiseImpliedSelectionChanged();
        }

        // ---- input ----

        internal static bool IsCancel(string line)
        {
            if (line == null) return true;
            var t = line.Trim();
            return t.Equals("*Cancel*", StringComparison.OrdinalIgnoreCase) || t == "^C" || t.Equals("ESC", StringComparison.OrdinalIgnoreCase);
        }

        internal string ReadLine(string prompt)
        {
            if (!string.IsNullOrEmpty(prompt)) WriteMessage(prompt);
            return HostServices.ReadLine?.Invoke();
        }

        /// <summary>Reads a point "x,y" or "x,y,z"; asks again for anything else.</summary>
        internal PromptPointResult ReadPoint(string message)
        {
            while (true)
            {
                var line = ReadLine(message);
                if (IsCancel(line)) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (line.Trim().Length == 0) return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                if (TryParsePoint(line, out var p)) return new PromptPointResult(PromptStatus.OK, p);
                WriteMessage("\nPoint required (x,y or x,y,z).");
            }
        }

        internal static bool TryParsePoint(string text, out Point3d p)
        {
            p = Point3d.Origin;
            var parts = text.Trim().Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        // ---- selection ----

        private IEnumerable<Entity> Entities() => document.Database.CurrentSpaceEntities().Where(e => !e.erased);

        private IEnumerable<ObjectId> Filter(IEnumerable<Entity> entities, SelectionFilter filter)
            => entities.Where(e => filter == null || filter.Matches(e)).Select(e => e.ObjectId);

        private IEnumerable<ObjectId> Filter(IEnumerable<ObjectId> ids, SelectionFilter filter)
            => Filter(ids.Select(id => id.db.Lookup(id.handle) as Entity).Where(e => e != null), filter);

        private static PromptSelectionResult Result(IEnumerable<ObjectId> ids)
        {
            var a = ids.ToArray();
            return a.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(a));
        }

        /// <summary>
        /// Tests each entity's extents box, not its geometry. A crossing window that meets only an
        /// empty corner of a box still picks that entity, whereas AutoCAD tests the actual
        /// geometry.
        /// </summary>
        private IEnumerable<Entity> InWindow(Point3d a, Point3d b, bool crossing)
        {
            double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X), y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
            foreach (var e in Entities())
            {
                var ext = e.Bounds;
                if (!ext.HasValue) continue;
                var mn = ext.Value.MinPoint; var mx = ext.Value.MaxPoint;
                bool inside = mn.X >= x0 && mx.X <= x1 && mn.Y >= y0 && mx.Y <= y1;
                bool touches = mn.X <= x1 && mx.X >= x0 && mn.Y <= y1 && mx.Y >= y0;
                if (crossing ? touches : inside) yield return e;
            }
        }

        /// <summary>"W p1 p2", "C p1 p2", "ALL", a point (the entity whose extents border is nearest) or hex handles;
        /// null if not understood.</summary>
        private List<Entity> ParseSelection(string line)
        {
            var tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var first = tokens[0].ToUpperInvariant();
            if (first == "ALL") return Entities().ToList();
            if ((first == "W" || first == "C") && tokens.Length == 3
                && TryParsePoint(tokens[1], out var p1) && TryParsePoint(tokens[2], out var p2))
                return InWindow(p1, p2, first == "C").ToList();
            if (tokens.Length == 1 && TryParsePoint(tokens[0], out var p))
            {
                // like a pick box: the entity whose outline (extents border) passes nearest the point
                double tol = view.Height / 200;
                Entity hit = null;
                double best = double.MaxValue;
                foreach (var e in Entities())
                {
                    var b = e.Bounds;
                    if (!b.HasValue) continue;
                    var mn = b.Value.MinPoint; var mx = b.Value.MaxPoint;
                    if (p.X < mn.X - tol || p.X > mx.X + tol || p.Y < mn.Y - tol || p.Y > mx.Y + tol) continue;
                    double d = Math.Min(Math.Min(Math.Abs(p.X - mn.X), Math.Abs(mx.X - p.X)), Math.Min(Math.Abs(p.Y - mn.Y), Math.Abs(mx.Y - p.Y)));
                    if (d < best) { best = d; hit = e; }
                }
                return hit == null ? new List<Entity>() : new List<Entity> { hit };
            }
            var list = new List<Entity>();
            foreach (var t in tokens)
            {
                if (!long.TryParse(t, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h)) return null;
                if (document.Database.Lookup(h) is Entity e && !e.erased) list.Add(e);
            }
            return list;
        }
    }
}
