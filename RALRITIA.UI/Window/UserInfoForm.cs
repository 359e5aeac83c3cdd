/*
 * Hosts a user-info control and relays each command it raises as this form's own CommandExcute
 * event, while two buttons switch between the base-info and account-info panels. Disposing the
 * form unsubscribes from the control and drops all outside subscribers.
 */
using System;
using System.Windows.Forms;

namespace RALRITIA.UI.Window
{
    public partial class UserInfoForm : ToolFormBase
    {
        
        public event EventHandler<CommandEventArgs> CommandExcute;

        public UserInfoForm() : base()
        {
            InitializeComponent();
            this.Text = string.Format("{0}-{1}", RALRITIA.UI.Properties.Resources.main_menu_name, RALRITIA.UI.Properties.Resources.user_info);

            this.userInfoUserControl.CommandExcute += UserInfoUserControl_CommandExcute;

            this.Disposed += UserInfoForm_Disposed;
        }

        private void UserInfoUserControl_CommandExcute(object sender, CommandEventArgs e)
        {
            this.OnCommandExcute(e.Command);
        }

        private void UserInfoForm_Disposed(object sender, EventArgs e)
        {
            this.userInfoUserControl.CommandExcute -= UserInfoUserControl_CommandExcute;
            // Assigning null inside the class clears every subscriber, so the disposed form keeps
            // no handlers alive.
            this.CommandExcute = null;
        }

        private void btnBaseInfo_Click(object sender, EventArgs e)
        {
            this.baseInfoUserControl.Visible = true;
            this.accountInfoUserControl.Visible = false;
            // Both panels dock to fill the same container, so BringToFront decides which one is on
            // top.
            this.baseInfoUserControl.BringToFront();
        }

        private void btnAccountInfo_Click(object sender, EventArgs e)
        {
            this.baseInfoUserControl.Visible = false;
            this.accountInfoUserControl.Visible = true;
            this.accountInfoUserControl.BringToFront();
        }

        private void OnCommandExcute(string command)
        {
            try
            {
                // A throwing subscriber is logged rather than passed back to the control, and
                // subscribers after it in the invocation list are not called.
                CommandExcute?.Invoke(this, new CommandEventArgs(command));

            }
            catch(Exception ex)
            {
                RALRITIA.Common.Logger.Default.Error($"触发命令执行事件失败，命令：{command}", ex);
            }
        }
    }

    public class CommandEventArgs:EventArgs
    {
        public string Command { get; private set; }

        public CommandEventArgs(string command)
        {
            this.Command = command;
        }
    }
}
