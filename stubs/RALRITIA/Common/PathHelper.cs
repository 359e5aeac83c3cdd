// Stand-in for RALRITIA.Common.PathHelper (the vendor's library is not available): the plug-in's data folders.
using System;
using System.IO;

namespace RALRITIA.Common
{
    public static class PathHelper
    {
        /// <summary>Per-user data folder of the plug-in; may not exist yet.</summary>
        public static string AppDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DormeLix"); }
        }

        /// <summary>Shared data folder: holds one folder per account, and the files of the plug-in without sign-in.</summary>
        public static string AllUsersDataPath
        {
            get { return Path.Combine(AppDataPath, "Users"); }
        }

        /// <summary>Existing, writable folder for downloads.</summary>
        public static string TempDownloadPath
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.Combine(Path.GetTempPath(), "DormeLix"), "Download")).FullName; }
        }

        /// <summary>The user's settings.json; a missing user id gives the one in the shared data folder.</summary>
        public static string GetSettingsPath(string userId)
        {
            return Path.Combine(GetUserDataPath(userId), "settings.json");
        }

        /// <summary>The user's frames.json; a missing user id gives the one in the shared data folder.</summary>
        public static string GetFramePath(string userId)
        {
            return Path.Combine(GetUserDataPath(userId), "frames.json");
        }

        private static string GetUserDataPath(string userId)
        {
            return string.IsNullOrEmpty(userId) ? AllUsersDataPath : Path.Combine(AllUsersDataPath, userId);
        }
    }
}
