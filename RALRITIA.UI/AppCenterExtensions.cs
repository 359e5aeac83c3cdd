/*
 * Starts an update check for this plugin against the software center and reports progress through
 * the pop-up NotifyForm. AutoUpgrade installs NotifyForm.Notify as the center's notifier. It then
 * either queues the check on AsyncManager (silent) or runs it on the caller's thread, and in both
 * paths the last Upgrade argument equals silent. Exceptions are logged and swallowed. AppId is
 * copied from AppHelper.AppId once, when the class is first used, so the session context's app id
 * must be set before then or AppHelper.AppId throws during type initialization.
 */
using System;
using RALRITIA.Async;
using RALRITIA.Common;
using RALRITIA.Connection;
using RALRITIA.Connection.SoftwareCenter;

namespace RALRITIA.UI
{
    /// <summary>
    /// 软件中心扩展
    /// </summary>
    public static class AppCenterExtensions
    {
        /// <summary>
        /// 应用Id
        /// </summary>
        public static string AppId = AppHelper.AppId;

        /// <summary>
        /// 自动更新
        /// </summary>
        public static void AutoUpgrade(this AppCenter appCenter, bool silent)
        {
            try
            {
                Logger.Default.Info(string.Format("Auto upgrade detect: silent={0}", silent));

                // 通知
                appCenter.Notifier = NotifyForm.Notify;
                if (silent)
                {
                    // The queued work may run after this method returns and outside this try, so
                    // UpgradeInternal catches and logs its own failures.
                    AsyncManager.Instance.BeginInvoke<AppCenter>(delegate(AsyncContext context, AppCenter p)
                    {
                        UpgradeInternal(context, p);
                    }, appCenter);
                }
                else
                {
                    appCenter.Upgrade(AppId, AppHelper.AppVersion, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(string.Format("{0}", "AutoUpgrade"), ex);
            }
        }

        private static void UpgradeInternal(AsyncContext context, AppCenter appCenter)
        {
            try
            {
                appCenter.Upgrade(AppId, AppHelper.AppVersion, true);
            }
            catch (Exception ex)
            {
                Logger.Default.Error(string.Format("{0}", "AutoUpgrade"), ex);
            }
        }
    }
}
