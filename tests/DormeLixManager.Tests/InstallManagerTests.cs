/*
 * These tests run DormeLixManager.exe as a separate mono process against a temporary Machine, a
 * folder holding the program, plug-in files and Mono's file-based registry. Each test gives the
 * plug-in files names that pick AutoCAD releases, then runs one or more commands (install-all,
 * uninstall-all, install, uninstall, list). It then checks which release keys gained a DormeLix
 * subkey, the values written under HKLM and the current user's profile, the printed output or the
 * log. Nothing is shared between tests, because each Machine has its own root folder and disposing
 * it deletes that folder.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DormeLixManager.Tests
{
    public class InstallManagerTests
    {
        /// <summary>
        /// The {0} placeholder is the minor release, so string.Format(App18, 1) names the 64-bit
        /// R18.1 key.
        /// </summary>
        const string App18 = @"SOFTWARE\Autodesk\AutoCAD\R18.{0}\ACAD-9001:804\Applications\DormeLix";
        /// <summary>
        /// The 32-bit R21.0 key sits under Wow6432Node, matching the one Machine creates.
        /// </summary>
        const string App21 = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD\R21.0\ACAD-0001:804\Applications\DormeLix";

        [Fact]
        public void InstallAllRegistersEveryPluginInOrderAndAddsThePathsOnce()
        {
            // Disposing the Machine deletes its whole temporary root, including the emulated
            // registry.
            using (var m = new Machine()) {
                // Each plug-in is a renamed copy of RALRITIA.dll, so only the file name differs:
                // "18.1" names one minor, "18" the whole major, and the x64/x86 suffix the
                // platform.
                m.Plugin("DormeLix18.1x64.dll");
                m.Plugin("DormeLix18x64.dll");
                m.Plugin("DormeLix21x86.dll");

                Assert.Equal(0, m.Run("install-all").Exit);
                // A second identical run must also succeed and must leave every value below as
                // after the first run.
                Assert.Equal(0, m.Run("install-all").Exit);

                // Installed sorts its entries, so the x86 entry comes after every R entry.
                Assert.Equal("R18.0 R18.1 R18.2 x86:R21.0", m.Installed());
                // The file for one minor is installed after the file for the whole major, so it wins R18.1.
                Assert.Equal(Path.Combine(m.App, "DormeLix18x64.dll"), m.LmValue(string.Format(App18, 0), "LOADER"));
                Assert.Equal(Path.Combine(m.App, "DormeLix18.1x64.dll"), m.LmValue(string.Format(App18, 1), "LOADER"));
                Assert.Equal(Path.Combine(m.App, "DormeLix21x86.dll"), m.LmValue(App21, "LOADER"));
                // The tests expect MANAGED "1" and LOADCTRLS "2" in the loader key.
                Assert.Equal("1", m.LmValue(App21, "MANAGED"));
                Assert.Equal("2", m.LmValue(App21, "LOADCTRLS"));
                // The install folder was already trusted (other case): neither run adds it again.
                Assert.Equal(@"C:\MyTools;" + m.App.ToUpper(), m.CuValue(Machine.Profile + @"\Variables", "TRUSTEDPATHS"));
                // Install also writes the trusted domains and the plotter folders into the one
                // profile Machine creates, which sits under R18.1.
                Assert.Equal("*.vendor.example", m.CuValue(Machine.Profile + @"\Variables", "TRUSTEDDOMAINS"));
                Assert.Equal(Path.Combine(m.App, "Plotters"), m.CuValue(Machine.Profile + @"\General", "PrinterConfigDir"));
                Assert.Equal(Path.Combine(m.App, "Plotters"), m.CuValue(Machine.Profile + @"\General", "PrinterDescDir"));
            }
        }

        [Fact]
        public void UninstallAllRemovesThePluginsAndOnlyItsPaths()
        {
            using (var m = new Machine()) {
                m.Plugin("DormeLix18x64.dll");
                m.Plugin("DormeLix21x86.dll");
                Assert.Equal(0, m.Run("install-all").Exit);

                // Install-all only added the install folder, which Machine already listed in
                // TRUSTEDPATHS, yet uninstall-all takes it out again and keeps the user's
                // C:\MyTools.
                Assert.Equal(0, m.Run("uninstall-all").Exit);

                Assert.Equal("", m.Installed());
                Assert.Equal(@"C:\MyTools", m.CuValue(Machine.Profile + @"\Variables", "TRUSTEDPATHS"));
                // Read returns null for a missing value, so the expected "" means the value is
                // kept but emptied.
                Assert.Equal("", m.CuValue(Machine.Profile + @"\Variables", "TRUSTEDDOMAINS"));
                Assert.Equal("", m.CuValue(Machine.Profile + @"\General", "PrinterConfigDir"));
            }
        }

        [Fact]
        public void InstallOneWritesTheLoaderIntoTheGivenReleases()
        {
            using (var m = new Machine()) {
                m.Plugin("DormeLix18x64.dll");

                // The target list narrows the file's R18 releases to 18.0 and 18.1, so R18.2 gets
                // no key.
                Assert.Equal(0, m.Run("install", Path.Combine(m.App, "DormeLix18x64.dll"), "18.0;18.1").Exit);

                Assert.Equal("R18.0 R18.1", m.Installed());
                Assert.Equal(Path.Combine(m.App, "DormeLix18x64.dll"), m.LmValue(string.Format(App18, 1), "LOADER"));
            }
        }

        [Fact]
        public void UninstallOneRemovesItFromTheGivenReleaseEvenWhenTheFileIsGone()
        {
            using (var m = new Machine()) {
                m.Plugin("DormeLix18x64.dll");
                Assert.Equal(0, m.Run("install", Path.Combine(m.App, "DormeLix18x64.dll")).Exit);
                // With the plug-in file deleted, uninstall has to work from the path and release
                // alone.
                File.Delete(Path.Combine(m.App, "DormeLix18x64.dll"));

                // Only R18.0 is named, so R18.1 and R18.2 keep their keys.
                Assert.Equal(0, m.Run("uninstall", Path.Combine(m.App, "DormeLix18x64.dll"), "18.0").Exit);

                Assert.Equal("R18.1 R18.2", m.Installed());
            }
        }

        [Fact]
        public void ListShowsTheSupportedAutoCadInstallsWithThePluginState()
        {
            using (var m = new Machine()) {
                const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
                // Uninstall entries are written in both the native and the Wow6432Node views, so
                // that list sees a 64-bit and a 32-bit install.
                m.Lm(uninstall + "AutoCAD 2011 - English", ("DisplayName", "AutoCAD 2011 - English"), ("DisplayVersion", "18.1.49.0"),
                    ("Publisher", "Autodesk"), ("DisplayIcon", @"C:\AutoCAD 2011\acad.exe"), ("InstallLocation", @"C:\AutoCAD 2011\"));
                m.Lm(uninstall + "{2006}", ("DisplayName", "AutoCAD 2006"), ("DisplayVersion", "16.2.54.0"),
                    ("Publisher", "Autodesk"), ("DisplayIcon", @"C:\AutoCAD 2006\acad.exe"), ("InstallLocation", @"C:\AutoCAD 2006\"));
                m.Lm(uninstall + "{Other}", ("DisplayName", "AutoCAD viewer"), ("DisplayVersion", "18.1.0.0"),
                    ("Publisher", "Someone"), ("DisplayIcon", @"C:\v.exe"), ("InstallLocation", @"C:\v\"));
                m.Lm(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{2017}", ("DisplayName", "AutoCAD 2017 - English"),
                    ("DisplayVersion", "21.0.52.0"), ("Publisher", "Autodesk"), ("DisplayIcon", @"C:\AutoCAD 2017\acad.exe"), ("InstallLocation", @"C:\AutoCAD 2017\"));
                m.Plugin("DormeLix18.1x64.dll");
                var plugin = Path.Combine(m.App, "DormeLix18.1x64.dll");
                // The 18.1 file registers only in R18.1, so the 2011 (18.1) row shows the plug-in
                // and the 2017 (21.0) row does not.
                Assert.Equal(0, m.Run("install", plugin).Exit);

                var (exit, output) = m.Run("list");

                Assert.Equal(0, exit);
                var version = FileVersionInfo.GetVersionInfo(plugin).ProductVersion;
                // Each row is tab-separated: name, version, platform, install folder, then the
                // plug-in path and its product version, or the not-installed text.
                Assert.Contains($"AutoCAD 2011 - English\t18.1.49.0\tx64\tC:\\AutoCAD 2011\\\t{plugin}\t{version}\n", output);
                Assert.Contains("AutoCAD 2017 - English\t21.0.52.0\tx86\tC:\\AutoCAD 2017\\\t未安装插件\n", output);
                // The tests expect the 16.2 install and the non-Autodesk entry to be left out of
                // the list.
                Assert.DoesNotContain("2006", output);
                Assert.DoesNotContain("viewer", output);
            }
        }

        /// <summary>
        /// Cases are file, target list, expected exit code and the expected Installed() result; an
        /// empty target list leaves the releases to the file name.
        /// </summary>
        [Theory]
        [InlineData("DormeLix18x64.dll", "", 0, "R18.0 R18.1 R18.2")]
        [InlineData("DormeLix18.2x64.dll", "", 0, "R18.2")]
        [InlineData("DormeLix18x64.dll", "18.2；R18.1;18.0", 0, "R18.0 R18.2")]
        [InlineData("DormeLix18.1x64.dll", "18.0", 1, "")]
        [InlineData("DormeLix21x86.dll", "", 0, "x86:R21.0")]
        [InlineData("DormeLix24x64.dll", "", 1, "")]
        [InlineData("DormeLix18.dll", "", 1, "")]
        public void FileNameAndTargetListPickTheReleases(string file, string targets, int exit, string installed)
        {
            using (var m = new Machine()) {
                m.Plugin(file);

                Assert.Equal(exit, m.Run("install", Path.Combine(m.App, file), targets).Exit);

                Assert.Equal(installed, m.Installed());
                // A refused file is named in the log.
                Assert.Equal(exit == 1, m.Log().Contains(file));
            }
        }
    }
}
