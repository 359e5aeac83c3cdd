// Stand-in for AutoCAD (not Autodesk code): the plot and preview engines. A renderer is not rebuilt: a
// plot to a file writes a plain text record of what was plotted (device, medium, window in drawing
// units, rotation, scale, style sheet, and the entities inside the window); a preview writes the same
// record to the command line and asks the user what to do next.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.StandIn;

namespace Autodesk.AutoCAD.PlottingServices
{
    public static class PlotFactory
    {
        internal static ProcessPlotState State = ProcessPlotState.NotPlotting;

        /// <summary>ForegroundPlotting from BeginPlot until the engine ends the job (EndPlot or Dispose).</summary>
        public static ProcessPlotState ProcessPlotState
        {
            get { return State; }
        }

        /// <summary>An engine that shows each page and asks the user; <paramref name="flags"/> are PreviewEngineFlags.</summary>
        public static PlotEngine CreatePreviewEngine(int flags)
        {
            return new PlotEngine((PreviewEngineFlags)flags);
        }

        public static PlotEngine CreatePublishEngine()
        {
            // Publishing and plain plotting share one engine here: with no preview flags, EndPage
            // never asks the user anything.
            return new PlotEngine(null);
        }
    }

    public class PlotInfo : IDisposable
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }

        /// <summary>Set by PlotInfoValidator: the settings the engine plots with.</summary>
        internal PlotSettings ValidatedSettings;
        internal PlotMedium Medium;

        public void Dispose()
        {
        }
    }

    public class PlotInfoValidator : IDisposable
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; }

        /// <summary>Checks the device and medium of the plot (the override settings, else the layout's). A medium
        /// the device does not offer is refused, or with matching enabled replaced by the closest one in size.</summary>
        public void Validate(PlotInfo info)
        {
            var settings = info.OverrideSettings;
            if (settings == null)
            {
                settings = (PlotSettings)info.Layout.GetObject(OpenMode.ForRead);
            }
            var device = PlotSettingsValidator.Device(settings.DeviceName);
            PlotMedium medium = null;
            foreach (var m in device.Media)
            {
                if (m.CanonicalName == settings.CanonicalMediaName)
                {
                    medium = m;
                }
            }
            // Every policy other than MatchDisabled takes the nearest offered size here, with no
            // prompt and no custom medium made, unlike AutoCAD's prompting and custom-media
            // policies.
            if (medium == null && MediaMatchingPolicy != MatchingPolicy.MatchDisabled && device.Media.Count > 0)
            {
                // the size of the medium asked for, as any device offers it
                PlotMedium wanted = null;
                foreach (var other in PlotConfiguration.Devices)
                {
                    foreach (var m in other.Media)
                    {
                        if (m.CanonicalName == settings.CanonicalMediaName) wanted = m;
                    }
                }
                medium = device.Media[0];
                if (wanted != null)
                {
                    foreach (var m in device.Media)
                    {
                        if (Math.Abs(m.Width - wanted.Width) + Math.Abs(m.Height - wanted.Height)
                            < Math.Abs(medium.Width - wanted.Width) + Math.Abs(medium.Height - wanted.Height))
                        {
                            medium = m;
                        }
                    }
                }
            }
            if (medium == null)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
            info.ValidatedSettings = settings;
            info.Medium = medium;
        }

        public void Dispose()
        {
        }
    }

    public class PlotPageInfo : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class PreviewEndPlotInfo
    {
        /// <summary>The user's choice, filled by PlotEngine.EndPage.</summary>
        public PreviewEndPlotStatus Status { get; set; }
    }

    /// <summary>Keeps the progress the plug-in reports; there is no dialog to show it in.</summary>
    public class PlotProgressDialog : IDisposable
    {
        readonly string[] _messages = new string[(int)PlotMessageIndex.MessageCount];

        /// <summary>
        /// The arguments are ignored here; AutoCAD uses them to set up the progress dialog it
        /// shows.
        /// </summary>
        public PlotProgressDialog(bool isPreview, int sheets, bool showCancelSheetButton)
        {
        }

        public bool IsVisible { get; set; }
        public int LowerPlotProgressRange { get; set; }
        public int UpperPlotProgressRange { get; set; }
        public int PlotProgressPos { get; set; }
        public int LowerSheetProgressRange { get; set; }
        public int UpperSheetProgressRange { get; set; }
        public int SheetProgressPos { get; set; }

        /// <summary>
        /// Messages are only stored here and never shown.
        /// </summary>
        public void set_PlotMsgString(PlotMessageIndex index, string value)
        {
            _messages[(int)index] = value;
        }

        public void OnBeginPlot()
        {
        }

        public void OnEndPlot()
        {
        }

        public void OnBeginSheet()
        {
        }

        public void OnEndSheet()
        {
        }

        public void Dispose()
        {
        }
    }

    public class PlotEngine : IDisposable
    {
        readonly PreviewEngineFlags? _preview;
        string _documentName;
        bool _plotToFile;
        string _fileName;
        readonly StringBuilder _record = new StringBuilder();
        string _page;

        internal PlotEngine(PreviewEngineFlags? preview)
        {
            _preview = preview;
        }

        /// <summary>
        /// The dialog and parameters are ignored here; only the process plot state changes.
        /// </summary>
        public void BeginPlot(PlotProgressDialog dialog, object parameters)
        {
            PlotFactory.State = ProcessPlotState.ForegroundPlotting;
        }

        /// <summary>With <paramref name="plotToFile"/> the record goes to <paramref name="fileName"/> at EndDocument;
        /// an empty name is eNoFileName, a file that cannot be written eFileNameIsInvalid.</summary>
        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            // copies is ignored here: the record is written once, whatever count is passed, while
            // AutoCAD plots the number of copies asked for.
            if (plotToFile)
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new Runtime.Exception(ErrorStatus.NoFileName);
                }
                try
                {
                    using (File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                    }
                }
                catch (System.Exception)
                {
                    throw new Runtime.Exception(ErrorStatus.FileNameIsInvalid);
                }
            }
            _documentName = documentName;
            _plotToFile = plotToFile;
            _fileName = fileName;
            _record.Clear();
            _record.AppendLine("Plot record of the AutoCAD stand-in (no renderer: what was plotted, as text)");
            _record.AppendLine("document: " + documentName);
        }

        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters)
        {
            _page = DescribePage(plotInfo);
        }

        /// <summary>
        /// Empty here: the page was already described at BeginPage, whereas AutoCAD generates the
        /// page's graphics between BeginGenerateGraphics and EndGenerateGraphics.
        /// </summary>
        public void BeginGenerateGraphics(object parameters)
        {
        }

        public void EndGenerateGraphics(object parameters)
        {
        }

        /// <summary>Ends the page. In a preview the page is shown on the command line and the user chooses
        /// what comes next; the choice goes to the PreviewEndPlotInfo passed in.</summary>
        public void EndPage(object parameters)
        {
            _record.Append(_page);
            var result = parameters as PreviewEndPlotInfo;
            if (_preview.HasValue && result != null)
            {
                HostServices.Output.Write("\n" + _page.TrimEnd());
                result.Status = AskPreviewChoice(_preview.Value);
            }
        }

        public void EndDocument(object parameters)
        {
            if (_plotToFile)
            {
                // The file gets the plain text record, not the plot data a real device driver
                // would write.
                File.WriteAllText(_fileName, _record.ToString(), new UTF8Encoding(false));
                HostServices.Output.Write("\nPlotted to " + _fileName);
            }
        }

        public void EndPlot(object parameters)
        {
            PlotFactory.State = ProcessPlotState.NotPlotting;
        }

        public void Dispose()
        {
            PlotFactory.State = ProcessPlotState.NotPlotting;
        }

        /// <summary>Plot/Next/preVious/Cancel as the engine's flags allow; Enter or end of input cancels.</summary>
        static PreviewEndPlotStatus AskPreviewChoice(PreviewEngineFlags flags)
        {
            var choices = new List<string>();
            if ((flags & PreviewEngineFlags.Plot) != 0) choices.Add("Plot");
            if ((flags & PreviewEngineFlags.NextSheet) != 0) choices.Add("Next");
            if ((flags & PreviewEngineFlags.PreviousSheet) != 0) choices.Add("preVious");
            choices.Add("Cancel");
            while (true)
            {
                // The choice is asked on the command line here; AutoCAD shows a preview window
                // with its own controls.
                HostServices.Output.Write("\nPreview [" + string.Join("/", choices) + "] <Cancel>: ");
                var line = HostServices.ReadLine == null ? null : HostServices.ReadLine();
                line = line == null ? string.Empty : line.Trim().ToUpperInvariant();
                if (line.Length == 0 || line == "C" || line == "CANCEL" || line == "ESC" || line == "^C" || line == "*CANCEL*")
                    return PreviewEndPlotStatus.Cancel;
                if ((flags & PreviewEngineFlags.Plot) != 0 && (line == "P" || line == "PLOT"))
                    return PreviewEndPlotStatus.Plot;
                if ((flags & PreviewEngineFlags.NextSheet) != 0 && (line == "N" || line == "NEXT"))
                    return PreviewEndPlotStatus.Next;
                if ((flags & PreviewEngineFlags.PreviousSheet) != 0 && (line == "V" || line == "PREVIOUS"))
                    return PreviewEndPlotStatus.Previous;
                HostServices.Output.Write("\nInvalid option keyword.");
            }
        }

        static string DescribePage(PlotInfo info)
        {
            var settings = info.ValidatedSettings ?? info.OverrideSettings ?? (PlotSettings)info.Layout.GetObject(OpenMode.ForRead);
            var medium = info.Medium;
            if (medium == null)
            {
                foreach (var m in PlotSettingsValidator.Device(settings.DeviceName).Media)
                {
                    if (m.CanonicalName == settings.CanonicalMediaName) medium = m;
                }
            }
            var layout = (info.Layout.IsNull
                ? LayoutManager.Current.GetLayoutId(LayoutManager.Current.CurrentLayout)
                : info.Layout).GetObject(OpenMode.ForRead) as Layout;
            var entities = PlottableEntities(layout);

            // The window: the settings' window is in display coordinates of the current view; the view's
            // transform brings it back to drawing units. Without a window the extents of everything are plotted.
            double minX, minY, maxX, maxY;
            if (settings.PlotType == PlotType.Window)
            {
                WindowToWorld(settings, out minX, out minY, out maxX, out maxY);
            }
            else
            {
                minX = minY = double.MaxValue;
                maxX = maxY = double.MinValue;
                foreach (var e in entities)
                {
                    minX = Math.Min(minX, e.Value.MinPoint.X); minY = Math.Min(minY, e.Value.MinPoint.Y);
                    maxX = Math.Max(maxX, e.Value.MaxPoint.X); maxY = Math.Max(maxY, e.Value.MaxPoint.Y);
                }
                if (entities.Count == 0) minX = minY = maxX = maxY = 0;
            }

            var sb = new StringBuilder();
            var c = CultureInfo.InvariantCulture;
            sb.AppendLine("--- sheet");
            sb.AppendLine("layout: " + (layout == null ? "" : layout.LayoutName));
            sb.AppendLine("device: " + settings.DeviceName);
            sb.AppendLine(medium == null ? "media: none"
                : string.Format(c, "media: {0} ({1}), {2} x {3} mm", medium.CanonicalName, medium.LocaleName, medium.Width, medium.Height));
            sb.AppendLine("plot type: " + settings.PlotType);
            sb.AppendLine(string.Format(c, "window: ({0:0.###}, {1:0.###}) - ({2:0.###}, {3:0.###}) drawing units", minX, minY, maxX, maxY));
            sb.AppendLine("rotation: " + settings.Rotation);
            // The scale is always worked out as a fit here and the scale stored in the plot
            // settings is not read, unlike AutoCAD, which plots at that scale.
            sb.AppendLine("scale: " + Scale(settings, medium, maxX - minX, maxY - minY));
            sb.AppendLine("centered: " + (settings.Centered ? "yes" : "no"));
            sb.AppendLine("style sheet: " + (settings.StyleSheet ?? "none"));
            var inside = new List<KeyValuePair<Entity, Extents3d>>();
            foreach (var e in entities)
            {
                // Entities are kept whole when their extents overlap the window; AutoCAD instead
                // clips the plotted geometry at the window's edges.
                if (e.Value.MaxPoint.X >= minX && e.Value.MinPoint.X <= maxX && e.Value.MaxPoint.Y >= minY && e.Value.MinPoint.Y <= maxY)
                {
                    inside.Add(e);
                }
            }
            sb.AppendLine("entities: " + inside.Count);
            foreach (var e in inside)
            {
                sb.AppendLine("  " + Describe(e.Key, e.Value));
            }
            return sb.ToString();
        }

        /// <summary>Scale to fit: the window fills the printable side lengths of the medium as turned by the
        /// rotation (unturned, the drawing's X runs along the medium's second, shorter size).</summary>
        static string Scale(PlotSettings settings, PlotMedium medium, double width, double height)
        {
            if (medium == null || width <= 0 || height <= 0)
            {
                return "none";
            }
            bool quarter = settings.Rotation == PlotRotation.Degrees090 || settings.Rotation == PlotRotation.Degrees270;
            double paperX = quarter ? medium.Width : medium.Height;
            double paperY = quarter ? medium.Height : medium.Width;
            double mmPerUnit = Math.Min(paperX / width, paperY / height);
            return string.Format(CultureInfo.InvariantCulture, "1 mm = {0:0.####} drawing units (fit), plot {1:0.#} x {2:0.#} mm",
                1 / mmPerUnit, width * mmPerUnit, height * mmPerUnit);
        }

        static void WindowToWorld(PlotSettings settings, out double minX, out double minY, out double maxX, out double maxY)
        {
            Matrix3d? toWorld = null;
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                using (var view = doc.Editor.GetCurrentView())
                {
                    var plan = Matrix3d.Displacement(view.Target - Point3d.Origin) * Matrix3d.PlaneToWorld(view.ViewDirection);
                    toWorld = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) * plan;
                }
            }
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;
            foreach (var x in new[] { settings.WindowMinX, settings.WindowMaxX })
            {
                foreach (var y in new[] { settings.WindowMinY, settings.WindowMaxY })
                {
                    var p = new Point3d(x, y, 0);
                    if (toWorld.HasValue) p = p.TransformBy(toWorld.Value);
                    minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
                    maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
                }
            }
        }

        /// <summary>The visible entities of the layout's space on plottable, thawed layers, with their extents.</summary>
        static List<KeyValuePair<Entity, Extents3d>> PlottableEntities(Layout layout)
        {
            var list = new List<KeyValuePair<Entity, Extents3d>>();
            if (layout == null)
            {
                return list;
            }
            var space = (BlockTableRecord)layout.BlockTableRecordId.GetObject(OpenMode.ForRead);
            foreach (ObjectId id in space)
            {
                if (id.IsErased)
                {
                    continue;
                }
                var entity = id.GetObject(OpenMode.ForRead) as Entity;
                if (entity == null || !entity.Visible)
                {
                    continue;
                }
                var layer = entity.LayerId.IsNull ? null : entity.LayerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                if (layer != null && (!layer.IsPlottable || layer.IsFrozen))
                {
                    continue;
                }
                Extents3d extents;
                try
                {
                    extents = entity.GeometricExtents;
                }
                catch (System.Exception)
                {
                    continue;
                }
                list.Add(new KeyValuePair<Entity, Extents3d>(entity, extents));
            }
            return list;
        }

        static string Describe(Entity entity, Extents3d extents)
        {
            var c = CultureInfo.InvariantCulture;
            string what;
            if (entity is BlockReference)
            {
                var block = (BlockReference)entity;
                var record = (BlockTableRecord)block.BlockTableRecord.GetObject(OpenMode.ForRead);
                what = string.Format(c, "INSERT \"{0}\" at ({1:0.###}, {2:0.###}) rotation {3:0.###}°",
                    record.Name, block.Position.X, block.Position.Y, block.Rotation * 180 / Math.PI);
            }
            else if (entity is DBText)
            {
                what = "TEXT \"" + ((DBText)entity).TextString + "\"";
            }
            else if (entity is MText)
            {
                what = "MTEXT \"" + ((MText)entity).Text + "\"";
            }
            else if (entity is Polyline)
            {
                what = "LWPOLYLINE";
            }
            else if (entity is Line)
            {
                what = "LINE";
            }
            else
            {
                what = entity.GetType().Name.ToUpperInvariant();
            }
            return string.Format(c, "{0:X} {1} extents ({2:0.###}, {3:0.###}) - ({4:0.###}, {5:0.###})",
                entity.ObjectId.Handle.Value, what, extents.MinPoint.X, extents.MinPoint.Y, extents.MaxPoint.X, extents.MaxPoint.Y);
        }
    }
}
