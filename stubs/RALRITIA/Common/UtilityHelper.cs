// Stand-in for RALRITIA.Common.UtilityHelper (the vendor's library is not available): links, UI-thread
// helpers, double comparisons and file checks.
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace RALRITIA.Common
{
    public static class UtilityHelper
    {
        public static bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>Opens the link with the desktop's handler; a failure is logged.</summary>
        public static void VisitLink(string url)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    Process.Start(new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
                }
                else
                {
                    Process.Start(url);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("打开链接失败：" + url, ex);
            }
        }

        /// <summary>Runs the action and swallows any exception.</summary>
        public static void OnlyTry(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Default.Warn("OnlyTry", ex);
            }
        }

        /// <summary>Posts the action to the control's UI thread without waiting; a closed or disposed control is ignored.</summary>
        public static void SafeBeginInvoke(this Control control, Action action)
        {
            if (IsDead(control))
            {
                return;
            }

            if (!control.IsHandleCreated)
            {
                // No window yet, so no UI thread owns it: run here.
                action();
                return;
            }

            try
            {
                control.BeginInvoke(action);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // The handle went away between the check and the call.
            }
        }

        /// <summary>Runs the action on the control's UI thread and waits for it; a closed or disposed control is ignored.</summary>
        public static void SafeInvoke(this Control control, Action action)
        {
            if (IsDead(control))
            {
                return;
            }

            if (!control.IsHandleCreated || !control.InvokeRequired)
            {
                action();
                return;
            }

            try
            {
                control.Invoke(action);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>Runs the action on a background thread; the title names the work in the log.</summary>
        public static void AsyncExecute(this Control control, Action action, string title)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    Logger.Default.DebugFormat("Begin: {0}", title);
                    action();
                }
                catch (Exception ex)
                {
                    Logger.Default.Error(title, ex);
                }
            });
        }

        public static bool DoubleEqual(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        public static bool DoubleLessEqual(double a, double b, double tolerance)
        {
            return a <= b + tolerance;
        }

        public static bool DoubleLargerEqual(double a, double b, double tolerance)
        {
            return a >= b - tolerance;
        }

        /// <summary>MD5 of the file on disk, as lower-case hex.</summary>
        public static string GetFileMD5(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(fileName))
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(stream))
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>True when the file exists and another process holds it open.</summary>
        public static bool IsOccupied(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        private static bool IsDead(Control control)
        {
            return control == null || control.IsDisposed || control.Disposing;
        }
    }
}
