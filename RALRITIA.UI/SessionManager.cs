/*
 * Singleton that tracks whether the user is logged in and runs the login, auto-login and logout
 * flows around AppHelper's saved tokens and session. After a successful login, by dialog or by
 * saved tokens, IsLogin is set before AfterLogin runs. That order matters because the photo job
 * started there reads UserHelper.UserDataPath, which throws while not logged in. Logout clears the
 * saved tokens, tears down per-user singletons and ends the server session. Each change of IsLogin
 * raises IsLoginChanged once.
 */
using System;
using RALRITIA.Async;
using RALRITIA.Common;
using RALRITIA.Connection;
using RALRITIA.Connection.SoftwareCenter;
using RALRITIA.UI.Window;

namespace RALRITIA.UI
{
    /// <summary>
    /// 会话管理者
    /// </summary>
    public class SessionManager
    {
        /// <summary>
        /// 是否已经上传统计数据
        /// </summary>
        private bool _hasUploadStatisticsInfo;

        /// <summary>
        /// 是否已登录
        /// </summary>
        private bool _isLogin;

        private static SessionManager _instance;

        /// <summary>
        /// 登录状态改变事件
        /// </summary>
        public event EventHandler IsLoginChanged;

        /// <summary>
        /// 是否已登录
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return _isLogin;
            }
            private set
            {
                // The event is raised only on an actual change, so repeated logins or logouts do
                // not notify twice.
                if (_isLogin == value)
                {
                    return;
                }

                _isLogin = value;
                OnIsLoginChanged();
            }
        }

        /// <summary>
        /// 当前实例
        /// </summary>
        public static SessionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SessionManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        public bool Login()
        {
            // Already logged in: returns true at once without showing the dialog.
            if (IsLogin)
            {
                return true;
            }

            LoginForm loginForm = new LoginForm();
            // Any result other than OK, such as cancelling the dialog, leaves IsLogin false and
            // the method returns false.
            if (loginForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                IsLogin = true;
                AfterLogin();
            }
            loginForm.Dispose();

            return IsLogin;
        }

        /// <summary>
        /// 自动登录
        /// </summary>
        /// <returns></returns>
        public bool AutoLogin()
        {
            // Without both saved tokens nothing is tried, and the current IsLogin is returned.
            if (AppHelper.AllowAutoLogin())
            {
                try
                {
                    // 设定Token
                    NBSessionContext.SetToken(AppHelper.AppInfo.UserInfo.CurrentToken, AppHelper.AppInfo.UserInfo.RefreshToken);

                    // 更新用户信息
                    AppHelper.AppInfo.UserInfo.User = AppHelper.Session.GetUser().user;
                    // The user record fetched from the server is written to app.json, so later
                    // starts begin from it.
                    AppHelper.SaveAppInfo();

                    IsLogin = true;
                    AfterLogin();
                }
                catch (Exception ex)
                {
                    // On any failure, the context tokens and both saved tokens are cleared. The
                    // next start then does not retry them, and the user must log in through the
                    // dialog.
                    NBSessionContext.SetToken(string.Empty, string.Empty);
                    Logger.Default.Error("自动登录失败", ex);

                    //  最近一次登录失败后清除当前已登录的信息
                    if (AppHelper.AppInfo.UserInfo != null)
                    {
                        AppHelper.AppInfo.UserInfo.CurrentToken = string.Empty;
                        AppHelper.AppInfo.UserInfo.RefreshToken = string.Empty;
                        AppHelper.SaveAppInfo();
                    }
                }
            }

            return IsLogin;
        }

        /// <summary>
        /// 注销
        /// </summary>
        public void Logout()
        {
            try
            {
                // Tokens are cleared on disk first, so even if a later step throws, the next start
                // will not auto-login.
                if (AppHelper.AppInfo.UserInfo != null)
                {
                    AppHelper.AppInfo.UserInfo.CurrentToken = string.Empty;
                    AppHelper.AppInfo.UserInfo.RefreshToken = string.Empty;
                    AppHelper.SaveAppInfo();
                }

                // 结束图纸管理者
                RALRITIA.UI.Entity.FrameCollection.Instance.KillInstance();
                // 结束设置
                RALRITIA.UI.Entity.NBSettings.Instance.KillInstance();

                // 会话中注销
                AppHelper.Session.Logout();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("注销时发生异常", ex);
            }
            finally
            {
                // IsLogin becomes false even when a step above failed; that exception is only
                // logged.
                IsLogin = false;
            }
        }

        protected virtual void OnIsLoginChanged()
        {
            try
            {
                // Handler exceptions are logged and swallowed, so a failing subscriber cannot
                // break login or logout.
                if (IsLoginChanged != null)
                {
                    IsLoginChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("登录状态变更事件抛出异常", ex);
            }
        }

        /// <summary>
        /// 登录后工作
        /// </summary>
        private void AfterLogin()
        {
            try
            {
                // The steps run in order inside one try, so a step that throws skips those after
                // it, including the silent upgrade check. UploadStatisticsInfo catches its own
                // errors and so never does.
                UploadStatisticsInfo();
                UserHelper.BuildUserPhoto();

                // 读取本地批注
                RALRITIA.UI.Entity.FrameCollection.Instance.ReadFromFile();

                AppCenterExtensions.AutoUpgrade(AppCenter.Instance, true);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("AfterLogin Error", ex);
            }
        }

        /// <summary>
        /// 上传统计信息
        /// </summary>
        private void UploadStatisticsInfo()
        {
            // The flag is set only after a successful upload. A failed upload is retried on the
            // next login through this instance, while a successful one is sent once per
            // SessionManager instance.
            if (_hasUploadStatisticsInfo)
            {
                return;
            }

            try
            {
                // The message has the name Login and the AcadInfo object as data; it is serialized
                // into the request's message field.
                UploadFrameDataRequest request = new UploadFrameDataRequest()
                {
                    message = new UploadFrameDataMessage()
                    {
                        Name = "Login",
                        Data = AppHelper.AcadInfo
                    }.SerializeObject()
                };

                // 上传统计数据
                AppCenter.Instance.Session.UploadFrameData(request);

                _hasUploadStatisticsInfo = true;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("UploadStatisticsInfo Error", ex);
            }
        }
    }
}
