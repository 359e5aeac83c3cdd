/*
 * Command-line installer for the plug-in. The first argument picks a job: install and uninstall
 * jobs go to InstallManager, and list prints the AutoCAD installs found in the registry. The exit
 * code is 0 on success and 1 on failure, when the log folder is also printed. It is 2 for an
 * unknown job or a missing plug-in path.
 */
using System;
using System.IO;
using Microsoft.Win32;
using RALRITIA.Common;

namespace DormeLixManager
{
    static class Program
    {
        /// <summary>
        /// 命令行入口：install-all | uninstall-all | install|uninstall 插件dll [18.0;18.1] | list
        /// </summary>
        static int Main(string[] args)
        {
            // The job name is matched case-insensitively; with no arguments it is empty and falls
            // to the usage text.
            var job = args.Length > 0 ? args[0].ToLower() : string.Empty;
            // The optional third argument is the semicolon-separated version list, passed on
            // unchanged and empty when omitted.
            var versions = args.Length > 2 ? args[2] : string.Empty;
            bool res;
            switch (job) {
                case "install-all": res = InstallManager.InstallAll(); break;
                case "uninstall-all": res = InstallManager.UninstallAll(); break;
                // Install or uninstall without a dll path skips these cases and prints usage; a
                // relative path is resolved against the current directory.
                case "install" when args.Length > 1: res = InstallManager.Install(Path.GetFullPath(args[1]), versions); break;
                case "uninstall" when args.Length > 1: res = InstallManager.Uninstall(Path.GetFullPath(args[1]), versions); break;
                case "list": res = List(); break;
                default:
                    Console.WriteLine("用法：DormeLixManager.exe install-all | uninstall-all | install 插件dll [18.0;18.1] | uninstall 插件dll [18.0;18.1] | list");
                    return 2;
            }
            Console.WriteLine(res ? "完成" : $"失败，详见日志：{Path.Combine(PathHelper.AppDataPath, "logs")}");
            return res ? 0 : 1;
        }

        /// <summary>
        /// 列出卸载程序列表（64位、32位）中的AutoCAD及插件安装状态，找不到AutoCAD时返回false
        /// </summary>
        static bool List()
        {
            var found = false;
            var uninstallKeys = new[] {
                (AcadBit.x64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
                (AcadBit.x86, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall")
            };
            foreach (var (bit, keyName) in uninstallKeys) {
                // A key missing from this registry view is skipped.
                using (var key = Registry.LocalMachine.OpenSubKey(keyName)) {
                    if (key == null) {
                        continue;
                    }
                    foreach (var info in InstallManager.GetAcadInstallInfos(key, bit)) {
                        // Unsupported AutoCAD versions are neither printed nor counted as found,
                        // so list fails when only these exist.
                        if (!InstallManager.IsSupport(info.DisplayVersion)) {
                            continue;
                        }
                        found = true;
                        info.PluginInstallInfo = InstallManager.GetPluginInstallInfo(info);
                        var plugin = info.PluginInstallInfo;
                        Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", info.DisplayName, info.DisplayVersion, info.AcadBit, info.InstallLocation,
                            plugin == null ? "未安装插件" : $"{plugin.LOADER}\t{plugin.Version}");
                    }
                }
            }
            return found;
        }
    }
}
