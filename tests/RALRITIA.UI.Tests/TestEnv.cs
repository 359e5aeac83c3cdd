using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RALRITIA.Common;
using RALRITIA.UI;
using RALRITIA.UI.Entity;
using Xunit;

// The library keeps process-wide singletons (session, settings, frames): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALRITIA.UI.Tests
{
    /// <summary>
    /// Every test starts signed out, with empty per-user folders under a temp folder (XDG_CONFIG_HOME is
    /// where Mono puts the application data folder) and an empty service folder of its own.
    /// </summary>
    public abstract class TestBase
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "ralritia-ui-tests-" + Guid.NewGuid().ToString("N"));

        static TestBase()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        }

        protected readonly string ServiceDir = Path.Combine(Root, "service-" + Guid.NewGuid().ToString("N"));

        protected TestBase()
        {
            Environment.SetEnvironmentVariable("RALRITIA_SERVICE_DIR", ServiceDir);
            Directory.CreateDirectory(ServiceDir);
            if (SessionManager.Instance.IsLogin)
            {
                SessionManager.Instance.Logout();
            }
            AppHelper.AppInfo.UserInfo = new UserInfo();
            if (Directory.Exists(PathHelper.AllUsersDataPath))
            {
                Directory.Delete(PathHelper.AllUsersDataPath, true);
            }
            FrameCollection.Instance.KillInstance();
            NBSettings.Instance.KillInstance();
        }

        protected void WriteService(string fileName, string json)
        {
            File.WriteAllText(Path.Combine(ServiceDir, fileName), json);
        }

        protected string Uploads()
        {
            string path = Path.Combine(ServiceDir, "uploads.jsonl");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        protected static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>Runs the message loop until the condition holds or 10 s pass.</summary>
        protected static bool PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }
    }
}
