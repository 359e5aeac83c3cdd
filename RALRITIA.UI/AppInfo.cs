using System;

namespace RALRITIA.UI
{
    /// <summary>
    /// 应用信息
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; } = AppHelper.AppVersion.ToString();

        /// <summary>
        /// 当前用户信息
        /// </summary>
        public UserInfo UserInfo { get; set; } = new UserInfo();
    }
}
