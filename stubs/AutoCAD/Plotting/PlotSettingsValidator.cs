// Stand-in for AutoCAD (not Autodesk code): sets up a page setup against the plot devices the stand-in
// knows (see PlotConfiguration) and its own plot style sheets. Unknown devices, media and style sheets
// are refused with ErrorStatus.InvalidInput.
using System;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.PlottingServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class PlotSettingsValidator
    {
        /// <summary>The stand-in's plot style sheets: colour-dependent (.ctb) and named (.stb).</summary>
        internal static readonly string[] StyleSheets = { "acad.ctb", "monochrome.ctb", "acad.stb", "monochrome.stb" };

        static readonly PlotSettingsValidator _current = new PlotSettingsValidator();

        public static PlotSettingsValidator Current
        {
            get { return _current; }
        }

        /// <summary>Device names: "None" and the plotter configuration files of the plotter folders (read anew).</summary>
        public StringCollection GetPlotDeviceList()
        {
            PlotConfiguration.Refresh();
            var list = new StringCollection();
            foreach (var device in PlotConfiguration.Devices)
            {
                list.Add(device.Name);
            }
            return list;
        }

        public StringCollection GetPlotStyleSheetList()
        {
            var list = new StringCollection();
            list.AddRange(StyleSheets);
            return list;
        }

        /// <summary>Canonical names of the media the page setup's device offers.</summary>
        public StringCollection GetCanonicalMediaNameList(PlotSettings ps)
        {
            var list = new StringCollection();
            foreach (var medium in Device(ps.DeviceName).Media)
            {
                list.Add(medium.CanonicalName);
            }
            return list;
        }

        /// <summary>The name the user sees for a medium of the page setup's device.</summary>
        public string GetLocaleMediaName(PlotSettings ps, string canonicalName)
        {
            return Medium(Device(ps.DeviceName), canonicalName).LocaleName;
        }

        /// <summary>Chooses the device and, unless <paramref name="mediaName"/> is null, its medium (a canonical
        /// name). With null the medium is kept when the device offers it, else the device's first one is taken.</summary>
        public void SetPlotConfigurationName(PlotSettings ps, string plotDeviceName, string mediaName)
        {
            var device = Device(plotDeviceName);
            if (mediaName != null)
            {
                ps.CanonicalMediaName = Medium(device, mediaName).CanonicalName;
            }
            else if (!device.Media.Any(m => m.CanonicalName == ps.CanonicalMediaName))
            {
                ps.CanonicalMediaName = device.Media.Count > 0 ? device.Media[0].CanonicalName : null;
            }
            ps.DeviceName = device.Name;
        }

        /// <summary>Reads the device configurations again.</summary>
        public void RefreshLists(PlotSettings ps)
        {
            PlotConfiguration.Refresh();
        }

        /// <summary>The window to plot, in display coordinates of the current view.</summary>
        public void SetPlotWindowArea(PlotSettings ps, Extents2d window)
        {
            ps.HasWindow = true;
            ps.WindowMinX = Math.Min(window.MinPoint.X, window.MaxPoint.X);
            ps.WindowMinY = Math.Min(window.MinPoint.Y, window.MaxPoint.Y);
            ps.WindowMaxX = Math.Max(window.MinPoint.X, window.MaxPoint.X);
            ps.WindowMaxY = Math.Max(window.MinPoint.Y, window.MaxPoint.Y);
        }

        public void SetPlotType(PlotSettings ps, PlotType type)
        {
            if (type == PlotType.Window && !ps.HasWindow)
            {
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            }
            ps.PlotType = type;
        }

        public void SetPlotCentered(PlotSettings ps, bool isCentered)
        {
            ps.Centered = isCentered;
        }

        public void SetUseStandardScale(PlotSettings ps, bool useStandard)
        {
            ps.UseStandardScale = useStandard;
        }

        public void SetStdScaleType(PlotSettings ps, StdScaleType scaleType)
        {
            ps.StdScaleType = scaleType;
        }

        public void SetPlotPaperUnits(PlotSettings ps, PlotPaperUnit units)
        {
            ps.PaperUnits = units;
        }

        public void SetPlotRotation(PlotSettings ps, PlotRotation rotation)
        {
            ps.Rotation = rotation;
        }

        public void SetCurrentStyleSheet(PlotSettings ps, string styleSheetName)
        {
            var name = StyleSheets.FirstOrDefault(s => string.Equals(s, styleSheetName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            }
            ps.StyleSheet = name;
        }

        public void SetZoomToPaperOnUpdate(PlotSettings ps, bool zoom)
        {
            ps.ZoomToPaperOnUpdate = zoom;
        }

        internal static PlotConfiguration Device(string name)
        {
            var device = name == null ? null : PlotConfiguration.Find(name);
            if (device == null)
            {
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            }
            return device;
        }

        internal static PlotMedium Medium(PlotConfiguration device, string canonicalName)
        {
            var medium = device.Media.FirstOrDefault(m => m.CanonicalName == canonicalName);
            if (medium == null)
            {
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            }
            return medium;
        }
    }
}
