/*
 * Registers a DormeLix AutoCAD add-in and removes it again by writing and deleting registry keys,
 * and reads back what is installed. InstallAll and UninstallAll pass each DLL beside the
 * executable through Install or Uninstall. Those methods parse bitness and release from the file
 * name, map it to AutoCAD release keys with GetRVersion, and touch every ACAD- product key that
 * GetApplocationKey opens under HKLM. AddConfig and RemoveConfig then edit semicolon-separated
 * path lists in every current-user profile. GetAcadInstallInfos and GetPluginInstallInfo read the
 * uninstall list and the add-in key back into AcadInstallInfo and PluginInstallInfo for display.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using RALRITIA.Common;

namespace DormeLixManager
{
    /// <summary>
    /// All members are static and the class keeps no state, so each call reopens the registry keys
    /// it needs and closes them before returning.
    /// </summary>
    public class InstallManager
    {
        public const string CNS_PluginName = "DormeLix"; //插件名称
        /// <summary>
        /// Used with Directory.GetFiles, so it needs a literal x after the prefix. A name it
        /// matches can still fail GetVersionFromFileName later.
        /// </summary>
        public const string CNS_PluginDllSerchPattern = "DormeLix*x*.dll"; //插件查找匹配规则

        /// <summary>
        /// Installs every add-in file in GetPlugins order with no target-version filter, so each
        /// file goes to all releases its name allows. It then trusts the startup folder in the
        /// current user's profiles.
        /// </summary>
        public static bool InstallAll()
        {
            // Combined with OR, so the result is true when at least one file installed, even if
            // others failed. AddConfig runs whatever the result.
            bool res = false;
            foreach (var plugin in GetPlugins()) {
                res |= Install(plugin, string.Empty);
            }
            //添加信任目录
            AddConfig(Application.StartupPath);
            return res;
        }
        /// <summary>
        /// Mirrors InstallAll. It removes the add-in key for each file's releases, then takes the
        /// startup folder back out of the profile path lists.
        /// </summary>
        public static bool UninstallAll()
        {
            bool res = false;
            foreach (var plugin in GetPlugins()) {
                res |= Uninstall(plugin, string.Empty);
            }
            //删除信任目录
            RemoveConfig(Application.StartupPath);
            return res;
        }

        /// <summary>
        /// rVersion is an optional list of releases such as "18.0;18.1". When it is empty, every
        /// release the file name allows is used. The method returns true once at least one release
        /// name is chosen, even if no AutoCAD product key exists under it and nothing is written.
        /// </summary>
        public static bool Install(string pluginFileName, string rVersion)
        {
            // Install needs the file on disk because its full path is stored as LOADER. Uninstall
            // skips this check, so it still works after the DLL is deleted.
            if (string.IsNullOrEmpty(pluginFileName) || !File.Exists(pluginFileName)) {
                WriteLoag("安装失败，找不到插件：{0}", pluginFileName);
                return false;
            }

            var fileName = Path.GetFileName(pluginFileName);
            // Needs at least 12 characters, the 8-character prefix plus ".dll". Without this
            // check, the Substring in GetVersionFromFileName would throw on a shorter name.
            if (fileName.Length < CNS_PluginName.Length + 4) {
                WriteLoag("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            AcadBit bit = AcadBit.x64;
            int rVerMajor = -1;
            int rVerMinor = -1;
            // For example, "DormeLix18x64.dll" gives x64, major 18, minor -1, and "DormeLix.dll"
            // fails because nothing is left to end with x86 or x64.
            if (!GetVersionFromFileName(pluginFileName, out bit, out rVerMajor, out rVerMinor)) {
                WriteLoag("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            // IntPtr.Size is 4 in a 32-bit process, which cannot write the 64-bit registry view
            // that an x64 AutoCAD reads.
            if (bit == AcadBit.x64 && IntPtr.Size == 4) {
                WriteLoag("不支持的插件类型：{0}，当前操作系统只支持x86版本的插件", pluginFileName);
                return false;
            }

            // An empty result means the major or minor is not one of the releases GetRVersion
            // knows, or none of them is in rVersion.
            var rCollection = GetRVersion(rVerMajor, rVerMinor, rVersion);

            if (rCollection.Length < 1) {
                WriteLoag("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }
            var cadKey = @"SOFTWARE\Autodesk\AutoCAD";
            // A 64-bit process writes the 32-bit view explicitly through Wow6432Node for an x86
            // add-in. In a 32-bit process the plain path is redirected to that view already.
            if (IntPtr.Size == 8 && bit == AcadBit.x86) {
                cadKey = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD";
            }
            // Each release name, such as "R18.1", can hold several ACAD- product keys, and the
            // add-in is registered under every one of them.
            foreach (var r in rCollection) {
                var appKey = GetApplocationKey(cadKey, r);
                foreach (var rKey in appKey) {
                    // Opened writable because the values below are overwritten. An earlier LOADER
                    // for the same release is replaced by this file's path.
                    var pluginKey = rKey.OpenSubKey(CNS_PluginName, true); //DormeLix子节点存放插件配置信息
                    if (pluginKey == null) {
                        pluginKey = rKey.CreateSubKey(CNS_PluginName);
                    }
                    // LOADER stores the full path given by the caller, so the add-in loads from
                    // where the file is now, and moving it breaks loading.
                    pluginKey.SetValue("LOADER", pluginFileName, RegistryValueKind.String);
                    pluginKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                    pluginKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                    // GetApplocationKey hands over open writable keys, so both the add-in key and
                    // the Applications key must be closed here.
                    pluginKey.Close();
                    rKey.Close();
                }
            }
            return true;
        }
        /// <summary>
        /// Parses the file name the same way Install does, so the same name and rVersion remove
        /// exactly the keys Install wrote, and no file on disk is needed.
        /// </summary>
        public static bool Uninstall(string pluginFileName, string rVersion)
        {
            var fileName = Path.GetFileName(pluginFileName);
            if (fileName.Length < CNS_PluginName.Length + 4) {
                WriteLoag("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            AcadBit bit = AcadBit.x64;
            int rVerMajor = -1;
            int rVerMinor = -1;
            if (!GetVersionFromFileName(pluginFileName, out bit, out rVerMajor, out rVerMinor)) {
                WriteLoag("不支持的插件类型：{0}", pluginFileName);
                return false;
            }

            var rCollection = GetRVersion(rVerMajor, rVerMinor, rVersion);

            if (rCollection.Length < 1) {
                WriteLoag("不支持将插件：{0} 安装到版本：{1}", pluginFileName, rVersion);
                return false;
            }
            var cadKey = @"SOFTWARE\Autodesk\AutoCAD";
            if (IntPtr.Size == 8 && bit == AcadBit.x86) {
                cadKey = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD";
            }
            foreach (var r in rCollection) {
                var appKey = GetApplocationKey(cadKey, r);
                foreach (var rKey in appKey) {
                    // Opened read-only only to test that the key exists. It is closed before the
                    // tree is deleted through the writable parent.
                    var pluginKey = rKey.OpenSubKey(CNS_PluginName); //DormeLix子节点存放插件配置信息
                    if (pluginKey != null) {
                        pluginKey.Close();
                        // Removes the whole DormeLix subkey, including values such as DESCRIPTION
                        // that Install does not write.
                        rKey.DeleteSubKeyTree(CNS_PluginName);
                    }
                    // Every Applications key is closed, whether or not the add-in key was found.
                    rKey.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Parses names of the form DormeLix[major[.minor]]x86|x64.dll, returning false when the
        /// bitness suffix or the numbers are missing. A name with no minor leaves rVerMinor at -1,
        /// which GetRVersion reads as every minor release of that major.
        /// </summary>
        static bool GetVersionFromFileName(string pluginFileName, out AcadBit bit, out int rVerMajor, out int rVerMinor)
        {
            // The out values are set first, so callers see x64, -1 and -1 on the early-return
            // path, which GetPlugins relies on.
            bit = AcadBit.x64;
            rVerMajor = -1;
            rVerMinor = -1;
            //文件名格式: DormeLix[版本号]x*.dll
            var fileName = Path.GetFileName(pluginFileName);
            // Strips the prefix and the 4-character ".dll" extension, so "DormeLix18.1x64.dll"
            // gives "18.1x64". The bitness is then the last 3 characters and the version is what
            // comes before them.
            var version = fileName.Substring(CNS_PluginName.Length, fileName.Length - CNS_PluginName.Length - 4);
            // The bitness suffix is matched case-insensitively, so "X64" is also accepted.
            if (version.ToLower().EndsWith("x86")) {
                bit = AcadBit.x86;
            } else if (version.ToLower().EndsWith("x64")) {
                bit = AcadBit.x64;
            } else {
                return false;
            }
            // RemoveEmptyEntries drops empty parts, so "DormeLix.18.x64.dll" still yields ["18"].
            // Three or more parts, as in "18.1.2", fall through to false.
            var vers = version.Substring(0, version.Length - 3).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (vers.Length == 1) {
                if (int.TryParse(vers[0], out rVerMajor)) {
                    return true;
                }
            } else if (vers.Length == 2 && int.TryParse(vers[0], out rVerMajor) && int.TryParse(vers[1], out rVerMinor)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the add-in files beside the executable in install order. Every file writes to
        /// the same DormeLix subkey, so for a shared release the file installed last decides
        /// LOADER.
        /// </summary>
        static IEnumerable<string> GetPlugins()
        {
            // Application.StartupPath is the folder of the running executable, so only DLLs placed
            // beside the manager are found.
            var exePath = Application.StartupPath;
            var plugins = Directory.GetFiles(exePath, CNS_PluginDllSerchPattern);
            var sortedPlugins = new List<string>(plugins);
            // The comparison ignores bitness, so the x86 and x64 files of the same version compare
            // equal, and List.Sort does not promise to keep their order.
            sortedPlugins.Sort(new Comparison<string>((p1, p2) => {
                AcadBit b1 = AcadBit.x64;
                int major1 = -1;
                int minor1 = -1;
                if (!GetVersionFromFileName(p1, out b1, out major1, out minor1)) {
                    // A name that does not parse sorts last. Install then rejects it, so its
                    // position only affects the log order.
                    major1 = 214748; //最大版本
                    minor1 = 0;
                }
                AcadBit b2 = AcadBit.x64;
                int major2 = -1;
                int minor2 = -1;
                if (!GetVersionFromFileName(p2, out b2, out major2, out minor2)) {
                    major2 = 214748; //最大版本
                    minor2 = 0;
                }
                // A missing minor becomes 0. "DormeLix18x64.dll" ranks 18000 and
                // "DormeLix18.1x64.dll" ranks 18001, so the file for all of R18 installs first and
                // the R18.1 file later overwrites LOADER for R18.1.
                major1 = major1 < 0 ? 0 : major1; //负为通用项，排列顺序置于最前面
                minor1 = minor1 < 0 ? 0 : minor1; //负为通用项，排列顺序置于最前面
                major2 = major2 < 0 ? 0 : major2; //负为通用项，排列顺序置于最前面
                minor2 = minor2 < 0 ? 0 : minor2; //负为通用项，排列顺序置于最前面
                // Weights major by 1000, so any minor below 1000 keeps versions in order, and the
                // highest rank, 214748000, stays well inside int range.
                return major1 * 1000 + minor1 - (major2 * 1000 + minor2);
            }));
            return sortedPlugins;
        }

        /// <summary>
        /// Returns writable Applications keys. The caller owns and must close each one, and an
        /// unknown release gives an empty array rather than null.
        /// </summary>
        static RegistryKey[] GetApplocationKey(string cadKey, string ver)
        {
            List<RegistryKey> rKeyCollection = new List<RegistryKey>();
            // The release key is opened read-only. Write access is requested only on the child
            // Applications keys below, which needs rights to HKLM.
            var rMachineKey = Registry.LocalMachine.OpenSubKey($@"{cadKey}\{ver}");
            if (rMachineKey == null) {
                return rKeyCollection.ToArray();
            }
            var keys = rMachineKey.GetSubKeyNames();
            foreach (var key in keys) {
                // Only product keys whose names start with ACAD- are used. Other subkeys under the
                // release key are skipped.
                if (!string.IsNullOrEmpty(key) && key.StartsWith("ACAD-", StringComparison.OrdinalIgnoreCase)) {
                    // A product key without an Applications subkey is left out instead of being
                    // created.
                    var subKey = rMachineKey.OpenSubKey($@"{key}\Applications", true);
                    if (subKey != null) {
                        rKeyCollection.Add(subKey);
                    }
                }
            }
            // Only the parent release key is closed here. The Applications keys stay open for the
            // caller.
            rMachineKey.Close();
            return rKeyCollection.ToArray();
        }

        /// <summary>
        /// 获取要安装的AutoCAD版本
        /// </summary>
        /// <param name="rVerMajor"></param>
        /// <param name="rVerMinor"></param>
        /// <param name="targetVersions"></param>
        /// <returns></returns>
        static string[] GetRVersion(int rVerMajor, int rVerMinor, string targetVersions)
        {
            List<string> targets = new List<string>();
            // Splits on both the ASCII and the full-width semicolon. Entries are not trimmed, so
            // they must match "18.0" exactly, with no R prefix and no spaces.
            if (!string.IsNullOrEmpty(targetVersions)) {
                targets.AddRange(targetVersions?.ToUpper().Split(new char[] { ';', '；' }));
            }
            List<string> rCollection = new List<string>();
            // Majors outside 17 to 23 match no case and yield an empty array, which makes Install
            // and Uninstall fail for that file.
            switch (rVerMajor) {
                case 17:
                    // With no targets, a specific minor gives one release and -1 gives all of that
                    // major. A minor with no case, such as 18.5, gives nothing.
                    if (targets.Count < 1) {
                        switch (rVerMinor) {
                            case 0:
                                rCollection.Add("R17.0");
                                break;
                            case 1:
                                rCollection.Add("R17.1");
                                break;
                            case 2:
                                rCollection.Add("R17.2");
                                break;
                            case -1:
                                rCollection.Add("R17.0");
                                rCollection.Add("R17.1");
                                rCollection.Add("R17.2");
                                break;
                        }
                    } else {
                        // With targets, a release is kept only if it is listed and the file's
                        // minor is -1 or equal. For major 19, minor -1 and "19.1;20.0", the result
                        // is only R19.1.
                        if (targets.Contains("17.0")) {
                            if (rVerMinor == -1 || rVerMinor == 0) {
                                rCollection.Add("R17.0");
                            }
                        }
                        if (targets.Contains("17.1")) {
                            if (rVerMinor == -1 || rVerMinor == 1) {
                                rCollection.Add("R17.1");
                            }
                        }
                        if (targets.Contains("17.2")) {
                            if (rVerMinor == -1 || rVerMinor == 2) {
                                rCollection.Add("R17.2");
                            }
                        }
                    }
                    break;
                case 18:
                    if (targets.Count < 1) {
                        switch (rVerMinor) {
                            case 0:
                                rCollection.Add("R18.0");
                                break;
                            case 1:
                                rCollection.Add("R18.1");
                                break;
                            case 2:
                                rCollection.Add("R18.2");
                                break;
                            case -1:
                                rCollection.Add("R18.0");
                                rCollection.Add("R18.1");
                                rCollection.Add("R18.2");
                                break;
                        }
                    } else {
                        if (targets.Contains("18.0")) {
                            if (rVerMinor == -1 || rVerMinor == 0) {
                                rCollection.Add("R18.0");
                            }
                        }
                        if (targets.Contains("18.1")) {
                            if (rVerMinor == -1 || rVerMinor == 1) {
                                rCollection.Add("R18.1");
                            }
                        }
                        if (targets.Contains("18.2")) {
                            if (rVerMinor == -1 || rVerMinor == 2) {
                                rCollection.Add("R18.2");
                            }
                        }
                    }
                    break;
                case 19:
                    if (targets.Count < 1) {
                        switch (rVerMinor) {
                            case 0:
                                rCollection.Add("R19.0");
                                break;
                            case 1:
                                rCollection.Add("R19.1");
                                break;
                            case -1:
                                rCollection.Add("R19.0");
                                rCollection.Add("R19.1");
                                break;
                        }
                    } else {
                        if (targets.Contains("19.0")) {
                            if (rVerMinor == -1 || rVerMinor == 0) {
                                rCollection.Add("R19.0");
                            }
                        }
                        if (targets.Contains("19.1")) {
                            if (rVerMinor == -1 || rVerMinor == 1) {
                                rCollection.Add("R19.1");
                            }
                        }
                    }
                    break;
                case 20:
                    if (targets.Count < 1) {
                        switch (rVerMinor) {
                            case 0:
                                rCollection.Add("R20.0");
                                break;
                            case 1:
                                rCollection.Add("R20.1");
                                break;
                            case -1:
                                rCollection.Add("R20.0");
                                rCollection.Add("R20.1");
                                break;
                        }
                    } else {
                        if (targets.Contains("20.0")) {
                            if (rVerMinor == -1 || rVerMinor == 0) {
                                rCollection.Add("R20.0");
                            }
                        }
                        if (targets.Contains("20.1")) {
                            if (rVerMinor == -1 || rVerMinor == 1) {
                                rCollection.Add("R20.1");
                            }
                        }
                    }
                    break;
                // Majors 21 to 23 have only a .0 release here, so a name such as
                // "DormeLix21.1x64.dll" maps to no release.
                case 21:
                    if (targets.Count < 1) {
                        if (rVerMinor == -1) {
                            rCollection.Add("R21.0");
                        } else if (rVerMinor == 0) {
                            rCollection.Add("R21.0");
                        }
                    } else {
                        if (targets.Contains("21.0")) {
                            if (rVerMinor == -1 || rVerMinor == 0) {
                                rCollection.Add("R21.0");
                            }
                        }
                    }
                    break;
                case 22:
                    if (targets.Count < 1) {
                        if (rVerMinor == -1) {
                            rCollection.Add("R22.0");
                        } else if (rVerMinor == 0) {
                            rCollection.Add("R22.0");
                        }
                    } else {
                        if (targets.Contains("22.0")) {
                            if (rVerMinor == -1 || rVerMinor == 0) {
                                rCollection.Add("R22.0");
                            }
                        }
                    }
                    break;
                case 23:
                    if (targets.Count < 1) {
                        if (rVerMinor == -1) {
                            rCollection.Add("R23.0");
                        } else if (rVerMinor == 0) {
                            rCollection.Add("R23.0");
                        }
                    } else {
                        if (targets.Contains("23.0")) {
                            if (rVerMinor == -1 || rVerMinor == 0) {
                                rCollection.Add("R23.0");
                            }
                        }
                    }
                    break;
            }
            return rCollection.ToArray();
        }
        /// <summary>
        /// 获取AutoCAD所有版本的配置集
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        static RegistryKey[] GetAllVersionProfilesKey(string keyName)
        {
            // Walks HKCU, so only the current Windows user's AutoCAD profiles are changed, across
            // every release and product found there.
            List<RegistryKey> rKeyCollection = new List<RegistryKey>();
            var sysKey = "Software\\Autodesk\\AutoCAD";
            var rUserKey = Registry.CurrentUser.OpenSubKey(sysKey);
            if (rUserKey == null) {
                return rKeyCollection.ToArray();
            }
            var releases = rUserKey.GetSubKeyNames();
            foreach (var release in releases) {
                var acadKey = rUserKey.OpenSubKey(release);
                var products = acadKey.GetSubKeyNames();
                foreach (var product in products) {
                    // Profiles is opened writable so that a missing child key can be created
                    // inside each profile.
                    var profilesKey = acadKey.OpenSubKey($"{product}\\Profiles", true);
                    if (profilesKey != null) {
                        var profiles = profilesKey.GetSubKeyNames();
                        foreach (var profileKey in profiles) {
                            var p = $"{profileKey}\\{keyName}";
                            // keyName is a child of each profile, such as General or Variables,
                            // and is created when absent, so the result has exactly one key per
                            // profile.
                            var rSubkey = profilesKey.OpenSubKey(p, true);
                            if (rSubkey == null) {
                                rSubkey = profilesKey.CreateSubKey(p, RegistryKeyPermissionCheck.ReadWriteSubTree);
                            }
                            // The returned keys stay open and writable, and each caller closes
                            // them after editing.
                            rKeyCollection.Add(rSubkey);
                        }
                        // Only the Profiles parent is closed. The child keys collected above are
                        // still open.
                        profilesKey.Close();
                    }
                }
                acadKey.Close();
            }
            rUserKey.Close();
            return rKeyCollection.ToArray();
        }

        /// <summary>
        /// 添加AutoCAD配置项
        /// </summary>
        /// <param name="path"></param>
        public static void AddConfig(string path)
        {
            // The folder itself goes into the trusted paths, and its Plotters subfolder goes into
            // the printer directories.
            AddTrustedPaths(path);
            AddPrinterConfigDir(Path.Combine(path, "Plotters"));
        }

        public static void RemoveConfig(string path)
        {
            RemoveTrustedPaths(path);
            RemovePrinterConfigDir(Path.Combine(path, "Plotters"));
        }

        static void AddPrinterConfigDir(string path)
        {
            // Both printer lists live under each profile's General key. The Plotters path is
            // appended to each list only if it is not already there.
            var arrKeys = GetAllVersionProfilesKey("General");
            foreach (var regKey in arrKeys) {
                AppendRegStringValue(regKey, "PrinterDescDir", path);
                AppendRegStringValue(regKey, "PrinterConfigDir", path);
                regKey.Close();
            }
        }
        static void RemovePrinterConfigDir(string path)
        {
            var arrKeys = GetAllVersionProfilesKey("General");
            foreach (var regKey in arrKeys) {
                RemoveRegStringValue(regKey, "PrinterDescDir", path);
                RemoveRegStringValue(regKey, "PrinterConfigDir", path);
                regKey.Close();
            }
        }

        static void AddTrustedPaths(string path)
        {
            // TRUSTEDPATHS and TRUSTEDDOMAINS are stored under each profile's Variables key.
            var arrKeys = GetAllVersionProfilesKey("Variables");
            foreach (var regKey in arrKeys) {
                AppendRegStringValue(regKey, "TRUSTEDPATHS", path);
                //添加受信任网址
                AppendRegStringValue(regKey, "TRUSTEDDOMAINS", "*.vendor.example");
                regKey.Close();
            }
        }
        static void RemoveTrustedPaths(string path)
        {
            var arrKeys = GetAllVersionProfilesKey("Variables");
            foreach (var regKey in arrKeys) {
                RemoveRegStringValue(regKey, "TRUSTEDPATHS", path);
                //删除受信任网址
                RemoveRegStringValue(regKey, "TRUSTEDDOMAINS", "*.vendor.example");
                regKey.Close();
            }
        }

        /// <summary>
        /// Treats the value as a semicolon-separated list and compares entries case-insensitively.
        /// For "C:\A;C:\B", adding "c:\b" changes nothing, and adding "C:\C" writes
        /// "C:\A;C:\B;C:\C", keeping existing entries as they were.
        /// </summary>
        static void AppendRegStringValue(RegistryKey key, string valueName, string value)
        {
            // A missing value reads as null and is treated as an empty list, so the first entry is
            // written without a leading semicolon.
            var tmpVal = key.GetValue(valueName);
            var tpVal = tmpVal == null ? string.Empty : tmpVal.ToString();
            var arr = (tpVal == null ? string.Empty : tpVal?.ToUpper()).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var lstVal = new List<string>(arr);
            if (!lstVal.Contains(value.ToUpper())) {
                if (string.IsNullOrEmpty(tpVal)) {
                    key.SetValue(valueName, value);
                } else {
                    key.SetValue(valueName, $"{tpVal};{value}");
                }
            }
        }
        /// <summary>
        /// Removes every entry equal to value, ignoring case, and rewrites the list. The value is
        /// rewritten even when nothing matched, which also drops empty entries such as those from
        /// ";;".
        /// </summary>
        static void RemoveRegStringValue(RegistryKey key, string valueName, string value)
        {
            var oldValObj = key.GetValue(valueName);
            // When the value does not exist, nothing is written, so removal never creates a value.
            if (oldValObj == null) {
                return;
            }
            var oldVal = oldValObj.ToString();
            var newVal = oldVal.ToUpper();
            var value1 = value.ToUpper();
            // The original-case list and the upper-case list are split the same way, so entries
            // match by index. Matches are found in the upper-case list and removed from both.
            var arrValue = oldVal.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var arrValueU = newVal.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var lstValue = new List<string>(arrValue);
            var lstValueU = new List<string>(arrValueU);
            // Loops until no match remains, so duplicates are removed too. For "C:\A;;c:\app;C:\B"
            // and "C:\APP" the result is "C:\A;C:\B".
            int index = lstValueU.IndexOf(value1);
            while (index >= 0) {
                lstValue.RemoveAt(index);
                lstValueU.RemoveAt(index);
                index = lstValueU.IndexOf(value1);
            }
            StringBuilder sb = new StringBuilder();
            foreach (var val in lstValue) {
                sb.AppendFormat("{0};", val);
            }
            // Drops the trailing semicolon. If every entry was removed, an empty string is written
            // rather than the value being deleted.
            if (sb.Length > 0) {
                sb.Remove(sb.Length - 1, 1);
            }
            key.SetValue(valueName, sb.ToString());
        }

        /// <summary>
        /// 获取安装的AutoCAD插件信息
        /// </summary>
        /// <returns></returns>
        public static PluginInstallInfo GetPluginInstallInfo(AcadInstallInfo info)
        {
            var version = new Version(info.DisplayVersion);
            var ver = $"R{version.Major}.{version.Minor}";

            var cadKey = @"SOFTWARE\Autodesk\AutoCAD";
            // Uses the same view choice as Install, so an x86 AutoCAD is looked up where Install
            // writes x86 add-ins.
            if (IntPtr.Size == 8 && info.AcadBit == AcadBit.x86) {
                cadKey = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD";
            }

            var key = $"{cadKey}\\{ver}";
            var regKey = Registry.LocalMachine.OpenSubKey(key);
            if (regKey == null) {
                return null;
            }
            var arrKeys = regKey.GetSubKeyNames();
            // Returns on the first ACAD- product whose add-in key passes the check below, so other
            // products of the same release are not inspected.
            foreach (var arrKey in arrKeys) {
                if (!string.IsNullOrEmpty(arrKey) && arrKey.StartsWith("ACAD-", StringComparison.OrdinalIgnoreCase)) {
                    var pluginKey = regKey.OpenSubKey($"{arrKey}\\Applications\\{CNS_PluginName}");
                    if (pluginKey != null) {
                        PluginInstallInfo pluginInstallInfo = new PluginInstallInfo();
                        pluginInstallInfo.DESCRIPTION = pluginKey.GetValue("DESCRIPTION")?.ToString();
                        pluginInstallInfo.LOADCTRLS = pluginKey.GetValue("LOADCTRLS")?.ToString();
                        pluginInstallInfo.LOADER = pluginKey.GetValue("LOADER")?.ToString();
                        pluginInstallInfo.MANAGED = pluginKey.GetValue("MANAGED")?.ToString();
                        // The version comes from the DLL named in LOADER, so it is null when that
                        // file no longer exists.
                        pluginInstallInfo.Version = GetPluginVersion(pluginInstallInfo.LOADER);
                        pluginKey.Close();
                        // An entry whose LOADER file is missing or has no product version is
                        // passed over. If no product qualifies, the result is null.
                        if (
                            pluginInstallInfo.LOADCTRLS != null &&
                            pluginInstallInfo.LOADER != null && 
                            pluginInstallInfo.Version != null
                            ) {
                            regKey.Close();
                            return pluginInstallInfo;
                        }
                    }
                }
            }
            regKey.Close();
            return null;
        }
        /// <summary>
        /// 从卸载程序列表中获取AutoCAD的安装信息
        /// </summary>
        /// <param name="uninstallKey"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static AcadInstallInfo[] GetAcadInstallInfos(RegistryKey uninstallKey, AcadBit bit)
        {
            // The caller chooses which uninstall key to read and passes the matching bitness,
            // which is copied into every result.
            List<AcadInstallInfo> infos = new List<AcadInstallInfo>();
            var subkeys = uninstallKey.GetSubKeyNames();
            foreach (var subkey in subkeys) {
                if (string.IsNullOrEmpty(subkey) ||
                    !subkey.StartsWith("AutoCAD", StringComparison.OrdinalIgnoreCase)) {
                    var candidateKey = uninstallKey.OpenSubKey(subkey);
                    var publisher = candidateKey.GetValue("Publisher")?.ToString();
                    if (string.IsNullOrEmpty(publisher) || !publisher.Equals("Autodesk", StringComparison.OrdinalIgnoreCase)) {
                        candidateKey.Close();
                        continue;
                    }
                    var displayName = candidateKey.GetValue("DisplayName")?.ToString();
                    if (displayName == null || !displayName.StartsWith("AutoCAD ", StringComparison.OrdinalIgnoreCase)) {
                        candidateKey.Close();
                        continue;
                    }
                    candidateKey.Close();
                }
                // The entry is opened again here to read its values, and it is closed right after
                // reading.
                var entryKey = uninstallKey.OpenSubKey(subkey);
                var info = new AcadInstallInfo();
                info.AcadBit = bit;
                info.DisplayIcon = entryKey.GetValue("DisplayIcon")?.ToString();
                info.DisplayName = entryKey.GetValue("DisplayName")?.ToString();
                info.DisplayVersion = entryKey.GetValue("DisplayVersion")?.ToString();
                info.InstallDate = entryKey.GetValue("InstallDate")?.ToString();
                info.InstallLocation = entryKey.GetValue("InstallLocation")?.ToString();
                info.Publisher = entryKey.GetValue("Publisher")?.ToString();
                entryKey.Close();
                // Entries missing any of these values are dropped. InstallDate is optional, and
                // GetPluginInstallInfo later needs the DisplayVersion kept here.
                if (
                    info.DisplayIcon != null &&
                    info.DisplayName != null &&
                    info.DisplayVersion != null &&
                    info.InstallLocation != null &&
                    info.Publisher != null
                    ) {
                    infos.Add(info);
                }
            }
            return infos.ToArray();
        }

        /// <summary>
        /// 获取插件版本（文件属性中的版本号）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetPluginVersion(string fileName)
        {
            // A null result covers both a missing file and an empty name.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) {
                return null;
            }
            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(fileName);
            // Reads the product version from the file's version resource, which can itself be null
            // when the resource has none.
            return fileInfo.ProductVersion;
        }

        /// <summary>
        /// Parse errors count as unsupported. "16.2" is false, "17.0.1" is true, and "17" is false
        /// because Version needs at least a major and a minor.
        /// </summary>
        public static bool IsSupport(string versionStr)
        {
            try {
                var ver = new Version(versionStr);
                if (ver.Major < 17) {
                    return false; //版本小于17的都安装受限，直接排除在外
                } else {
                    return true;
                }
            } catch {
                return false;
            }
        }

        /// <summary>
        /// The log text is a composite format string filled from args, and each line gets a
        /// timestamp prefix. Any error, including a bad format, is swallowed so that logging cannot
        /// stop an install.
        /// </summary>
        public static void WriteLoag(string log, params object[] args)
        {
            // Logs go to a logs folder under PathHelper.AppDataPath, which is created on first
            // use.
            var fileName = Path.Combine(Path.Combine(PathHelper.AppDataPath, "logs"), "DormeLixManager.log");
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                //日志数据量太大，影响性能
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists) {
                    // At 10 MB the current log is renamed with a timestamp suffix, and the append
                    // below starts a new file.
                    if (fileInfo.Length >= 10 * 1024 * 1024) {
                        fileInfo.MoveTo(string.Format("{0}.{1}", fileName, DateTime.Now.ToString("yyyyMMddHHmmss.fff")));
                    }
                }
                File.AppendAllText(fileName, string.Format(string.Format("[{0}]{1}\r\n", DateTime.Now.ToString("yyyyMMddHHmmss.fff"), log), args));
            } catch {

            }
        }
    }

    /// <summary>
    /// Holds one uninstall entry as GetAcadInstallInfos reads it. The bitness comes from the caller
    /// and not from the entry.
    /// </summary>
    public class AcadInstallInfo
    {
        public AcadBit AcadBit { get; set; } = AcadBit.x64;
        public string DisplayIcon { get; set; }
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string InstallDate { get; set; }
        public string InstallLocation { get; set; }
        public string Publisher { get; set; }
        /// <summary>
        /// Not set by InstallManager. The caller can fill it with the result of
        /// GetPluginInstallInfo.
        /// </summary>
        public PluginInstallInfo PluginInstallInfo { get; set; }
    }

    /// <summary>
    /// Holds the values of the DormeLix subkey as strings, and Version holds the LOADER file's
    /// product version.
    /// </summary>
    public class PluginInstallInfo
    {
        /// <summary>
        /// GetPluginInstallInfo does not set this, so it keeps the x64 default for x86 installs
        /// too.
        /// </summary>
        public AcadBit AcadBit { get; set; } = AcadBit.x64;
        public string DESCRIPTION { get; set; }
        public string LOADCTRLS { get; set; }
        public string LOADER { get; set; }
        public string MANAGED { get; set; }
        public string Version { get; set; }
    }
}
