/*
 * Wraps a WinForms WebBrowser behind INEWebBrowserHost, exposing navigation, cookies, title and
 * script calls, and re-raising the control's title and load-completion events with the host as
 * sender. After every completed load, a script element is appended to the page body. It blocks
 * text selection outside inputs and, only for pages on the login URL's scheme, host and port, also
 * publishes the session tokens as script variables and cookies. Script calls are first marshalled
 * to the control's thread. Static helpers read the installed IE version from the registry and
 * write a matching FEATURE_BROWSER_EMULATION DWORD for the executable, and HttpErrorCodes maps
 * HTTP and INET_E codes to short names.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALRITIA.Common;
using RALRITIA.Connection;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;



namespace RALRITIA.UI
{
    /// <summary>
    /// COM-visible with an AutoDispatch interface because the instance is handed to the control as
    /// ObjectForScripting, which lets page script reach its public members through window.external.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class IEWebBrowserHost : MarshalByRefObject, INEWebBrowserHost
    {
        /// <summary>
        /// Writes one cookie into the WinINet store that the hosted control reads. The Cookie
        /// setter calls it once per pair and ignores the returned bool.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);

        /// <summary>
        /// The control is created once in the constructor and never replaced, so handlers
        /// subscribed there stay attached for the host's lifetime.
        /// </summary>
        public WebBrowser WebBrowser
        {
            get;
            private set;
        }

        /// <summary>
        /// Explicit interface member that hands the same control out as a plain Control, so callers
        /// such as NEWebBrowser can dock it without knowing its type.
        /// </summary>
        Control INEWebBrowserHost.WebBrowser
        {
            get { return WebBrowser; }
        }

        /// <summary>
        /// Parses or seeds cookies for the current document. Names are lower-cased on read but
        /// passed through unchanged on write.
        /// </summary>
        public IDictionary<string, string> Cookie
        {
            get
            {
                var dic = new Dictionary<string, string>();
                // With no control or no loaded document, the getter returns an empty dictionary
                // rather than throwing.
                if (this.WebBrowser == null || this.WebBrowser.Document == null)
                {
                    return dic;
                }
                var uri = new Uri(this.Url);
                var cookieString = this.WebBrowser.Document.Cookie;
                if (cookieString == null)
                {
                    return dic;
                }
                foreach (var pair in cookieString.Split(';'))
                {
                    // Splits at the first '=' only, so "SID=ab=c; Lang=en" yields
                    // {"sid":"ab=c","lang":"en"}. A segment with no '=' is dropped, and a repeated
                    // name keeps the later value.
                    var kv = pair.Split(new[] { '=' }, 2);
                    if (kv.Length >= 2)
                    {
                        dic[kv[0].Trim().ToLower()] = kv[1].Trim();
                    }
                }

                return dic;
            }
            set
            {
                // A null value does not touch cookies. It only asks the loaded document to clear
                // the authentication cache, and it does nothing when no document is loaded.
                if (value == null)
                {
                    if (this.WebBrowser.Document != null)
                    {
                        this.WebBrowser.Document.ExecCommand("ClearAuthenticationCache", false, null);
                    }
                    return;
                }
                foreach (var pair in value)
                {
                    // Each cookie is scoped to the current document's URL, so something must
                    // already be loaded before assigning.
                    InternetSetCookie(this.Url, pair.Key, pair.Value);
                }
            }
        }

        public string Url
        {
            get
            {
                // Reflects the loaded document's address, not the last value assigned to the
                // setter, since Navigate completes asynchronously.
                return this.WebBrowser.Document.Url.ToString();
            }
            set
            {
                string url = value;
                if (url.IsNullOrWhiteSpace())
                {
                    url = "about:blank";
                }
                else
                {
                    url = url.Trim();

                }
                this.WebBrowser.Navigate(url);
            }
        }

        public string Title
        {
            get
            {
                return this.WebBrowser.Document.Title;
            }
        }

        /// <summary>
        /// Raised from the control's DocumentTitleChanged with the original args but this host as
        /// sender.
        /// </summary>
        public event EventHandler<EventArgs> TitleChanged;

        /// <summary>
        /// Raised only after the helper script has been appended, so subscribers can rely on the
        /// injected variables already existing.
        /// </summary>
        public event EventHandler<DocumentCompletedEventArgs> DocumentCompleted;

        public event EventHandler<WebBrowserLoadErrorEventArgs> LoadError;

        /// <summary>
        /// Disables drop, context menu, shortcuts and scroll bars, then loads about:blank so a
        /// Document exists before the host is used.
        /// </summary>
        public IEWebBrowserHost()
        {
            this.WebBrowser = new WebBrowser();
            this.WebBrowser.AllowWebBrowserDrop = false;
            this.WebBrowser.IsWebBrowserContextMenuEnabled = false;
            // Makes this object reachable from page script as window.external, which requires the
            // ComVisible attribute on the class.
            this.WebBrowser.ObjectForScripting = this;
            this.WebBrowser.ScriptErrorsSuppressed = false;
            this.WebBrowser.ScrollBarsEnabled = false;
            this.WebBrowser.WebBrowserShortcutsEnabled = false;
            this.WebBrowser.Navigate("about:blank");
            this.WebBrowser.DocumentCompleted += this.WebBrowser_DocumentCompleted;
            this.WebBrowser.DocumentTitleChanged += this.WebBrowser_DocumentTitleChanged;
        }

        void WebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            if (this.TitleChanged != null)
            {
                this.TitleChanged(this, e);
            }
        }

        /// <summary>
        /// Runs on every completed load, building one script element whose text is assembled in sb
        /// and appending it to the body before notifying subscribers.
        /// </summary>
        void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            //注入JS
            //js代码
            HtmlElement el = this.WebBrowser.Document.CreateElement("script");
            // Every load appends a fresh element with this same id.
            el.Id = "newebbrowserjs";
            el.SetAttribute("type", "text/javascript");
            StringBuilder sb = new StringBuilder();
            // 令牌只注入服务自己的页面（与登录页同源）
            if (Uri.Compare(e.Url, new Uri(NBSessionContext.GetWebURL(NBSessionContext.URLType.yunnetqf_login)), UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The token values are inserted between single quotes as raw text, so page script
                // sees them as global string variables __access_token and __refresh_token.
                sb.AppendLine(string.Format("var __access_token = '{0}';", NBSessionContext.CurrentToken));
                sb.AppendLine(string.Format("var __refresh_token = '{0}';", NBSessionContext.RefreshToken));
                // Cookie.ToString() supplies the name=value text written to document.cookie, once
                // for each of the two tokens.
                Cookie cookie = new Cookie("access_token", NBSessionContext.CurrentToken);
                cookie.Expires = DateTime.Now.AddMonths(1);
                sb.AppendLine(string.Format("document.cookie = '{0}';", cookie.ToString()));
                cookie = new Cookie("refresh_token", NBSessionContext.RefreshToken);
                cookie.Expires = DateTime.Now.AddMonths(1);
                sb.AppendLine(string.Format("document.cookie = '{0}';", cookie.ToString()));
            }
            // Added on every page regardless of origin: selection starts are cancelled unless the
            // target is an INPUT or TEXTAREA element.
            sb.AppendLine("document.onselectstart = function (event) { if (event.target.tagName != \"INPUT\" && event.target.tagName != \"TEXTAREA\") { return false; }};");
            el.SetAttribute("text", sb.ToString());
            // Appending to Body assumes the completed document has a body element.
            this.WebBrowser.Document.Body.AppendChild(el);
            this.SetScrollStyle();
            if (this.DocumentCompleted != null)
            {
                // Wraps both the control and the original event args so subscribers can reach the
                // underlying document.
                this.DocumentCompleted(this, new IEDocumentCompletedEventArgs(this.WebBrowser, e));
            }
        }

        private void SetScrollStyle()
        {

        }

        private class ScrollBarStyle
        {
            public const string scrollbar_3dlight_color = "scrollbar-3dlight-color";
            public const string scrollbar_darkshadow_color = "scrollbar-darkshadow-color";
            public const string scrollbar_highlight_color = "scrollbar-highlight-color";
            public const string scrollbar_shadow_color = "scrollbar-shadow-color";
            public const string scrollbar_arrow_color = "scrollbar-arrow-color";
            public const string scrollbar_face_color = "scrollbar-face-color";
            public const string scrollbar_track_color = "scrollbar-track-color";
            public const string scrollbar_base_color = "scrollbar-base-color";

        }

        /// <summary>
        /// Calls a global script function by name with the given arguments. Off the UI thread, it
        /// re-enters itself through a synchronous Invoke, so the caller blocks until the call runs.
        /// </summary>
        public void CallJsFunction(string function, params object[] args)
        {
            if (this.WebBrowser.InvokeRequired)
            {
                this.WebBrowser.Invoke(new MethodInvoker(() =>
                    {
                        this.CallJsFunction(function, args);
                    }));
                return;
            }
            // Throws instead of silently dropping the call when no document has loaded yet.
            if (this.WebBrowser.Document == null)
            {
                throw new InvalidOperationException("向网页发送消息失败，文档还未加载");
            }
            // Arguments are serialized only for the debug log. Null args log as an empty string.
            Logger.Default.DebugFormat(
                "{0}-{1},args:{2}",
                "call",
                function,
                args == null ? string.Empty : args.SerializeObject());
            // The script's return value is discarded.
            this.WebBrowser.Document.InvokeScript(function, args);
        }

        /// <summary>
        /// Evaluates arbitrary code by passing it to the page's global eval, marshalled to the UI
        /// thread the same way as CallJsFunction.
        /// </summary>
        public void ExecuteJavaScript(string jscode)
        {
            if (this.WebBrowser.InvokeRequired)
            {
                this.WebBrowser.Invoke(new MethodInvoker(() =>
                {
                    this.ExecuteJavaScript(jscode);
                }));
                return;
            }
            // Checked first so large scripts are not formatted into a message when debug logging
            // is off.
            if(Logger.Default.IsDebugEnabled)
            {
                Logger.Default.DebugFormat("ExecuteJavaScript：{0}", jscode);
            }
            this.WebBrowser.Document.InvokeScript("eval", new object[] { jscode });
        }

        /// <summary>
        /// Loads the HTML as the document. Completion still comes through DocumentCompleted, so the
        /// helper script is injected into this content too.
        /// </summary>
        public void SetContent(string html)
        {
            this.WebBrowser.DocumentText = html;
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers holding this host must not rely on it.
        /// </summary>
        public void ShowDebuger()
        {
            throw new NotSupportedException();
        }

        public void Reload()
        {
            // Completely forces a full reload rather than one that may use cached content.
            WebBrowser.Refresh(WebBrowserRefreshOption.Completely);
        }


        /// <summary>
        /// Turns the installed IE major version into the emulation DWORD. For example, 11 gives
        /// 11*1000+1 = 11001 and 10 gives 10001, 9 gives 9*1111 = 9999 and 8 gives 8888, while 7,
        /// lower values or an unreadable 0 give 7000.
        /// </summary>
        public static int GetEmbVersion()
        {
            int ieVer = GetBrowserVersion();
            if (ieVer > 9)
                return ieVer * 1000 + 1;
            if (ieVer > 7)
                return ieVer * 1111;
            return 7000;
        }

        /// <summary>
        /// Derives the executable name without extension from the running process and writes the
        /// emulation value. Any exception is swallowed, so startup continues even if the version
        /// lookup fails.
        /// </summary>
        public static void FixBrowserVersion()
        {
            try
            {
                string appName = System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath);
                FixBrowserVersion(appName);
            }
            catch
            {
            }
        }

        private static void FixBrowserVersion(string appName)
        {
            FixBrowserVersion(appName, GetEmbVersion());
        }

        /// <summary>
        /// Writes four entries: the .exe and .vshost.exe names, each under both HKLM and HKCU.
        /// </summary>
        private static void FixBrowserVersion(string appName, int ieVer)
        {
            FixBrowserVersion_Internal("HKEY_LOCAL_MACHINE", appName + ".exe", ieVer);
            FixBrowserVersion_Internal("HKEY_CURRENT_USER", appName + ".exe", ieVer);

            FixBrowserVersion_Internal("HKEY_LOCAL_MACHINE", appName + ".vshost.exe", ieVer);
            FixBrowserVersion_Internal("HKEY_CURRENT_USER", appName + ".vshost.exe", ieVer);
        }

        /// <summary>
        /// Registry.SetValue creates the key path if it is missing. Each write catches its own
        /// exception, so a refused HKLM write, for example, does not stop the HKCU write that
        /// follows.
        /// </summary>
        private static void FixBrowserVersion_Internal(string root, string appName, int ieVer)
        {
            try
            {
                // 64位进程与HKCU都不经Wow6432Node：只有32位进程的HKLM视图在其下
                if (UtilityHelper.Is64BitOperatingSystem && IntPtr.Size == 4 && root == "HKEY_LOCAL_MACHINE")
                    Registry.SetValue(root + @"\Software\Wow6432Node\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION",
                        appName, ieVer, RegistryValueKind.DWord);
                else
                    Registry.SetValue(root + @"\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION",
                        appName, ieVer, RegistryValueKind.DWord);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the highest major version found among four registry values, or 0 when none
        /// parses.
        /// </summary>
        private static int GetBrowserVersion()
        {
            string strKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer";
            string[] valueNames = new string[] { "svcVersion", "svcUpdateVersion", "Version", "W2kVersion" };
            int maxVer = 0;
            for (int i = 0; i < valueNames.Length; ++i)
            {
                // A missing value name falls back to "0", which parses to 0 and cannot raise the
                // maximum.
                object objVal = Registry.GetValue(strKeyPath, valueNames[i], "0");
                string strVal = System.Convert.ToString(objVal);
                if (strVal != null)
                {
                    // Keeps only the text before the first dot, e.g. "11.0.9600.17843" becomes
                    // "11". A string starting with a dot stays whole and then fails to parse.
                    int iPos = strVal.IndexOf('.');
                    if (iPos > 0)
                        strVal = strVal.Substring(0, iPos);

                    int res = 0;
                    if (int.TryParse(strVal, out res))
                        maxVer = Math.Max(maxVer, res);
                }
            }
            return maxVer;
        }
    }


    #region 错误值解析

    /// <summary>
    /// Status codes from 400 to 600 and INET_E codes stored as longs, each with a display name in
    /// _errorCodeDes.
    /// </summary>
    public static class HttpErrorCodes
    {
        public const long BadRequest = 400L;                      //错误请求
        public const long Unauthorized = 401L;                    //访问被拒绝
        public const long PaymentRequired = 402L;                 //需要付款
        public const long Forbidden = 403L;                       //禁止访问
        public const long NotFound = 404L;                        //找不到文件或目录
        public const long MethodNotAllowed = 405L;                //不允许使用该方法
        public const long NotAcceptable = 406L;                   //无法接受的请求
        public const long ProxyAuthenticationRequired = 407L;     //需要代理认证
        public const long RequestTimeout = 408L;                  //请求超时
        public const long Conflict = 409L;                        //冲突
        public const long Gone = 410L;                            //请求的资源永久不可用
        public const long LengthRequired = 411L;                  //请求需要使用指定的内容长度标头
        public const long PreconditionFailed = 412L;              //前提条件失败
        public const long RequestEntityTooLarge = 413L;           //请求实体过大
        public const long RequestURITooLong = 414L;               //请求-URI过大
        public const long UnsupportedMediaType = 415L;            //媒体类型不受支持
        public const long RequestedRangeNotSatisfiable = 416L;    //所请求的范围无法满足
        public const long ExpectationFailed = 417L;               //期望失败
        public const long toomanyconnections = 421L;              //连接数过多
        public const long UnprocessableEntity = 422L;             //无法处理实体
        public const long Locked = 423L;                          //已锁定
        public const long FailedDependency = 424L;                //依赖项失败
        public const long UnorderedCollection = 425L;             //集合无序
        public const long UpgradeRequired = 426L;                 //需要升级
        public const long RetryWith = 449L;                       //需要重试
        public const long UnavailableForLegalReasons = 451L;      //由于法律原因不可用
        public const long InternalServerError = 500L;             //服务器内部错误
        public const long NotImplemented = 501L;                  //未实现
        public const long BadGateway = 502L;                      //错误网关
        public const long ServiceUnavailable = 503L;              //服务不可用
        public const long GatewayTimeout = 504L;                  //网关超时
        public const long HTTPVersionNotSupported = 505L;         //HTTP版本不受支持
        public const long VariantAlsoNegotiates = 506L;           //服务器配置存在错误
        public const long InsufficientStorage = 507L;             //系统盘剩余空间不足
        public const long BandwidthLimitExceeded = 509L;          //超出带宽限制
        public const long NotExtended = 510L;                     //未扩展
        public const long UnparseableResponseHeaders = 600L;      //无法解析响应标头

        //COM错误
        public const long INET_E_INVALID_URL = unchecked((long)0x800C0002);//未指定有效的 URL。 
        public const long INET_E_NO_SESSION = unchecked((long)0x800C0003);//未打开任何指向 Internet 的连接。 
        public const long INET_E_CANNOT_CONNECT = unchecked((long)0x800C0004);//无法建立与 Internet 的连接。 
        public const long INET_E_RESOURCE_NOT_FOUND = unchecked((long)0x800C0005);//未找到服务器；DNS 错误。 
        public const long INET_E_OBJECT_NOT_FOUND = unchecked((long)0x800C0006);//未找到文件。 
        public const long INET_E_DATA_NOT_AVAILABLE = unchecked((long)0x800C0007);//无法连接到该地址的任何内容。 
        public const long INET_E_DOWNLOAD_FAILURE = unchecked((long)0x800C0008);//连接已终止。 
        public const long INET_E_AUTHENTICATION_REQUIRED = unchecked((long)0x800C0009);//服务器需要用户验证。 
        public const long INET_E_NO_VALID_MEDIA = unchecked((long)0x800C000A);//没有来自客户端应用程序的有关 Internet 媒体类型的数据，或由应用程序处理的有关 Internet 媒体类型的数据。 
        public const long INET_E_CONNECTION_TIMEOUT = unchecked((long)0x800C000B); //连接超时。 
        public const long INET_E_INVALID_REQUEST = unchecked((long)0x800C000C);//不被代理服务器（如 NT LAN Manager (NTLM) 身份验证方案）支持的操作。 
        public const long INET_E_UNKNOWN_PROTOCOL = unchecked((long)0x800C000D);//不识别该 URL 的协议。 
        public const long INET_E_SECURITY_PROBLEM = unchecked((long)0x800C000E);//安全错误阻止此操作。 
        public const long INET_E_CANNOT_LOAD_DATA = unchecked((long)0x800C000F);//无法从资源加载数据。 
        public const long INET_E_CANNOT_INSTANTIATE_OBJECT = unchecked((long)0x800C0010);//无法实例化对象。 
        public const long INET_E_REDIRECT_FAILED = unchecked((long)0x800C0014);//异步下载操作重定向失败。 
        public const long INET_E_REDIRECT_TO_DIR = unchecked((long)0x800C0015);//异步下载操作重定向到目录。 
        public const long INET_E_CANNOT_LOCK_REQUEST = unchecked((long)0x800C0016);//无法锁定请求的数据。 
        public const long INET_E_USE_EXTEND_BINDING = unchecked((long)0x800C0017);//该请求需要使用 IBindCtx 对象的扩展功能。 
        public const long INET_E_TERMINATED_BIND = unchecked((long)0x800C0018);//绑定终止。 
        public const long INET_E_INVALID_CERTIFICATE = unchecked((long)0x800C0019);//提供的 SSL 证书无效。 
        public const long INET_E_CODE_DOWNLOAD_DECLINED = unchecked((long)0x800C0100);//用户拒绝了对可执行内容（ActiveX 控件、本机代码等）的下载。 
        public const long INET_E_RESULT_DISPATCHED = unchecked((long)0x800C0200);//发送数据请求结果。 
        public const long INET_E_CANNOT_REPLACE_SFP_FILE = unchecked((long)0x800C0300);//不能在启用了“Windows 文件保护”的系统中替换操作系统文件。 
        public const long INET_E_CODE_INSTALL_BLOCKED_BY_HASH_POLICY = unchecked((long)0x800C0500);//Internet 设置的策略阻止从指定来源下载代码。 
        public const long INET_E_CODE_INSTALL_SUPPRESSED = unchecked((long)0x800C0400);//下载代码成功，但 Internet 设置中的策略禁止进行调用。 


        /// <summary>
        /// Maps every constant above to a display name. The keys are distinct, so the static
        /// initializer does not hit a duplicate-key exception.
        /// </summary>
        private static Dictionary<long, string> _errorCodeDes = new Dictionary<long, string>()
        {
            {BadRequest,"Bad Request"},
            {Unauthorized,"Unauthorized"},
            {PaymentRequired,"Payment Required"},
            {Forbidden,"Forbidden"},
            {NotFound,"Not Found"},
            {MethodNotAllowed,"Method Not Allowed"},
            {NotAcceptable,"Not Acceptable"},
            {ProxyAuthenticationRequired,"Proxy Authentication Required"},
            {RequestTimeout,"Request Timeout" },
            {Conflict,"Conflict"},
            {Gone,"Gone"},
            {LengthRequired,"Length Required"},
            {PreconditionFailed,"Precondition Failed"},
            {RequestEntityTooLarge,"Request Entity Too Large"},
            {RequestURITooLong,"Request-URI Too Long"},
            {UnsupportedMediaType,"Unsupported Media Type"},
            {RequestedRangeNotSatisfiable,"Requested Range Not Satisfiable"},
            {ExpectationFailed,"Expectation Failed"},		
            {toomanyconnections,"too many connections"},
            {UnprocessableEntity,"Unprocessable Entity"},
            {Locked,"Locked"},	
            {FailedDependency,"Failed Dependency"},
            {UnorderedCollection,"Unordered Collection"},
            {UpgradeRequired,"Upgrade Required"},
            {RetryWith,"Retry With"},
            {UnavailableForLegalReasons,"Unavailable For Legal Reasons"},
            {InternalServerError,"Internal Server Error"},
            {NotImplemented,"Not Implemented"},
            {BadGateway,"Bad Gateway"},
            {ServiceUnavailable,"Service Unavailable"},
            {GatewayTimeout,"Gateway Timeout"},
            {HTTPVersionNotSupported,"HTTP Version Not Supported"},
            {VariantAlsoNegotiates,"Variant Also Negotiates"},
            {InsufficientStorage,"Insufficient Storage"},
            {BandwidthLimitExceeded,"Bandwidth Limit Exceeded"},
            {NotExtended,"Not Extended"},
            {UnparseableResponseHeaders,"Unparseable Response Headers" },
            {INET_E_INVALID_URL ,"INET_E_INVALID_URL"},
            {INET_E_NO_SESSION ,"INET_E_NO_SESSION "},
            {INET_E_CANNOT_CONNECT ,"INET_E_CANNOT_CONNECT "},
            {INET_E_RESOURCE_NOT_FOUND ,"INET_E_RESOURCE_NOT_FOUND "},
            {INET_E_OBJECT_NOT_FOUND ,"INET_E_OBJECT_NOT_FOUND "},
            {INET_E_DATA_NOT_AVAILABLE ,"INET_E_DATA_NOT_AVAILABLE "},
            {INET_E_DOWNLOAD_FAILURE ,"INET_E_DOWNLOAD_FAILURE "},
            {INET_E_AUTHENTICATION_REQUIRED ,"INET_E_AUTHENTICATION_REQUIRED"},
            {INET_E_NO_VALID_MEDIA ,"INET_E_NO_VALID_MEDIA "},
            {INET_E_CONNECTION_TIMEOUT ,"INET_E_CONNECTION_TIMEOUT "},
            {INET_E_INVALID_REQUEST ,"INET_E_INVALID_REQUEST"},
            {INET_E_UNKNOWN_PROTOCOL ,"INET_E_UNKNOWN_PROTOCOL "},
            {INET_E_SECURITY_PROBLEM ,"INET_E_SECURITY_PROBLEM "},
            {INET_E_CANNOT_LOAD_DATA ,"INET_E_CANNOT_LOAD_DATA "},
            {INET_E_CANNOT_INSTANTIATE_OBJECT ,"INET_E_CANNOT_INSTANTIATE_OBJECT"},
            {INET_E_REDIRECT_FAILED ,"INET_E_REDIRECT_FAILED"},
            {INET_E_REDIRECT_TO_DIR ,"INET_E_REDIRECT_TO_DIR"},
            {INET_E_CANNOT_LOCK_REQUEST ,"INET_E_CANNOT_LOCK_REQUEST"},
            {INET_E_USE_EXTEND_BINDING ,"INET_E_USE_EXTEND_BINDING "},
            {INET_E_TERMINATED_BIND ,"INET_E_TERMINATED_BIND"},
            {INET_E_INVALID_CERTIFICATE ,"INET_E_INVALID_CERTIFICATE"},
            {INET_E_CODE_DOWNLOAD_DECLINED ,"INET_E_CODE_DOWNLOAD_DECLINED "},
            {INET_E_RESULT_DISPATCHED ,"INET_E_RESULT_DISPATCHED"},
            {INET_E_CANNOT_REPLACE_SFP_FILE ,"INET_E_CANNOT_REPLACE_SFP_FILE"},
            {INET_E_CODE_INSTALL_BLOCKED_BY_HASH_POLICY ,"INET_E_CODE_INSTALL_BLOCKED_BY_HASH_POLICY"},
            {INET_E_CODE_INSTALL_SUPPRESSED ,"INET_E_CODE_INSTALL_SUPPRESSED"}		
        };

        /// <summary>
        /// True only for codes listed in the table. Any other status, such as 200, returns false.
        /// </summary>
        public static bool IsErrorCode(long code)
        {
            return _errorCodeDes.ContainsKey(code);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unlisted code, so check with IsErrorCode first.
        /// </summary>
        public static string GetErrorDes(long code)
        {
            return _errorCodeDes[code];
        }
    }

    #endregion
}
