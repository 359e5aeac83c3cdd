// Stand-in for the vendor's software-update client (RALRITIA.Connection.SoftwareCenter.AppCenter and
// RALRITIA.Common.SoftwareCenter's AppInfoEntry, InstallEventArgs): compares with the newest version
// published in the local service folder (see LocalService) and tells the user through Notifier.
// Downloading and installing are not rebuilt.
using System;
using RALRITIA.Common.SoftwareCenter;

namespace RALRITIA.Common.SoftwareCenter
{
    /// <summary>A release published on the software center.</summary>
    public class AppInfoEntry
    {
        public AppInfoEntry(Version version)
        {
            Version = version;
        }

        public Version Version { get; private set; }

        public bool NeedUpdate(Version current)
        {
            return current == null || Version > current;
        }
    }

    public class InstallEventArgs : EventArgs
    {
        public InstallEventArgs(bool installing)
        {
            Installing = installing;
        }

        public bool Installing { get; private set; }
    }
}

namespace RALRITIA.Connection.SoftwareCenter
{
    public class AppCenter
    {
        private static readonly AppCenter s_instance = new AppCenter();
        private readonly INBSession _session = new NBSession();

        public static AppCenter Instance
        {
            get { return s_instance; }
        }

        /// <summary>Receives the user-facing text of an update.</summary>
        public Action<string> Notifier { get; set; }

        public bool Installing { get; private set; }

        public event EventHandler<InstallEventArgs> AppInstalling;

        /// <summary>The statistics service.</summary>
        public INBSession Session
        {
            get { return _session; }
        }

        /// <summary>The newest published release of the app, or null when it is not published.</summary>
        public AppInfoEntry QueryAppInfo(string appId)
        {
            Version version = LocalService.FindVersion(appId);
            return version == null ? null : new AppInfoEntry(version);
        }

        /// <summary>Looks for a newer release and tells the user of it; silent tells nothing when there is none.</summary>
        public void Upgrade(string appId, Version currentVersion, bool silent)
        {
            SetInstalling(true);
            try
            {
                AppInfoEntry app = QueryAppInfo(appId);
                if (app == null)
                {
                    throw new InvalidOperationException("软件中心没有此插件的发布信息：" + appId);
                }

                if (app.NeedUpdate(currentVersion))
                {
                    Notify(string.Format("发现新版本 {0}，当前版本 {1}", app.Version, currentVersion));
                }
                else if (!silent)
                {
                    Notify(string.Format("当前版本 {0} 已是最新版本", currentVersion));
                }
            }
            finally
            {
                SetInstalling(false);
            }
        }

        private void Notify(string message)
        {
            Action<string> notifier = Notifier;
            if (notifier != null)
            {
                notifier(message);
            }
        }

        private void SetInstalling(bool installing)
        {
            Installing = installing;
            EventHandler<InstallEventArgs> handler = AppInstalling;
            if (handler != null)
            {
                handler(this, new InstallEventArgs(installing));
            }
        }
    }
}
