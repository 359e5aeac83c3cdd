// Stand-in for AutoCAD (not Autodesk code): the plot devices the stand-in knows. A device is a plotter
// configuration file (*.pc3) in a plotter folder, in the plain text form of the shipped Plotters folder:
// lines "canonical name | locale name | width mm | height mm", '#' starts a comment; the device name is
// the file name. The plotter folders are the "Plotters" folder beside this assembly and every folder in
// the PrinterConfigDir value of the AutoCAD profiles in the registry (where the installer adds its own).
// The stand-in's own device "None" offers no media.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.PlottingServices
{
    internal class PlotMedium
    {
        public string CanonicalName;
        public string LocaleName;
        public double Width;
        public double Height;
    }

    internal class PlotConfiguration
    {
        public const string NoDevice = "None";

        public string Name;
        public string FileName;
        public List<PlotMedium> Media = new List<PlotMedium>();

        static List<PlotConfiguration> _devices;

        /// <summary>Every device: "None" first, then the configuration files of the plotter folders by name
        /// (the first folder holding a name wins).</summary>
        public static List<PlotConfiguration> Devices
        {
            get
            {
                if (_devices == null)
                {
                    Refresh();
                }
                return _devices;
            }
        }

        public static PlotConfiguration Find(string name)
        {
            return Devices.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Reads the plotter folders again.</summary>
        public static void Refresh()
        {
            var devices = new List<PlotConfiguration> { new PlotConfiguration { Name = NoDevice } };
            var found = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var folder in PlotterFolders())
            {
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                foreach (var file in Directory.GetFiles(folder, "*.pc3"))
                {
                    var name = Path.GetFileName(file);
                    if (!found.ContainsKey(name))
                    {
                        found.Add(name, file);
                    }
                }
            }
            foreach (var pair in found)
            {
                devices.Add(Read(pair.Key, pair.Value));
            }
            _devices = devices;
        }

        static PlotConfiguration Read(string name, string file)
        {
            var device = new PlotConfiguration { Name = name, FileName = file };
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                var parts = line.Split('|');
                double width, height;
                if (parts.Length != 4
                    || !double.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                    || !double.TryParse(parts[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out height))
                {
                    throw new InvalidDataException(string.Format("{0}: not a medium line: {1}", file, raw));
                }
                device.Media.Add(new PlotMedium { CanonicalName = parts[0].Trim(), LocaleName = parts[1].Trim(), Width = width, Height = height });
            }
            return device;
        }

        static IEnumerable<string> PlotterFolders()
        {
            yield return Path.Combine(Path.GetDirectoryName(typeof(PlotConfiguration).Assembly.Location), "Plotters");
            foreach (var folder in ProfileFolders())
            {
                yield return folder;
            }
        }

        /// <summary>HKCU\Software\Autodesk\AutoCAD\&lt;release&gt;\&lt;product&gt;\Profiles\&lt;profile&gt;\General,
        /// value PrinterConfigDir: folders separated by ';'.</summary>
        static List<string> ProfileFolders()
        {
            var folders = new List<string>();
            try
            {
                using (var acad = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\AutoCAD"))
                {
                    if (acad == null)
                    {
                        return folders;
                    }
                    foreach (var release in acad.GetSubKeyNames())
                    {
                        using (var releaseKey = acad.OpenSubKey(release))
                        {
                            foreach (var product in releaseKey.GetSubKeyNames())
                            {
                                using (var profiles = releaseKey.OpenSubKey(product + @"\Profiles"))
                                {
                                    if (profiles == null)
                                    {
                                        continue;
                                    }
                                    foreach (var profile in profiles.GetSubKeyNames())
                                    {
                                        using (var general = profiles.OpenSubKey(profile + @"\General"))
                                        {
                                            var value = general == null ? null : general.GetValue("PrinterConfigDir") as string;
                                            if (value != null)
                                            {
                                                folders.AddRange(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
            }
            return folders;
        }
    }
}
