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
        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute(CommandNames.Login)]
        public void Login()
        {
            if (!SessionManager.Instance.IsLogin)
            {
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
        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute(CommandNames.Logout)]
        public void Logout()
        {
            if (SessionManager.Instance.IsLogin)
            {
                SessionManager.Instance.Logout();
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.logout_success);
                return;
            }
            ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.logged_out);
            return;
        }

        private void UserInfoForm_CommandExcute(object sender, CommandEventArgs e)
        {
            ACadHelper.ExcuteCommand(e.Command);
        }
    }
}
