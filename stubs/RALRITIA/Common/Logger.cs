// Stand-in for RALRITIA.Common.Logger (the vendor's library is not available): a log4net-like logger
// appending to logs/DormeLix.log under PathHelper.AppDataPath. It never throws.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace RALRITIA.Common
{
    public class Logger
    {
        private static readonly Logger s_default = new Logger();
        private readonly object _locker = new object();

        public static Logger Default
        {
            get { return s_default; }
        }

        public bool IsDebugEnabled
        {
            get { return true; }
        }

        /// <summary>Full path of the log file; its folder is created on first write.</summary>
        public string FileName
        {
            get { return Path.Combine(Path.Combine(PathHelper.AppDataPath, "logs"), "DormeLix.log"); }
        }

        public void Debug(object message) { Write("DEBUG", message, null); }
        public void DebugFormat(string format, params object[] args) { Write("DEBUG", Format(format, args), null); }
        public void Info(object message) { Write("INFO", message, null); }
        public void InfoFormat(string format, params object[] args) { Write("INFO", Format(format, args), null); }
        public void Warn(object message) { Write("WARN", message, null); }
        public void Warn(object message, Exception ex) { Write("WARN", message, ex); }
        public void WarnFormat(string format, params object[] args) { Write("WARN", Format(format, args), null); }
        public void Error(object message) { Write("ERROR", message, null); }
        public void Error(object message, Exception ex) { Write("ERROR", message, ex); }
        public void ErrorFormat(string format, params object[] args) { Write("ERROR", Format(format, args), null); }

        private static string Format(string format, object[] args)
        {
            try
            {
                return args == null || args.Length == 0 ? format : string.Format(format, args);
            }
            catch (Exception)
            {
                // Text passed through from elsewhere may hold braces: keep it and the arguments as they are.
                return format + " " + string.Join(" ", Array.ConvertAll(args, a => Convert.ToString(a)));
            }
        }

        private void Write(string level, object message, Exception ex)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, message);
                if (ex != null)
                {
                    sb.AppendLine().Append(ex);
                }
                sb.AppendLine();

                string fileName = FileName;
                lock (_locker)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    File.AppendAllText(fileName, sb.ToString(), Encoding.UTF8);
                }
            }
            catch
            {
                // A failing logger must not disturb its caller.
            }
        }
    }
}
