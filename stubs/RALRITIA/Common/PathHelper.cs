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
    }
}
