using RALRITIA.Connection;

namespace RALRITIA.UI
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 用户
        /// </summary>
        public User User { get; set; }
        /// <summary>
        /// 本次访问凭据
        /// </summary>
        public string CurrentToken { get; set; }
        /// <summary>
        /// 刷新凭据
        /// </summary>
        public string RefreshToken { get; set; }
    }
}
