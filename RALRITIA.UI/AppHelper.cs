/*
 * Process-wide static state for the plugin: the service session, the app version, host info, and
 * the saved AppInfo (user and tokens) kept as app.json in the app data folder. AppInfo is loaded
 * lazily on first read and then cached. SaveAppInfo writes that same cached object back, so
 * callers change fields on AppHelper.AppInfo and then call SaveAppInfo. AppId reads the session
 * context, which must be initialized first.
 */
using System;
using System.Text;
using RALRITIA.Common;
using RALRITIA.Connection;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RALRITIA.UI
{
    public static class AppHelper
    {
        public static INBSession Session { get; private set; } = new NBSession();
        private static string _appDataFileName = null;
        private static AppInfo _appInfo = null;
        public const string CNS_AppDataFileName = "app.json";
        public static string AppDataFileName
        {
            get
            {
                if (_appDataFileName == null) 
                {
                    _appDataFileName = Path.Combine(PathHelper.AppDataPath, CNS_AppDataFileName);
                }

                return _appDataFileName;
            }
        }

        public static AppInfo AppInfo
        {
            get
            {
                // Any failure, including bad JSON or a null deserialization result, falls back to
                // a fresh AppInfo with an empty UserInfo. That fallback is cached like a real
                // load, so a later SaveAppInfo overwrites the bad file.
                if (_appInfo == null)
                {
                    try
                    {
                        if (!Directory.Exists(PathHelper.AppDataPath))
                        {
                            Directory.CreateDirectory(PathHelper.AppDataPath);
                        }

                        if (!File.Exists(AppDataFileName))
                        {
                            _appInfo = new AppInfo();
                        }
                        else
                        {
                            // Reads with Encoding.Default, the same encoding SaveAppInfo writes
                            // with; the two must stay matched.
                            _appInfo = File.ReadAllText(AppDataFileName, Encoding.Default).DeserializeObject<AppInfo>();
                            if (_appInfo == null)
                            {
                                _appInfo = new AppInfo();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("获取用户信息失败", ex);
                        _appInfo = new AppInfo();
                    }
                }

                return _appInfo;
            }
        }

        /// <summary>
        /// 应用Id
        /// </summary>
        public static string AppId
        {
            get
            {
                // A null app id means the session context was never initialized and throws. An
                // empty one is replaced by a fixed value and written back to the context, so later
                // reads return it directly.
                if (NBSessionContext.AppId == null) 
                {
                    throw new Exception("插件会话上下文还未初始化");
                }

                if (NBSessionContext.AppId == string.Empty)
                {
                    NBSessionContext.AppId = "YOUR_APP_ID";
                }
                return NBSessionContext.AppId;
            }
        }

        /// <summary>
        /// 当前应用版本号
        /// </summary>
        public static Version AppVersion { get; set; } = Assembly.GetAssembly(typeof(AppHelper)).GetName().Version;

        public static AcadInfo AcadInfo { get; set; }

        /// <summary>
        /// 保存应用信息
        /// </summary>
        public static bool SaveAppInfo()
        {
            try
            {
                if (!Directory.Exists(PathHelper.AppDataPath))
                {
                    Directory.CreateDirectory(PathHelper.AppDataPath);
                }

                // If nothing was loaded yet, the AppInfo getter loads or creates it first, so
                // calling this before any read still writes a complete file.
                File.WriteAllText(AppDataFileName, AppInfo.SerializeObject(), Encoding.Default);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("保存应用信息失败", ex);
            }

            return false;
        }

        /// <summary>
        /// 允许自动登录
        /// </summary>
        /// <returns></returns>
        public static bool AllowAutoLogin()
        {
            // Both tokens must be non-blank: a saved current token with an empty refresh token
            // gives false, and SessionManager.AutoLogin then skips the server call.
            if (AppInfo.UserInfo != null
                && !AppInfo.UserInfo.CurrentToken.IsNullOrWhiteSpace()
                && !AppInfo.UserInfo.RefreshToken.IsNullOrWhiteSpace())
            {
                return true;
            }

            return false;
        }
    }
}
