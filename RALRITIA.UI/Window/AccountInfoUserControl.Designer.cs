namespace RALRITIA.UI.Window
{
    partial class AccountInfoUserControl
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.tblMain = new System.Windows.Forms.TableLayoutPanel();
            this.txtPhone = new System.Windows.Forms.Label();
            this.txtPwd = new System.Windows.Forms.Label();
            this.labPwd = new System.Windows.Forms.Label();
            this.labPwdMail = new System.Windows.Forms.Label();
            this.labPhone = new System.Windows.Forms.Label();
            this.lnkSetPwdMail = new System.Windows.Forms.LinkLabel();
            this.lbkModifyPwd = new System.Windows.Forms.LinkLabel();
            this.lnkModifyPhone = new System.Windows.Forms.LinkLabel();
            this.txtPwdMail = new System.Windows.Forms.Label();
            this.tblMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tblMain
            // 
            this.tblMain.ColumnCount = 4;
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblMain.Controls.Add(this.txtPhone, 1, 2);
            this.tblMain.Controls.Add(this.txtPwd, 1, 0);
            this.tblMain.Controls.Add(this.labPwd, 0, 0);
            this.tblMain.Controls.Add(this.labPwdMail, 0, 1);
            this.tblMain.Controls.Add(this.labPhone, 0, 2);
            this.tblMain.Controls.Add(this.lnkSetPwdMail, 2, 1);
            this.tblMain.Controls.Add(this.lbkModifyPwd, 2, 0);
            this.tblMain.Controls.Add(this.lnkModifyPhone, 2, 2);
            this.tblMain.Controls.Add(this.txtPwdMail, 1, 1);
            this.tblMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblMain.Location = new System.Drawing.Point(10, 10);
            this.tblMain.Margin = new System.Windows.Forms.Padding(10);
            this.tblMain.Name = "tblMain";
            this.tblMain.RowCount = 5;
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblMain.Size = new System.Drawing.Size(410, 241);
            this.tblMain.TabIndex = 1;
            // 
            // txtPhone
            // 
            this.txtPhone.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPhone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPhone.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.txtPhone.Location = new System.Drawing.Point(78, 63);
            this.txtPhone.Margin = new System.Windows.Forms.Padding(3);
            this.txtPhone.Name = "txtPhone";
            this.txtPhone.Size = new System.Drawing.Size(144, 24);
            this.txtPhone.TabIndex = 7;
            this.txtPhone.Text = "18888888888";
            this.txtPhone.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtPwd
            // 
            this.txtPwd.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPwd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPwd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.txtPwd.Location = new System.Drawing.Point(78, 3);
            this.txtPwd.Margin = new System.Windows.Forms.Padding(3);
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.Size = new System.Drawing.Size(144, 24);
            this.txtPwd.TabIndex = 1;
            this.txtPwd.Text = "**********";
            this.txtPwd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labPwd
            // 
            this.labPwd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labPwd.Location = new System.Drawing.Point(3, 0);
            this.labPwd.Name = "labPwd";
            this.labPwd.Size = new System.Drawing.Size(69, 30);
            this.labPwd.TabIndex = 0;
            this.labPwd.Text = "密码：";
            this.labPwd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labPwdMail
            // 
            this.labPwdMail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labPwdMail.Location = new System.Drawing.Point(3, 30);
            this.labPwdMail.Name = "labPwdMail";
            this.labPwdMail.Size = new System.Drawing.Size(69, 30);
            this.labPwdMail.TabIndex = 3;
            this.labPwdMail.Text = "密保邮箱：";
            this.labPwdMail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labPhone
            // 
            this.labPhone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labPhone.Location = new System.Drawing.Point(3, 60);
            this.labPhone.Name = "labPhone";
            this.labPhone.Size = new System.Drawing.Size(69, 30);
            this.labPhone.TabIndex = 6;
            this.labPhone.Text = "手机：";
            this.labPhone.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lnkSetPwdMail
            // 
            this.lnkSetPwdMail.Dock = System.Windows.Forms.DockStyle.Left;
            this.lnkSetPwdMail.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkSetPwdMail.Location = new System.Drawing.Point(228, 30);
            this.lnkSetPwdMail.Name = "lnkSetPwdMail";
            this.lnkSetPwdMail.Size = new System.Drawing.Size(81, 30);
            this.lnkSetPwdMail.TabIndex = 5;
            this.lnkSetPwdMail.TabStop = true;
            this.lnkSetPwdMail.Text = "设置密保邮箱";
            this.lnkSetPwdMail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkSetPwdMail.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkSetPwdMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkNB_LinkClicked);
            // 
            // lbkModifyPwd
            // 
            this.lbkModifyPwd.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbkModifyPwd.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lbkModifyPwd.Location = new System.Drawing.Point(228, 0);
            this.lbkModifyPwd.Name = "lbkModifyPwd";
            this.lbkModifyPwd.Size = new System.Drawing.Size(56, 30);
            this.lbkModifyPwd.TabIndex = 2;
            this.lbkModifyPwd.TabStop = true;
            this.lbkModifyPwd.Text = "更换密码";
            this.lbkModifyPwd.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbkModifyPwd.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lbkModifyPwd.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbkModifyPwd_LinkClicked);
            // 
            // lnkModifyPhone
            // 
            this.lnkModifyPhone.Dock = System.Windows.Forms.DockStyle.Left;
            this.lnkModifyPhone.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkModifyPhone.Location = new System.Drawing.Point(228, 60);
            this.lnkModifyPhone.Name = "lnkModifyPhone";
            this.lnkModifyPhone.Size = new System.Drawing.Size(56, 30);
            this.lnkModifyPhone.TabIndex = 8;
            this.lnkModifyPhone.TabStop = true;
            this.lnkModifyPhone.Text = "更换手机";
            this.lnkModifyPhone.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkModifyPhone.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkModifyPhone.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkModifyPhone_LinkClicked);
            // 
            // txtPwdMail
            // 
            this.txtPwdMail.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPwdMail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPwdMail.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.txtPwdMail.Location = new System.Drawing.Point(78, 33);
            this.txtPwdMail.Margin = new System.Windows.Forms.Padding(3);
            this.txtPwdMail.Name = "txtPwdMail";
            this.txtPwdMail.Size = new System.Drawing.Size(144, 24);
            this.txtPwdMail.TabIndex = 4;
            this.txtPwdMail.Text = "xxxx@163.com";
            this.txtPwdMail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AccountInfoUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tblMain);
            this.Name = "AccountInfoUserControl";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Size = new System.Drawing.Size(430, 261);
            this.Load += new System.EventHandler(this.AccountInfoUserControl_Load);
            this.tblMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tblMain;
        private System.Windows.Forms.Label txtPhone;
        private System.Windows.Forms.Label txtPwd;
        private System.Windows.Forms.Label labPwd;
        private System.Windows.Forms.Label labPwdMail;
        private System.Windows.Forms.Label labPhone;
        private System.Windows.Forms.LinkLabel lnkSetPwdMail;
        private System.Windows.Forms.LinkLabel lbkModifyPwd;
        private System.Windows.Forms.LinkLabel lnkModifyPhone;
        private System.Windows.Forms.Label txtPwdMail;
        private System.ComponentModel.IContainer components;
    }
}
