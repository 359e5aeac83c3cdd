/*
 * Shows the signed-in user's profile. The centre panel paints the cached photo, then the name and
 * phone number from AppHelper. The bottom panel holds a sign-out button and a tip with a link. The
 * link opens the personal-info web page through AsyncManager. Sign-out raises CommandExcute with
 * CMD_Logout and then closes the host form. Each resize of the bottom panel recomputes its layout,
 * and the Disposed handler releases the photo and both fonts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALRITIA.Common;
using System.IO;
using RALRITIA.Async;
using System.Diagnostics;
using RALRITIA.Connection;

namespace RALRITIA.UI.Window
{
    public class UserInfoUserControl : UserControl
    {
        /// <summary>
        /// Loaded lazily by UserPhoto and released in the Disposed handler.
        /// </summary>
        private Bitmap _userPhoto;

        private IContainer components;
        private Label labTip;
        private Panel pnlBottom;
        private Button btnLogout;
        private LinkLabel lnkNB;
        private Panel pnlCenter;

        public UserInfoUserControl()
        {
            // Creates the controls that the next lines fill with resource strings.
            InitializeComponent();
            btnLogout.Text = RALRITIA.UI.Properties.Resources.userinfo_logout;
            labTip.Text = RALRITIA.UI.Properties.Resources.userinfo_modify_tip;

            lnkNB.Text = RALRITIA.UI.Properties.Resources.web_page;

            // This handler frees the photo and fonts. The Dispose override only releases
            // components.
            this.Disposed +=new EventHandler(UserInfoUserControl_Disposed);
            // Applies the centred layout now rather than waiting for the first resize.
            pnlBottom_SizeChanged(pnlBottom, EventArgs.Empty);
        }

        /// <summary>
        /// Created per instance, used only by pnlCenter_Paint, and disposed in the Disposed
        /// handler.
        /// </summary>
        Font _nameFont = new Font("微软雅黑", 13.5F);
        Font _phoneFont = new Font("微软雅黑", 11F);

        /// <summary>
        /// In this code it is raised only by btnLogout_Click, through OnCommandExcute.
        /// </summary>
        public event EventHandler<CommandEventArgs> CommandExcute;

        private Bitmap UserPhoto
        {
            get
            {
                // In the designer no user file is read and nothing is drawn.
                if (DesignMode)
                {
                    return null;
                }
                // The photo is loaded once and cached. A failed load leaves it null, so each paint
                // tries the file again.
                if (_userPhoto == null && File.Exists(UserHelper.UserPhotoFileName))
                {
                    try
                    {
                        // Image.FromFile keeps the file open for as long as the bitmap lives,
                        // which lasts until the control is disposed.
                        _userPhoto = (Bitmap)Image.FromFile(UserHelper.UserPhotoFileName);
                    }
                    catch { }
                }
                return _userPhoto;
            }
        }

        void UserInfoUserControl_Disposed(object sender, EventArgs e)
        {
            // This control owns the photo and both fonts. Clearing the event drops references to
            // subscribers.
            if (_userPhoto != null)
            {
                _userPhoto.Dispose();
                _userPhoto = null;
            }
            _nameFont.Dispose();
            _phoneFont.Dispose();
            CommandExcute = null;
        }

        private void pnlBottom_SizeChanged(object sender, EventArgs e)
        {
            // The button is centred, and the tip and link are centred together at the bottom, with
            // the link right after the tip. Example: width 438 and button width 85 give x 176.
            btnLogout.Location = new Point((pnlBottom.Width - btnLogout.Width) / 2, btnLogout.Margin.Top + pnlBottom.Padding.Top);
            // Example: panel 438 by 71, padding 3, tip 125 by 12 with margin 3, link width 41 with
            // margin 3 give x (438-125-3-3-41)/2 = 133 and y 71-3-3-12 = 53.
            labTip.Location = new Point((pnlBottom.Width - labTip.Width - labTip.Margin.Right - lnkNB.Margin.Left - lnkNB.Width) / 2 , pnlBottom.Height - pnlBottom.Padding.Bottom - labTip.Margin.Bottom - labTip.Height);
            lnkNB.Location = new Point(labTip.Right, labTip.Top);
        }

        private void lnkNB_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Ignores clicks while an earlier StartUserBase run is still in progress.
            if (AsyncManager.Instance.IsRunning(StartUserBase))
            {
                return;
            }
            // The link fetch and the browser launch happen inside StartUserBase, which
            // AsyncManager runs, not inside this click handler.
            AsyncManager.Instance.BeginInvoke(StartUserBase);
        }

        private void StartUserBase(AsyncContext context)
        {
            // Requests an auto-login link to the personal-info page. A blank result opens nothing.
            string link = NBSessionContext.GetWebURLAutoLogin(NBSessionContext.URLType.PersonInfo);
            if (!StringHelper.IsNullOrWhiteSpace(link))
            {
                Process.Start(link);
            }
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            // Raised before closing so handlers run while the form is still open.
            OnCommandExcute(CommandNames.CMD_Logout);
            // Closes whichever form hosts this control, after the sign-out handlers have run.
            FindForm().Close();
        }

        private void pnlCenter_Paint(object sender, PaintEventArgs e)
        {
            if (DesignMode)
            {
                return;
            }
            // Centres a 160-pixel block vertically, clamped to 10..40. Height 303 gives 71,
            // clamped to 40. Height 150 gives -5, clamped to 10.
            int top = ((pnlCenter.Height - 160) / 2);
            top = Math.Max(10, Math.Min(40, top));
            Bitmap bmp = UserPhoto;
            if (bmp != null)
            {
                // Scales the whole photo into a 100 by 100 square without keeping its aspect
                // ratio. A panel width of 438 gives x 169.
                e.Graphics.DrawImage(bmp, new RectangleF((pnlCenter.Width - 100) / 2, top, 100F, 100F), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
            }
            // Adds the 100-pixel photo plus a 20-pixel gap. The name keeps this position even
            // without a photo.
            top += 120;
            string strTrueName = AppHelper.AppInfo.UserInfo.User.trueName;
            // A single space keeps a measurable line height, so the phone line keeps its spacing.
            strTrueName = string.IsNullOrEmpty(strTrueName) ? " " : strTrueName;
            // The name is centred by its measured width in the larger font.
            SizeF sz = e.Graphics.MeasureString(strTrueName, _nameFont);
            e.Graphics.DrawString(strTrueName, _nameFont, Brushes.Black, (pnlCenter.Width - sz.Width) / 2, top);
            // The phone line starts 5 pixels below the name's measured height.
            top += (int)sz.Height + 5;
            string strUserTel = AppHelper.AppInfo.UserInfo.User.userTel;
            strUserTel = string.IsNullOrEmpty(strUserTel) ? " " : strUserTel;
            sz = e.Graphics.MeasureString(strUserTel, _phoneFont);
            // Drawn in the smaller font and in grey, centred the same way as the name.
            e.Graphics.DrawString(strUserTel, _phoneFont, Brushes.Gray, (pnlCenter.Width - sz.Width) / 2, top);
        }

        private void OnCommandExcute(string command)
        {
            // Handler failures are logged, not thrown, so sign-out still closes the form.
            try
            {
                if (CommandExcute != null)
                {
                    CommandExcute(this, new CommandEventArgs(command));
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(string.Format("触发命令执行事件失败，命令：{0}", command), ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pnlBottom is docked to the bottom at height 71, and pnlCenter fills the rest inside the
        /// 10-pixel padding. pnlBottom_SizeChanged overwrites the positions given here for the
        /// bottom controls.
        /// </summary>
        private void InitializeComponent()
        {
            labTip = new Label();
            lnkNB = new LinkLabel();
            pnlBottom = new Panel();
            btnLogout = new Button();
            pnlCenter = new Panel();
            pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // labTip
            // 
            labTip.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            labTip.AutoSize = true;
            labTip.ForeColor = Color.Gray;
            labTip.Location = new Point(120, 53);
            labTip.Margin = new Padding(3);
            labTip.Name = "labTip";
            labTip.Size = new Size(125, 12);
            labTip.TabIndex = 2;
            labTip.Text = "个人信息修改，请访问";
            labTip.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lnkNB
            // 
            lnkNB.ActiveLinkColor = Color.FromArgb(244, 32, 122);
            lnkNB.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lnkNB.AutoSize = true;
            lnkNB.LinkColor = Color.FromArgb(244, 32, 122);
            lnkNB.Location = new Point(247, 53);
            lnkNB.Margin = new Padding(3);
            lnkNB.Name = "lnkNB";
            lnkNB.Size = new Size(41, 12);
            lnkNB.TabIndex = 1;
            lnkNB.TabStop = true;
            lnkNB.Text = "网页端";
            lnkNB.TextAlign = ContentAlignment.MiddleCenter;
            lnkNB.VisitedLinkColor = Color.FromArgb(244, 32, 122);
            lnkNB.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkNB_LinkClicked);
            // 
            // pnlBottom
            // 
            pnlBottom.Controls.Add(lnkNB);
            pnlBottom.Controls.Add(btnLogout);
            pnlBottom.Controls.Add(labTip);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(10, 313);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Padding = new Padding(3);
            pnlBottom.Size = new Size(438, 71);
            pnlBottom.TabIndex = 1;
            pnlBottom.SizeChanged += new EventHandler(pnlBottom_SizeChanged);
            // 
            // btnLogout
            // 
            btnLogout.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnLogout.Location = new Point(157, 6);
            btnLogout.Name = "btnLogout";
            btnLogout.Size = new Size(85, 30);
            btnLogout.TabIndex = 0;
            btnLogout.Text = "退出登录";
            btnLogout.UseVisualStyleBackColor = true;
            btnLogout.Click += new EventHandler(btnLogout_Click);
            // 
            // pnlCenter
            // 
            pnlCenter.Dock = DockStyle.Fill;
            pnlCenter.Location = new Point(10, 10);
            pnlCenter.Name = "pnlCenter";
            pnlCenter.Size = new Size(438, 303);
            pnlCenter.TabIndex = 0;
            pnlCenter.Paint += new PaintEventHandler(pnlCenter_Paint);
            // 
            // UserInfoUserControl
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(pnlCenter);
            this.Controls.Add(pnlBottom);
            this.Name = "UserInfoUserControl";
            this.Padding = new Padding(10);
            this.Size = new Size(458, 394);
            pnlBottom.ResumeLayout(false);
            pnlBottom.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
