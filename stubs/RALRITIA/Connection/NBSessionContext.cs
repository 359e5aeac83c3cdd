// Stand-in for the vendor's session state (RALRITIA.Connection.NBSessionContext): the app id, the tokens,
// and the web pages, whose address comes from the environment variable RALRITIA_WEB_URL (default
// http://localhost/, this machine).
using System;

namespace RALRITIA.Connection
{
    public static class NBSessionContext
    {
        public const string CNS_WebUrlVariable = "RALRITIA_WEB_URL";

        public enum URLType
        {
            yunnetqf_login,
            yunnetqf_register,
            平台个人用户中心,
            PersonInfo
        }

        /// <summary>Starts empty: AppHelper.AppId fills in its default from empty.</summary>
        public static string AppId { get; set; } = string.Empty;

        public static string CurrentToken { get; private set; } = string.Empty;

        public static string RefreshToken { get; private set; } = string.Empty;

        /// <summary>Stores the tokens used by later service calls; ("", "") clears them.</summary>
        public static void SetToken(string currentToken, string refreshToken)
        {
            CurrentToken = currentToken ?? string.Empty;
            RefreshToken = refreshToken ?? string.Empty;
        }

        public static string GetWebURL(URLType type)
        {
            string baseUrl = Environment.GetEnvironmentVariable(CNS_WebUrlVariable);
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = "http://localhost/";
            }

            return new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), type == URLType.平台个人用户中心 ? "usercenter" : type.ToString().ToLowerInvariant()).ToString();
        }

        /// <summary>The page, signed in with the current access token when there is one.</summary>
        public static string GetWebURLAutoLogin(URLType type)
        {
            string url = GetWebURL(type);
            return string.IsNullOrEmpty(CurrentToken) ? url : url + "?access_token=" + Uri.EscapeDataString(CurrentToken);
        }
    }
}
