// Stand-in for AutoCAD (not Autodesk code): prompt options, results, jigs and selection sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        /// <summary>
        /// AutoCAD's PromptStatus has further values, such as Keyword, which this stub lacks.
        /// </summary>
        None = 5000,
        OK = 5100,
        Error = -5001,
        Cancel = -5002,
    }

    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = 2,
    }

    [Flags]
    public enum UserInputControls
    {
        GovernedByUCSDetect = 0x1,
        Accept3dCoordinates = 0x2,
        NullResponseAccepted = 0x4,
        InitialBlankTerminatesInput = 0x8,
        AnyBlankTerminatesInput = 0x10,
        GovernedByOrthoMode = 0x20,
        InitialValueAccepted = 0x40,
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status) { Status = status; }
        public PromptStatus Status { get; }
        public override string ToString() => Status.ToString();
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status) { Value = value; }
        /// <summary>The point in user coordinates.</summary>
        public Point3d Value { get; }
    }

    public class PromptSelectionOptions
    {
        public PromptSelectionOptions() { }
        public bool AllowDuplicates { get; set; }
        public bool SingleOnly { get; set; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        /// <summary>The selected objects; null when nothing was selected.</summary>
        public SelectionSet Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToArray(); }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
        public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Filter list: DXF code 0 = entity name (comma lists, * wildcards), 8 = layer, 2 = block name;
    /// -4 groups "&lt;or" … "or&gt;", "&lt;and" … "and&gt;", "&lt;not" … "not&gt;"; the top level is an and.</summary>
    public class SelectionFilter
    {
        private readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value ?? new TypedValue[0]; }

        internal bool Matches(Entity e)
        {
            int i = 0;
            var all = new List<bool>();
            while (i < values.Length) all.Add(Eval(e, ref i));
            return all.All(b => b);
        }

        private bool Eval(Entity e, ref int i)
        {
            var tv = values[i++];
            if (tv.TypeCode != -4) return Test(e, tv);
            var op = (tv.Value as string ?? "").Trim().ToLowerInvariant();
            var group = op.TrimStart('<');
            var results = new List<bool>();
            while (i < values.Length && !(values[i].TypeCode == -4 && (values[i].Value as string ?? "").Trim().ToLowerInvariant() == group + ">"))
                results.Add(Eval(e, ref i));
            i++; // the closing operator
            switch (group)
            {
                case "or": return results.Any(b => b);
                case "not": return !results.All(b => b);
                case "xor": return results.Count(b => b) == 1;
                default: return results.All(b => b);
            }
        }

        private static bool Test(Entity e, TypedValue tv)
        {
            var s = Convert.ToString(tv.Value);
            switch (tv.TypeCode)
            {
                case 0: return Wild(e.DxfName, s);
                case 8:
                    var layer = e.LayerId.IsNull ? null : e.LayerId.GetObject(OpenMode.ForRead) as SymbolTableRecord;
                    return Wild(layer?.Name ?? "0", s);
                case 2:
                    var br = e as BlockReference;
                    var btr = br == null || br.BlockTableRecord.IsNull ? null : br.BlockTableRecord.GetObject(OpenMode.ForRead) as SymbolTableRecord;
                    return btr != null && Wild(btr.Name, s);
                // Any other DXF code passes every entity in this stub, whereas AutoCAD also
                // filters on codes such as colour (62).
                default: return true;
            }
        }

        private static bool Wild(string name, string patterns)
        {
            foreach (var p in (patterns ?? "").Split(','))
            {
                // Only * and ? are wildcards in this stub. AutoCAD's filter patterns also treat
                // characters such as #, @, [ ] and ~ as wildcards, but here they match only
                // themselves.
                var rx = "^" + System.Text.RegularExpressions.Regex.Escape(p.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                if (System.Text.RegularExpressions.Regex.IsMatch(name ?? "", rx, System.Text.RegularExpressions.RegexOptions.IgnoreCase)) return true;
            }
            return false;
        }
    }

    public class JigPromptOptions
    {
        internal JigPromptOptions() { }
        internal string Message = "";
        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPromptPointOptions : JigPromptOptions
    {
        public JigPromptPointOptions(string messageAndKeywords) { Message = messageAndKeywords ?? ""; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    /// <summary>What a jig asks the host for while it is dragged.</summary>
    public abstract class JigPrompts
    {
        internal JigPrompts() { }
        public abstract PromptPointResult AcquirePoint(JigPromptPointOptions options);
    }

    /// <summary>The host's prompts: each AcquirePoint reads one typed point.</summary>
    internal sealed class TypedJigPrompts : JigPrompts
    {
        private readonly Editor editor;
        internal PromptStatus LastStatus = PromptStatus.OK;
        internal TypedJigPrompts(Editor editor) { this.editor = editor; }

        public override PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            // a jig's prompt is often blank: the console user still needs to see that a point is asked for
            var r = editor.ReadPoint(string.IsNullOrWhiteSpace(options.Message) ? "\nSpecify point: " : options.Message);
            LastStatus = r.Status;
            return r;
        }
    }

    public abstract class Jig
    {
        internal Jig() { }
        internal abstract PromptStatus Run(TypedJigPrompts prompts);
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        protected abstract bool Update();

        /// <summary>One sample from the typed point, then Update. A cursor moves on its way to a point, so the
        /// entity shows the point even when the sampler finds it equal to its start value (NoChange).</summary>
        internal override PromptStatus Run(TypedJigPrompts prompts)
        {
            var status = Sampler(prompts);
            if (prompts.LastStatus != PromptStatus.OK) return prompts.LastStatus;
            if (status == SamplerStatus.Cancel) return PromptStatus.Cancel;
            Update();
            return PromptStatus.OK;
        }
    }

    /// <summary>Returned by StartUserInteraction while a modal dialog lets the user work in the drawing.</summary>
    public class EditorUserInteraction : IDisposable
    {
        internal EditorUserInteraction() { }
        /// <summary>
        /// End and Dispose do nothing in this stub, whereas in AutoCAD ending the interaction hands
        /// control back to the modal dialog.
        /// </summary>
        public void End() { }
        public void Dispose() { }
    }
}
