/*
 * Shows the signed-in user's phone number and adjusts the grid for the mail row once the control
 * loads at runtime. The Load handler copies the phone from the shared session data, hides the mail
 * value label and moves the set-mail link into the cell that label held.
 */
using System;
using System.Windows.Forms;

namespace RALRITIA.UI.Window
{
    public partial class AccountInfoUserControl : UserControl
    {
        #region Public 公开的方法和属性（包含构造函数、析构函数及服务方法）

        public AccountInfoUserControl()
        {
            InitializeComponent();
        }

        #endregion Public 公开的方法和属性（包含构造函数、析构函数及服务方法）

        #region Private 非公开的方法和属性（所有非公开的不属于前类别的自定义私有方法都放置在这里）

        private void lbkModifyPwd_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void lnkNB_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void lnkModifyPhone_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void AccountInfoUserControl_Load(object sender, EventArgs e)
        {
            // While the control is hosted in the Windows Forms designer the handler stops here, so
            // only a running application reads the session data below.
            if (this.DesignMode)
            {
                return;
            }

            this.txtPhone.Text = AppHelper.AppInfo.UserInfo.User.userTel;
            this.txtPwdMail.Text = string.Empty;
            this.txtPwdMail.Visible = false;
            // The link moves from column 2 to column 1 of row 1, the cell txtPwdMail used, so it
            // sits right after the mail caption instead of leaving a gap.
            this.tblMain.SetCellPosition(this.lnkSetPwdMail, new TableLayoutPanelCellPosition(1, 1));
        }

        #endregion Private 非公开的方法和属性（所有非公开的不属于前类别的自定义私有方法都放置在这里）
    }
}
