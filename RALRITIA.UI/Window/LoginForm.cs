/*
 * Hosts an embedded browser on the login page and polls its cookies until access and refresh
 * tokens appear, then stores them in the session and app info and closes the form with
 * DialogResult OK. The constructor builds the controls, InitControl adds the browser and wires its
 * load-error and document-completed events, and WaitLogin starts the 500 ms timer whose tick runs
 * CheckLoginState. _loadBeginTime and _loadEnd are shared by the tick, the browser events and both
 * reload paths: if the page has not reached its final host within 5 seconds, the top strip with
 * reload and help links appears. Load errors swap the browser for an error panel with its own
 * reload button.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using RALRITIA.Common;
using RALRITIA.Connection;


namespace RALRITIA.UI.Window
{
    public partial class LoginForm : ToolFormBase
    {
        public Uri LoginUri { get; private set; }

        public INEWebBrowserHost WebBrowserHost { get; private set; }

        public bool LoginSuccess { get; private set; }

        /// <summary>
        /// Set only when a completed document's URL contains the expected login host; while false,
        /// the tick may show the top strip.
        /// </summary>
        private bool _loadEnd;
        /// <summary>
        /// Start of the current load attempt; reset in InitControl and by each reload so the
        /// 5-second wait restarts.
        /// </summary>
        private DateTime _loadBeginTime = DateTime.Now;

        public LoginForm()
        {
            this.InitializeComponent();
            this.InitControl();
            // The tick reads WebBrowserHost outside any try block, so InitControl must finish
            // before the timer starts.
            this.WaitLogin();
        }

        private void InitControl()
        {
            this.pnlMain.SuspendLayout();

            this.Text = string.Format("{0}-{1}", RALRITIA.UI.Properties.Resources.main_menu_name, RALRITIA.UI.Properties.Resources.login);

            this.BackColor = Color.White;

            this.LoginUri = new Uri(NBSessionContext.GetWebURL(NBSessionContext.URLType.yunnetqf_login));

            this.WebBrowserHost = WebBrowserFactory.Create();

            this.WebBrowserHost.WebBrowser.Dock = DockStyle.Fill;
            this.WebBrowserHost.WebBrowser.Name = "webBrowser_login";
            this.WebBrowserHost.WebBrowser.TabIndex = 0;
            this.WebBrowserHost.LoadError += new EventHandler<WebBrowserLoadErrorEventArgs>(this.OnWebBrowserLoadError);
            this.WebBrowserHost.DocumentCompleted += new EventHandler<DocumentCompletedEventArgs>(this.OnWebBrowserDocumentCompleted);
            this.pnlMain.Controls.Add(this.WebBrowserHost.WebBrowser);

            // Setting Cookie to null is the same step the reload link and the failed-login path
            // use before a fresh attempt.
            this.WebBrowserHost.Url = this.LoginUri.ToString();
            this.WebBrowserHost.Cookie = null;
            // Registering the browser in components makes Dispose release it together with the
            // form.
            this.components = this.components ?? new System.ComponentModel.Container();
            this.components.Add(this.WebBrowserHost.WebBrowser);

            // Moves the registration strip to the top of the z-order so the browser added above
            // does not cover it.
            this.pnlBottom.BringToFront();



            this.btnReload.Text = Properties.Resources.reload;
            // Centres the button in its strip: (300 - 95) / 2 = 102 and (30 - 23) / 2 = 3.
            this.btnReload.Location = new Point((this.pnlErrorBottom.Width - this.btnReload.Width) / 2, (this.pnlErrorBottom.Height - this.btnReload.Height) / 2);

            // Right-aligns the help link: with no padding and a 3-pixel right margin, 300 - 0 - 3
            // - 53 = 244, and (30 - 12) / 2 = 9 vertically.
            this.lnkErrorHelp.Location = new Point(
                this.pnlErrorBottom.Right - this.pnlErrorBottom.Padding.Right - this.lnkErrorHelp.Margin.Right - this.lnkErrorHelp.Width,
                 (this.pnlErrorBottom.Height - this.lnkErrorHelp.Height) / 2
                );

            // Centres the error panel in the main panel: (412 - 300) / 2 = 56, (650 - 308) / 2 =
            // 171.
            this.pnlError.Location = new Point(
                (this.pnlMain.Width - this.pnlError.Width) / 2,
                (this.pnlMain.Height - this.pnlError.Height) / 2
                );
            this.pnlError.Visible = false;



            this.pnlMain.ResumeLayout();

            this.CreateHandle();

            this.pnlTop.Visible = false;

            this._loadBeginTime = DateTime.Now;
            this._loadEnd = false;
        }


        private void WaitLogin() {
            this.timerWaitLogin.Start();
        }

        /// <summary>
        /// Returns true only when both tokens are non-blank and login-confirm is absent or not "1";
        /// on false both outputs stay empty. Any exception, including one from a disposed browser,
        /// is logged and treated as not logged in.
        /// </summary>
        private bool ReadToken(out string currentToken, out string refreshToken)
        {
            currentToken = string.Empty;
            refreshToken = string.Empty;

            try
            {
                var cookie = this.WebBrowserHost.Cookie;
                if (
                    cookie != null
                    && cookie.ContainsKey("access-token")
                    && !StringHelper.IsNullOrWhiteSpace(cookie["access-token"].ToString())
                    && cookie.ContainsKey("refresh-token")
                    && !StringHelper.IsNullOrWhiteSpace(cookie["refresh-token"].ToString())
                    &&
                    (
                        !cookie.ContainsKey("login-confirm")
                        || (cookie["login-confirm"].ToString() != @"1")
                    )
                )
                {
                    currentToken = cookie["access-token"].ToString();
                    refreshToken = cookie["refresh-token"].ToString();

                    return true;
                }
            }
            catch (System.ObjectDisposedException ex)
            {
                Logger.Default.InfoFormat("Read cookie failed.{0}", ex);
            }
            catch (Exception ex)
            {
                Logger.Default.InfoFormat("Read cookie failed.{0}", ex);
            }

            return false;
        }

        /// <summary>
        /// Tokens go into NBSessionContext before GetUser is called, so the user query runs with
        /// the new tokens. On any failure the session tokens are blanked, the cookie cleared and
        /// the page reloaded, each cleanup in its own try so one failing step does not skip the
        /// next.
        /// </summary>
        private bool CheckLoginState()
        {
            try
            {
                string currentToken;
                string refreshToken;
                if (!ReadToken(out currentToken, out refreshToken))
                {
                    return false;
                }

                Logger.Default.Info(@"Current token received.");
                Logger.Default.Info(@"Refresh token received.");

                NBSessionContext.SetToken(currentToken, refreshToken);

                AppHelper.AppInfo.UserInfo.User = AppHelper.Session.GetUser().user;
                AppHelper.AppInfo.UserInfo.CurrentToken = currentToken;
                AppHelper.AppInfo.UserInfo.RefreshToken = refreshToken;

                AppHelper.SaveAppInfo();

                return true;

            }
            catch (Exception ex)
            {
                NBSessionContext.SetToken(string.Empty, string.Empty);

                Logger.Default.Error("登录失败", ex);
                try
                {
                    this.WebBrowserHost.Cookie = null;
                }
                catch (Exception cce) {
                    Logger.Default.Error("清空Cookie失败", cce);
                }

                try
                {
                    this.WebBrowserHost.Reload();
                }
                catch (Exception re)
                {
                    Logger.Default.Error("重新加载登录页失败", re);
                }
            }


            return false;
        }

        /// <summary>
        /// Once LoginSuccess is true the timer stops; setting DialogResult to OK ends a modal
        /// ShowDialog. With a 500 ms interval, a page still not finished shows the top strip on
        /// about the tenth tick after the load began.
        /// </summary>
        private void timerWaitLogin_Tick(object sender, EventArgs e)
        {
            if (this.LoginSuccess)
            {
                this.timerWaitLogin.Stop();
                return;
            }

            this.LoginSuccess = CheckLoginState();

            if (this.LoginSuccess)
            {
                this.timerWaitLogin.Stop();

                this.DialogResult = DialogResult.OK;

                return;
            }

            if (!this._loadEnd)
            {
                if ((DateTime.Now - this._loadBeginTime).TotalSeconds >= 5 && this.WebBrowserHost.WebBrowser.Visible && !this.pnlTop.Visible)
                {
                    this.pnlTop.Visible = true;
                }
            }
        }

        private void OnWebBrowserDocumentCompleted(object sender, DocumentCompletedEventArgs e)
        {
            // The cast assumes the host raises IE-style arguments; any other event type would
            // throw here.
            var args = ((IEDocumentCompletedEventArgs)e).Args as WebBrowserDocumentCompletedEventArgs;
            Logger.Default.InfoFormat("加载：{0}", args.Url);
            // Any completed document hides the error panel, but only a URL containing the login
            // host marks the load as finished.
            this.pnlError.Visible = false;
            this.WebBrowserHost.WebBrowser.Visible = true;

            if (args.Url != null && args.Url.ToString().ToLower().Contains("passport.netease.com"))
            {
                this._loadEnd = true;
                this.pnlTop.Visible = false;
                Logger.Default.InfoFormat("加载完成");
            }
        }

        /// <summary>
        /// Undoes the loading state that btnReload_Click sets, re-enabling and relabelling the
        /// button, and hides the browser so the error text is visible.
        /// </summary>
        private void OnWebBrowserLoadError(object sender, WebBrowserLoadErrorEventArgs e)
        {
            string errorMsg = string.Format("错误代码：{0}\r\n错误信息：{1}\r\n链接地址：{2}", e.ErrorCode, e.ErrorText, e.ErrorUrl);
            Logger.Default.Info(errorMsg);
            this.txtError.Text = errorMsg;
            this.pnlError.Visible = true;
            this.btnReload.Enabled = true;
            this.btnReload.Text = Properties.Resources.reload;
            this.WebBrowserHost.WebBrowser.Visible = false;
            this.pnlTop.Visible = false;
         }

        /// <summary>
        /// Unlike the top-strip reload link, this keeps the current cookie and only reloads the
        /// page and restarts the timing.
        /// </summary>
        private void btnReload_Click(object sender, EventArgs e)
        {
            Logger.Default.Info("重新加载");
            this.btnReload.Enabled = false;
            this.btnReload.Text = Properties.Resources.loadding;
            this.WebBrowserHost.Reload();
            this.pnlTop.Visible = false;
            this._loadBeginTime = DateTime.Now;
            this._loadEnd = false;
        }

        private void lnkRegNow_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var url = NBSessionContext.GetWebURLAutoLogin(NBSessionContext.URLType.yunnetqf_register);

            // The register page opens only when a non-blank URL comes back.
            if (!StringHelper.IsNullOrWhiteSpace(url))
            {
                Process.Start(url);
            }
        }

        private void lnkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
                        Process.Start("https://shimo.im/docs/tM2VNwEKHMs2tMZ6/");
        }

        private void lnkReload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Logger.Default.Info("清空Cookie");
                // Cookie clearing failure is logged but does not stop the reload below.
                this.WebBrowserHost.Cookie = null;
            }
            catch (Exception cce)
            {
                Logger.Default.Error("清空Cookie失败", cce);
            }
            Logger.Default.Info("重新加载");
            this.WebBrowserHost.Reload();
            this.pnlTop.Visible = false;
            this._loadBeginTime = DateTime.Now;
            this._loadEnd = false;
        }
    }
}
