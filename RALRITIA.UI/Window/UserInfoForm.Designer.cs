namespace RALRITIA.UI.Window
{
    partial class UserInfoForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panMain = new System.Windows.Forms.Panel();
            this.panContent = new System.Windows.Forms.Panel();
            this.baseInfoUserControl = new BaseInfoUserControl();
            this.accountInfoUserControl = new AccountInfoUserControl();
            this.btnAccountInfo = new System.Windows.Forms.Button();
            this.btnBaseInfo = new System.Windows.Forms.Button();
            this.userInfoUserControl = new UserInfoUserControl();
            this.panMain.SuspendLayout();
            this.panContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // panMain
            // 
            this.panMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.panMain.Controls.Add(this.panContent);
            this.panMain.Controls.Add(this.btnAccountInfo);
            this.panMain.Controls.Add(this.btnBaseInfo);
            this.panMain.Location = new System.Drawing.Point(331, 207);
            this.panMain.Name = "panMain";
            this.panMain.Size = new System.Drawing.Size(140, 97);
            this.panMain.TabIndex = 0;
            this.panMain.Visible = false;
            // 
            // panContent
            // 
            this.panContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panContent.BackColor = System.Drawing.Color.White;
            this.panContent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panContent.Controls.Add(this.baseInfoUserControl);
            this.panContent.Controls.Add(this.accountInfoUserControl);
            this.panContent.Location = new System.Drawing.Point(109, 10);
            this.panContent.Margin = new System.Windows.Forms.Padding(100, 10, 10, 10);
            this.panContent.Name = "panContent";
            this.panContent.Size = new System.Drawing.Size(21, 77);
            this.panContent.TabIndex = 2;
            // 
            // baseInfoUserControl
            // 
            this.baseInfoUserControl.BackColor = System.Drawing.Color.White;
            this.baseInfoUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.baseInfoUserControl.Location = new System.Drawing.Point(0, 0);
            this.baseInfoUserControl.Name = "baseInfoUserControl";
            this.baseInfoUserControl.Padding = new System.Windows.Forms.Padding(10);
            this.baseInfoUserControl.Size = new System.Drawing.Size(19, 75);
            this.baseInfoUserControl.TabIndex = 0;
            // 
            // accountInfoUserControl
            // 
            this.accountInfoUserControl.BackColor = System.Drawing.Color.White;
            this.accountInfoUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accountInfoUserControl.Location = new System.Drawing.Point(0, 0);
            this.accountInfoUserControl.Name = "accountInfoUserControl";
            this.accountInfoUserControl.Padding = new System.Windows.Forms.Padding(10);
            this.accountInfoUserControl.Size = new System.Drawing.Size(19, 75);
            this.accountInfoUserControl.TabIndex = 1;
            this.accountInfoUserControl.Visible = false;
            // 
            // btnAccountInfo
            // 
            this.btnAccountInfo.Location = new System.Drawing.Point(28, 59);
            this.btnAccountInfo.Name = "btnAccountInfo";
            this.btnAccountInfo.Size = new System.Drawing.Size(85, 32);
            this.btnAccountInfo.TabIndex = 1;
            this.btnAccountInfo.Text = "账户信息";
            this.btnAccountInfo.UseVisualStyleBackColor = true;
            this.btnAccountInfo.Click += new System.EventHandler(this.btnAccountInfo_Click);
            // 
            // btnBaseInfo
            // 
            this.btnBaseInfo.Location = new System.Drawing.Point(28, 21);
            this.btnBaseInfo.Name = "btnBaseInfo";
            this.btnBaseInfo.Size = new System.Drawing.Size(85, 32);
            this.btnBaseInfo.TabIndex = 0;
            this.btnBaseInfo.Text = "基础信息";
            this.btnBaseInfo.UseVisualStyleBackColor = true;
            this.btnBaseInfo.Click += new System.EventHandler(this.btnBaseInfo_Click);
            // 
            // userInfoUserControl
            // 
            this.userInfoUserControl.BackColor = System.Drawing.Color.White;
            this.userInfoUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userInfoUserControl.Location = new System.Drawing.Point(0, 0);
            this.userInfoUserControl.Name = "userInfoUserControl";
            this.userInfoUserControl.Padding = new System.Windows.Forms.Padding(10);
            this.userInfoUserControl.Size = new System.Drawing.Size(534, 414);
            this.userInfoUserControl.TabIndex = 0;
            // 
            // UserInfoForm
            // 
            this.ClientSize = new System.Drawing.Size(534, 414);
            this.Controls.Add(this.userInfoUserControl);
            this.Controls.Add(this.panMain);
            this.Name = "UserInfoForm";
            this.Text = "云建筑-用户信息";
            this.panMain.ResumeLayout(false);
            this.panContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panMain;
        private System.Windows.Forms.Button btnAccountInfo;
        private System.Windows.Forms.Button btnBaseInfo;
        private System.Windows.Forms.Panel panContent;
        private AccountInfoUserControl accountInfoUserControl;
        private BaseInfoUserControl baseInfoUserControl;
        private UserInfoUserControl userInfoUserControl;
    }
}
