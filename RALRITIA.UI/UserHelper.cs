/*
 * Gives per-user file locations and builds the user's avatar image. UserDataPath and
 * UserPhotoFileName build a folder named after the logged-in user's id under the all-users data
 * path and cache it; reading them while no one is logged in throws. BuildUserPhoto queues a
 * background job that downloads the user's photo. If no photo file exists afterward, the job draws
 * a placeholder from the first character of the user's name.
 */
using System;
using RALRITIA.Common;
using RALRITIA.Async;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace RALRITIA.UI
{
    public static class UserHelper
    {
        /// <summary>
        /// 用户头像文件名
        /// </summary>
        public const string CNS_UserPhotoFileName = "user.png";

        private static string _userDataPath;

        private static string _userPhotoFileName;

        /// <summary>
        /// 用户数据目录
        /// </summary>
        public static string UserDataPath
        {
            get
            {
                // Callers, including the photo job, must therefore run only after SessionManager
                // has set IsLogin.
                if (!SessionManager.Instance.IsLogin)
                {
                    throw new Exception("未登录");
                }

                // Cached with the user id, as is UserPhotoFileName; a later login as another user
                // makes it again.
                if (_userDataPath == null || Path.GetFileName(_userDataPath) != AppHelper.AppInfo.UserInfo.User.userId)
                {
                    _userDataPath = Path.Combine(PathHelper.AllUsersDataPath, AppHelper.AppInfo.UserInfo.User.userId);
                }

                return _userDataPath;
            }
        }

        /// <summary>
        /// 用户头像文件名
        /// </summary>
        public static string UserPhotoFileName
        {
            get
            {
                // Rebuilt when its folder no longer matches UserDataPath, as after another user
                // logs in; reading it also applies the login check there.
                if (_userPhotoFileName == null || Path.GetDirectoryName(_userPhotoFileName) != UserDataPath)
                {
                    _userPhotoFileName = Path.Combine(UserDataPath, CNS_UserPhotoFileName);
                }

                return _userPhotoFileName;
            }
        }

        /// <summary>
        /// 构建用户头像
        /// </summary>
        public static void BuildUserPhoto()
        {
            // Skips queuing when AsyncManager reports this job as running, so repeated logins do
            // not stack downloads.
            if (AsyncManager.Instance.IsRunning(BuildUserPhotoInternal))
            {
                return;
            }

            AsyncManager.Instance.BeginInvoke(BuildUserPhotoInternal);
        }
        private static void BuildUserPhotoInternal(AsyncContext context)
        {
            if (!AppHelper.AppInfo.UserInfo.User.userPhoto.IsNullOrWhiteSpace())
            {
                try
                {
                    // Downloads to a uniquely named temporary file first, so a failed download
                    // never leaves a partial user.png.
                    string tempUserPhotoFileName = Path.Combine(PathHelper.TempDownloadPath, string.Format("{0}.png", Guid.NewGuid()));
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadFile(AppHelper.AppInfo.UserInfo.User.userPhoto, tempUserPhotoFileName);
                    }

                    // Overwrites any existing photo; the first build for a user makes the folder.
                    Directory.CreateDirectory(UserDataPath);
                    File.Copy(tempUserPhotoFileName, UserPhotoFileName, true);
                    File.Delete(tempUserPhotoFileName);
                }
                catch (Exception ex)
                {
                    // A failed download leaves any earlier user.png in place. The placeholder
                    // below is drawn only when no photo file exists at all.
                    Logger.Default.ErrorFormat("下载用户头像失败，路径：{0}，错误：{1}", AppHelper.AppInfo.UserInfo.User.userPhoto, ex);
                }
            }

            if (!File.Exists(UserPhotoFileName))
            {
                // 生成灰色背景，白色名字的头像
                using (Bitmap userPhoto = new Bitmap(500, 500))
                {
                    using (Graphics graphics = Graphics.FromImage(userPhoto))
                    {
                        graphics.Clear(Color.Gray);
                        string name = AppHelper.AppInfo.UserInfo.User.trueName;
                        // Example: the font is 250 pixels, half of 500, and the character is
                        // centred, so a glyph measuring 260 wide starts at x = (500 - 260) / 2 =
                        // 120.
                        name = name.IsNullOrWhiteSpace() ? "无" : name.Substring(0, 1);
                        using (Font font = new Font("微软雅黑", userPhoto.Height / 2, GraphicsUnit.Pixel))
                        {
                            SizeF size = graphics.MeasureString(name, font);
                            graphics.DrawString(name, font, Brushes.White, new PointF((userPhoto.Width - size.Width) / 2, (userPhoto.Height - size.Height) / 2));
                        }
                    }

                    // 创建目录
                    if (!Directory.Exists(Path.GetDirectoryName(UserPhotoFileName)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(UserPhotoFileName));
                    }

                    userPhoto.Save(UserPhotoFileName);
                }
            }
        }
    }
}
