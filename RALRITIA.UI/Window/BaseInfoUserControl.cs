/*
 * Shows the signed-in user's name, opens the platform's personal user center through an auto-login
 * URL, and logs the user out. InitializeComponent builds a labelled three-row table at the top, a
 * tip with a link in the middle, and a logout button at the bottom. Load fills in the name at
 * runtime. The link starts StartUserBase through AsyncManager, which fetches the URL and opens it.
 * Logout ends the session first and then closes the form that hosts the control.
 */
using RALRITIA.Async;
using RALRITIA.Common;
using RALRITIA.Connection;
using RALRITIA.UI.Properties;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace RALRITIA.UI.Window {
    /// <summary>
    /// 用户基本信息管理
    /// </summary>
    public class BaseInfoUserControl : UserControl {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tblTop;
        private Label labName;
        private Label labProfession;
        private Label labQc;
        private Label labTip;
        private Panel pnlCenter;
        private Panel pnlBottom;
        private Button btnLogout;
        private LinkLabel lnkNB;
        private Label txtQc;
        private Label txtProfession;
        private Label txtName;

        public BaseInfoUserControl() {
            InitializeComponent();
        }

        #region 界面事务
        /// <summary>
        /// With the designed 415×46 panel and 85×30 button, this places the button at (165, 8).
        /// </summary>
        private void pnlBottom_SizeChanged(object sender, EventArgs e) {
            if (this.DesignMode) {
                return;
            }
            // Integer-divided offsets keep the logout button centered in the bottom panel on every
            // resize.
            btnLogout.Location = new System.Drawing.Point((pnlBottom.Width - btnLogout.Width) / 2, (pnlBottom.Height - btnLogout.Height) / 2);
        }

        private void lnkNB_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // A click while the previous launch is still running is ignored, so repeated clicks
            // start only one.
            if (AsyncManager.Instance.IsRunning(this.StartUserBase)) {
                return;
            }
            AsyncManager.Instance.BeginInvoke(this.StartUserBase);
        }

        /// <summary>
        /// Asks NBSessionContext for the auto-login URL of the personal user center type, then
        /// passes it to Process.Start.
        /// </summary>
        private void StartUserBase(AsyncContext context) {
            string url = NBSessionContext.GetWebURLAutoLogin(NBSessionContext.URLType.平台个人用户中心);
            // An empty or whitespace URL opens nothing.
            if (!url.IsNullOrWhiteSpace()) {
                Process.Start(url);
            }
        }

        private void btnLogout_Click(object sender, EventArgs e) {
            //注销本地的成功登录的账户信息，从而实现退出登录
            SessionManager.Instance.Logout();
            // The session is logged out before the host form closes.
            this.FindForm().Close();
        }
        #endregion

        private void BaseInfoUserControl_Load(object sender, EventArgs e) {
            // Skipped in the designer, so design time never reads the signed-in user.
            if (this.DesignMode) {
                return;
            }
            // Replaces designer sample text at load; profession and qualification are left blank.
            txtName.Text = AppHelper.AppInfo.UserInfo.User.trueName;
            txtProfession.Text = string.Empty;
            txtQc.Text = string.Empty;
        }

        /// <summary>
        /// The designer container is disposed only on an explicit dispose, never from the finalizer
        /// path.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while children are added. pnlCenter is added first so that, under
        /// WinForms docking order, it fills only the space left after pnlBottom and tblTop dock.
        /// </summary>
        private void InitializeComponent() {
            this.tblTop = new TableLayoutPanel();
            this.txtQc = new Label();
            this.txtProfession = new Label();
            this.txtName = new Label();
            this.labName = new Label();
            this.labProfession = new Label();
            this.labQc = new Label();
            this.labTip = new Label();
            this.pnlCenter = new Panel();
            this.lnkNB = new LinkLabel();
            this.pnlBottom = new Panel();
            this.btnLogout = new Button();
            this.tblTop.SuspendLayout();
            this.pnlCenter.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // tblTop
            // 
            this.tblTop.ColumnCount = 3;
            this.tblTop.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 75F));
            this.tblTop.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180F));
            this.tblTop.ColumnStyles.Add(new ColumnStyle());
            this.tblTop.Controls.Add(this.txtQc, 1, 2);
            this.tblTop.Controls.Add(this.txtProfession, 1, 1);
            this.tblTop.Controls.Add(this.txtName, 1, 0);
            this.tblTop.Controls.Add(this.labName, 0, 0);
            this.tblTop.Controls.Add(this.labProfession, 0, 1);
            this.tblTop.Controls.Add(this.labQc, 0, 2);
            this.tblTop.Dock = DockStyle.Top;
            this.tblTop.Location = new Point(10, 10);
            this.tblTop.Margin = new Padding(10);
            this.tblTop.Name = "tblTop";
            this.tblTop.RowCount = 4;
            this.tblTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tblTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tblTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tblTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tblTop.Size = new Size(415, 96);
            this.tblTop.TabIndex = 0;
            // 
            // txtQc
            // 
            this.txtQc.BorderStyle = BorderStyle.FixedSingle;
            this.txtQc.Dock = DockStyle.Fill;
            this.txtQc.FlatStyle = FlatStyle.Flat;
            this.txtQc.Location = new Point(78, 63);
            this.txtQc.Margin = new Padding(3);
            this.txtQc.Name = "txtQc";
            this.txtQc.Size = new Size(174, 24);
            this.txtQc.TabIndex = 5;
            this.txtQc.Text = "一级注册结构工程师";
            this.txtQc.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtProfession
            // 
            this.txtProfession.BorderStyle = BorderStyle.FixedSingle;
            this.txtProfession.Dock = DockStyle.Fill;
            this.txtProfession.FlatStyle = FlatStyle.Flat;
            this.txtProfession.Location = new Point(78, 33);
            this.txtProfession.Margin = new Padding(3);
            this.txtProfession.Name = "txtProfession";
            this.txtProfession.Size = new Size(174, 24);
            this.txtProfession.TabIndex = 3;
            this.txtProfession.Text = "建筑设计";
            this.txtProfession.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtName
            // 
            this.txtName.BorderStyle = BorderStyle.FixedSingle;
            this.txtName.Dock = DockStyle.Fill;
            this.txtName.FlatStyle = FlatStyle.Flat;
            this.txtName.Location = new Point(78, 3);
            this.txtName.Margin = new Padding(3);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(174, 24);
            this.txtName.TabIndex = 1;
            this.txtName.Text = "张三";
            this.txtName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labName
            // 
            this.labName.Dock = DockStyle.Fill;
            this.labName.Location = new Point(3, 0);
            this.labName.Name = "labName";
            this.labName.Size = new Size(69, 30);
            this.labName.TabIndex = 0;
            this.labName.Text = "姓名：";
            this.labName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labProfession
            // 
            this.labProfession.Dock = DockStyle.Fill;
            this.labProfession.Location = new Point(3, 30);
            this.labProfession.Name = "labProfession";
            this.labProfession.Size = new Size(69, 30);
            this.labProfession.TabIndex = 2;
            this.labProfession.Text = "从事专业：";
            this.labProfession.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labQc
            // 
            this.labQc.Dock = DockStyle.Fill;
            this.labQc.Location = new Point(3, 60);
            this.labQc.Name = "labQc";
            this.labQc.Size = new Size(69, 30);
            this.labQc.TabIndex = 4;
            this.labQc.Text = "职业资格：";
            this.labQc.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labTip
            // 
            this.labTip.Location = new Point(3, 0);
            this.labTip.Name = "labTip";
            this.labTip.Size = new Size(386, 21);
            this.labTip.TabIndex = 0;
            this.labTip.Text = "提示：修改信息，请进入            修改";
            this.labTip.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pnlCenter
            // 
            this.pnlCenter.Controls.Add(this.lnkNB);
            this.pnlCenter.Controls.Add(this.labTip);
            this.pnlCenter.Dock = DockStyle.Fill;
            this.pnlCenter.Location = new Point(10, 106);
            this.pnlCenter.Name = "pnlCenter";
            this.pnlCenter.Size = new Size(415, 167);
            this.pnlCenter.TabIndex = 1;
            // 
            // lnkNB
            // 
            this.lnkNB.LinkColor = Color.FromArgb(244, 32, 122);
            this.lnkNB.Location = new Point(141, 0);
            this.lnkNB.Name = "lnkNB";
            this.lnkNB.Size = new Size(68, 21);
            this.lnkNB.TabIndex = 1;
            this.lnkNB.TabStop = true;
            this.lnkNB.Text = "云建筑";
            this.lnkNB.TextAlign = ContentAlignment.MiddleLeft;
            this.lnkNB.VisitedLinkColor = Color.FromArgb(244, 32, 122);
            this.lnkNB.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkNB_LinkClicked);
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnLogout);
            this.pnlBottom.Dock = DockStyle.Bottom;
            this.pnlBottom.Location = new Point(10, 273);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new Size(415, 46);
            this.pnlBottom.TabIndex = 2;
            this.pnlBottom.SizeChanged += new EventHandler(this.pnlBottom_SizeChanged);
            // 
            // btnLogout
            // 
            this.btnLogout.Location = new Point(59, 6);
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.Size = new Size(85, 30);
            this.btnLogout.TabIndex = 0;
            this.btnLogout.Text = "退出登录";
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Click += new EventHandler(this.btnLogout_Click);
            // 
            // BaseInfoUserControl
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(this.pnlCenter);
            this.Controls.Add(this.tblTop);
            this.Controls.Add(this.pnlBottom);
            this.Name = "BaseInfoUserControl";
            this.Padding = new Padding(10);
            this.Size = new Size(435, 329);
            this.Load += new EventHandler(this.BaseInfoUserControl_Load);
            this.tblTop.ResumeLayout(false);
            this.pnlCenter.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
