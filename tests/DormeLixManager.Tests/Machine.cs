using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DormeLixManager.Tests
{
    /// <summary>
    /// A temporary machine for the installer: an install folder with a copy of DormeLixManager.exe, and
    /// Mono's registry emulation moved into the folder (HKLM by MONO_REGISTRY_PATH, HKCU under HOME/.mono).
    /// Mono reads both once per process, so each job runs as its own process, as the user starts it.
    /// The registry is filled as Mono stores it: one folder per key (lower case), values in values.xml.
    /// </summary>
    sealed class Machine : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dlm-" + Guid.NewGuid().ToString("N"));
        public string App => Path.Combine(Root, "app");
        string Home => Path.Combine(Root, "home");
        string LmDir => Path.Combine(Root, "reg", "LocalMachine");
        string CuDir => Path.Combine(Home, ".mono", "registry", "CurrentUser");

        public const string Profile = @"Software\Autodesk\AutoCAD\R18.1\ACAD-9001:804\Profiles\<<Unnamed Profile>>";

        public Machine()
        {
            Directory.CreateDirectory(App);
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var f in new[] { "DormeLixManager.exe", "RALRITIA.dll" }) {
                File.Copy(Path.Combine(bin, f), Path.Combine(App, f));
            }
            // 64-bit AutoCAD R18.0-R18.2 and a 32-bit R21.0, each with an Applications key, and one user profile.
            foreach (var r in new[] { "R18.0", "R18.1", "R18.2" }) {
                Lm(@"SOFTWARE\Autodesk\AutoCAD\" + r + @"\ACAD-9001:804\Applications");
            }
            Lm(@"SOFTWARE\Wow6432Node\Autodesk\AutoCAD\R21.0\ACAD-0001:804\Applications");
            Cu(Profile + @"\Variables", ("TRUSTEDPATHS", @"C:\MyTools;" + App.ToUpper()));
        }

        public void Plugin(string name) => File.Copy(Path.Combine(App, "RALRITIA.dll"), Path.Combine(App, name));

        public void Lm(string key, params (string Name, string Value)[] values) => Write(Path.Combine(LmDir, Dir(key)), values);
        public void Cu(string key, params (string Name, string Value)[] values) => Write(Path.Combine(CuDir, Dir(key)), values);

        static string Dir(string key) => Path.Combine(key.ToLower().Split('\\'));

        static void Write(string dir, (string Name, string Value)[] values)
        {
            Directory.CreateDirectory(dir);
            if (values.Length > 0) {
                new XElement("values", values.Select(v => new XElement("value", new XAttribute("name", v.Name), new XAttribute("type", "string"), v.Value)))
                    .Save(Path.Combine(dir, "values.xml"));
            }
        }

        public string LmValue(string key, string name) => Read(Path.Combine(LmDir, Dir(key)), name);
        public string CuValue(string key, string name) => Read(Path.Combine(CuDir, Dir(key)), name);

        static string Read(string dir, string name)
        {
            var file = Path.Combine(dir, "values.xml");
            return File.Exists(file) ? XDocument.Load(file).Root.Elements("value").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value : null;
        }

        public string Log()
        {
            var file = Path.Combine(Home, ".config", "DormeLix", "logs", "DormeLixManager.log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>Releases holding a DormeLix key, e.g. "R18.0 x86:R21.0".</summary>
        public string Installed() => string.Join(" ", Directory.GetDirectories(LmDir, "dormelix", SearchOption.AllDirectories)
            .Select(d => (d.Contains("wow6432node") ? "x86:" : "") + Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(d)))).ToUpper())
            .OrderBy(r => r));

        /// <summary>Runs mono DormeLixManager.exe with the arguments; returns the exit code and what it printed.</summary>
        public (int Exit, string Output) Run(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(App, "DormeLixManager.exe") }.Concat(args).Select(a => "\"" + a + "\""))) {
                UseShellExecute = false, RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["HOME"] = Home;
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "reg");
            using (var p = Process.Start(psi)) {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        public void Dispose() => Directory.Delete(Root, true);
    }
}
