// Stand-in for AutoCAD (not Autodesk code): page setups (PlotSettings), the layouts that carry one, and
// the layout manager. PlotSettingsValidator fills a PlotSettings; PlotEngine plots from it.
using System;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class PlotSettings : DBObject
    {
        internal string DeviceName = PlottingServices.PlotConfiguration.NoDevice;
        internal string CanonicalMediaName;
        internal string StyleSheet;
        internal PlotType PlotType = PlotType.Display;
        internal bool HasWindow;
        internal double WindowMinX, WindowMinY, WindowMaxX, WindowMaxY;
        internal bool Centered;
        internal bool UseStandardScale;
        internal StdScaleType StdScaleType;
        internal PlotPaperUnit PaperUnits = PlotPaperUnit.Millimeters;
        internal PlotRotation Rotation;
        internal bool ZoomToPaperOnUpdate;

        public PlotSettings(bool modelType)
        {
            ModelType = modelType;
        }

        /// <summary>True for a page setup of model space.</summary>
        public bool ModelType { get; private set; }

        public string PlotSettingsName { get; set; }
        public bool DrawViewportsFirst { get; set; }
        public bool PlotPlotStyles { get; set; }
        public bool PrintLineweights { get; set; }
        public bool ShowPlotStyles { get; set; }

        /// <summary>Keeps this page setup in the drawing's page setups under its name (one of the same name is replaced).</summary>
        public void AddToPlotSettingsDictionary(Database db)
        {
            var pageSetups = (DBDictionary)db.PlotSettingsDictionaryId.GetObject(OpenMode.ForWrite);
            pageSetups.SetAt(PlotSettingsName ?? string.Empty, this);
        }

        /// <summary>Takes every setting of another page setup or layout.</summary>
        public void CopyFrom(DBObject other)
        {
            var from = other as PlotSettings;
            if (from == null)
            {
                throw new ArgumentException("not a page setup", "other");
            }
            ModelType = from.ModelType;
            DeviceName = from.DeviceName;
            CanonicalMediaName = from.CanonicalMediaName;
            StyleSheet = from.StyleSheet;
            PlotType = from.PlotType;
            HasWindow = from.HasWindow;
            WindowMinX = from.WindowMinX;
            WindowMinY = from.WindowMinY;
            WindowMaxX = from.WindowMaxX;
            WindowMaxY = from.WindowMaxY;
            Centered = from.Centered;
            UseStandardScale = from.UseStandardScale;
            StdScaleType = from.StdScaleType;
            PaperUnits = from.PaperUnits;
            Rotation = from.Rotation;
            ZoomToPaperOnUpdate = from.ZoomToPaperOnUpdate;
            DrawViewportsFirst = from.DrawViewportsFirst;
            PlotPlotStyles = from.PlotPlotStyles;
            PrintLineweights = from.PrintLineweights;
            ShowPlotStyles = from.ShowPlotStyles;
        }
    }

    /// <summary>A layout: model space ("Model") or a paper space layout, with its own page setup.
    /// The drawing keeps its layouts in the layout dictionary under their names.</summary>
    public class Layout : PlotSettings
    {
        internal Layout(string name, bool modelType, ObjectId blockTableRecordId) : base(modelType)
        {
            LayoutName = name;
            BlockTableRecordId = blockTableRecordId;
        }

        internal string LayoutName;

        /// <summary>The block table record of the layout's space.</summary>
        public ObjectId BlockTableRecordId { get; internal set; }
    }

    public class LayoutManager
    {
        static readonly LayoutManager _current = new LayoutManager();

        public static LayoutManager Current
        {
            get { return _current; }
        }

        /// <summary>Name of the current layout of the working drawing: "Model" while model space is on
        /// (TILEMODE), else the first paper space layout.</summary>
        public string CurrentLayout
        {
            get
            {
                var db = HostApplicationServices.WorkingDatabase;
                using (var layouts = (DBDictionary)db.LayoutDictionaryId.GetObject(OpenMode.ForRead))
                {
                    foreach (DBDictionaryEntry entry in layouts)
                    {
                        var layout = (Layout)entry.Value.GetObject(OpenMode.ForRead);
                        if (layout.ModelType == db.TileMode)
                        {
                            return layout.LayoutName;
                        }
                    }
                }
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            }
        }

        /// <summary>Id of the named layout of the working drawing; ObjectId.Null when there is none.</summary>
        public ObjectId GetLayoutId(string name)
        {
            var db = HostApplicationServices.WorkingDatabase;
            using (var layouts = (DBDictionary)db.LayoutDictionaryId.GetObject(OpenMode.ForRead))
            {
                return layouts.Contains(name) ? layouts.GetAt(name) : ObjectId.Null;
            }
        }
    }
}
