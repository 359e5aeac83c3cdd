/*
 * Provides the login, logout and user-info commands. Each one first reads
 * SessionManager.Instance.IsLogin, then either acts on the session or only reports the current
 * state through ACadHelper.WriteInfoMessage. The user-info dialog hands any command it raises back
 * to the editor through ACadHelper.ExcuteCommand.
 */
using RALRITIA.UI;
using RALRITIA.UI.Window;
using System.Windows.Forms;

namespace DormeLix
{
    public class UserInfoCommands : CommandsBase
    {
        /// <summary>
        /// Calls Login only when not yet logged in. Reports one of three results: already logged
        /// in, success, or failure.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute(CommandNames.CMD_Login)]
        public void Login()
        {
            if (!SessionManager.Instance.IsLogin)
            {
                // A false result leaves the session logged out and reports not_login. The login is
                // not retried.
                bool loginResult = SessionManager.Instance.Login();
                if (!loginResult)
                {
                    ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.not_login);
                    return;
                }
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.login_success);
                return;
            }
            ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.has_logged);
            return;
        }
        /// <summary>
        /// Logs out only an active session; otherwise it just reports that the user is already
        /// logged out.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute(CommandNames.CMD_Logout)]
        public void Logout()
        {
            if (SessionManager.Instance.IsLogin)
            {
                // The message is written after Logout returns, so it follows whatever the logout
                // call does to the session first.
                SessionManager.Instance.Logout();
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.logout_success);
                return;
            }
            ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.logged_out);
            return;
        }

        /// <summary>
        /// 用户信息：未登录时提示登录；窗体的注销按钮经CommandExcute执行注销命令
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute(CommandNames.CMD_UserInfo)]
        public void UserInfo()
        {
            if (!SessionManager.Instance.IsLogin)
            {
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.please_login_first);
                return;
            }
            using (UserInfoForm form = new UserInfoForm())
            {
                // The handler is attached before ShowDialog, so commands raised while the modal
                // form is open reach ACadHelper. The using block disposes the form once the dialog
                // closes.
                form.CommandExcute += UserInfoForm_CommandExcute;
                form.ShowDialog();
            }
        }

        private void UserInfoForm_CommandExcute(object sender, CommandEventArgs e)
        {
            // e.Command is passed on unchanged.
            ACadHelper.ExcuteCommand(e.Command);
        }
    }
}
