// Stand-in for the vendor's sign-in, statistics, feedback and software-update services (not rebuilt, no
// network): the "server" is a folder on this machine, named by the environment variable
// RALRITIA_SERVICE_DIR, by default "service" under PathHelper.AppDataPath. It holds:
//   accounts.json  the accounts sign-in knows: { "<access token>": { "userId": ..., "trueName": ..., "userPhoto": ..., "userTel": ... } }
//   versions.json  the newest published version of each app: { "<app id>": "1.2.0.0" }
//   uploads.jsonl  what the services received, one JSON record a line (kind FrameData, Feedback, FeedbackLog)
//   feedback\      the log files sent with feedback, as <id>.log
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using RALRITIA.Common;

namespace RALRITIA.Connection
{
    internal static class LocalService
    {
        public const string CNS_FolderVariable = "RALRITIA_SERVICE_DIR";
        private static readonly object s_locker = new object();

        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(CNS_FolderVariable);
                return string.IsNullOrEmpty(folder) ? Path.Combine(PathHelper.AppDataPath, "service") : folder;
            }
        }

        /// <summary>The user of an access token, or null when the service does not know it.</summary>
        public static User FindUser(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            Dictionary<string, User> accounts = Read<Dictionary<string, User>>("accounts.json");
            User user;
            return accounts != null && accounts.TryGetValue(token, out user) ? user : null;
        }

        /// <summary>The newest published version of the app, or null when it is not published.</summary>
        public static Version FindVersion(string appId)
        {
            Dictionary<string, string> versions = Read<Dictionary<string, string>>("versions.json");
            string version;
            return appId != null && versions != null && versions.TryGetValue(appId, out version) ? new Version(version) : null;
        }

        /// <summary>Appends one received upload as a record line.</summary>
        public static void Append(string kind, object record)
        {
            string line = string.Format("{{\"time\":\"{0:yyyy-MM-ddTHH:mm:ss.fff}\",\"kind\":\"{1}\",\"record\":{2}}}", DateTime.Now, kind, JsonConvert.SerializeObject(record));
            lock (s_locker)
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, "uploads.jsonl"), line + "\n", Encoding.UTF8);
            }
        }

        private static T Read<T>(string fileName) where T : class
        {
            string path = Path.Combine(Folder, fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path, Encoding.UTF8)) : null;
        }
    }
}
