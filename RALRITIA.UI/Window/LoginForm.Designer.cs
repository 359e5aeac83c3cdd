namespace RALRITIA.UI.Window
{
    partial class LoginForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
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
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.TableLayoutPanel();
            this.lnkReload = new System.Windows.Forms.LinkLabel();
            this.labLoadError = new System.Windows.Forms.Label();
            this.lnkHelp = new System.Windows.Forms.LinkLabel();
            this.pnlBottom = new System.Windows.Forms.TableLayoutPanel();
            this.labReg = new System.Windows.Forms.Label();
            this.lnkRegNow = new System.Windows.Forms.LinkLabel();
            this.pnlError = new System.Windows.Forms.Panel();
            this.txtError = new System.Windows.Forms.TextBox();
            this.pnlErrorBottom = new System.Windows.Forms.Panel();
            this.lnkErrorHelp = new System.Windows.Forms.LinkLabel();
            this.btnReload = new System.Windows.Forms.Button();
            this.timerWaitLogin = new System.Windows.Forms.Timer(this.components);
            this.pnlMain.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.pnlError.SuspendLayout();
            this.pnlErrorBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.pnlTop);
            this.pnlMain.Controls.Add(this.pnlBottom);
            this.pnlMain.Controls.Add(this.pnlError);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(412, 650);
            this.pnlMain.TabIndex = 0;
            // 
            // pnlTop
            // 
            this.pnlTop.AutoSize = true;
            this.pnlTop.ColumnCount = 3;
            this.pnlTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.pnlTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlTop.Controls.Add(this.lnkReload, 0, 0);
            this.pnlTop.Controls.Add(this.labLoadError, 0, 0);
            this.pnlTop.Controls.Add(this.lnkHelp, 1, 0);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.RowCount = 1;
            this.pnlTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlTop.Size = new System.Drawing.Size(412, 12);
            this.pnlTop.TabIndex = 0;
            this.pnlTop.Visible = false;
            // 
            // lnkReload
            // 
            this.lnkReload.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkReload.AutoSize = true;
            this.lnkReload.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lnkReload.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkReload.Location = new System.Drawing.Point(179, 0);
            this.lnkReload.Name = "lnkReload";
            this.lnkReload.Size = new System.Drawing.Size(54, 12);
            this.lnkReload.TabIndex = 1;
            this.lnkReload.TabStop = true;
            this.lnkReload.Text = "重新加载";
            this.lnkReload.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkReload.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkReload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkReload_LinkClicked);
            // 
            // labLoadError
            // 
            this.labLoadError.AutoSize = true;
            this.labLoadError.Dock = System.Windows.Forms.DockStyle.Right;
            this.labLoadError.ForeColor = System.Drawing.Color.Gray;
            this.labLoadError.Location = new System.Drawing.Point(84, 0);
            this.labLoadError.Name = "labLoadError";
            this.labLoadError.Size = new System.Drawing.Size(89, 12);
            this.labLoadError.TabIndex = 0;
            this.labLoadError.Text = "没有登录按钮？";
            this.labLoadError.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lnkHelp
            // 
            this.lnkHelp.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkHelp.AutoSize = true;
            this.lnkHelp.Dock = System.Windows.Forms.DockStyle.Left;
            this.lnkHelp.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkHelp.Location = new System.Drawing.Point(239, 0);
            this.lnkHelp.Name = "lnkHelp";
            this.lnkHelp.Size = new System.Drawing.Size(53, 12);
            this.lnkHelp.TabIndex = 2;
            this.lnkHelp.TabStop = true;
            this.lnkHelp.Text = "查看帮助";
            this.lnkHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkHelp.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkHelp_LinkClicked);
            // 
            // pnlBottom
            // 
            this.pnlBottom.AutoSize = true;
            this.pnlBottom.ColumnCount = 2;
            this.pnlBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlBottom.Controls.Add(this.labReg, 0, 0);
            this.pnlBottom.Controls.Add(this.lnkRegNow, 1, 0);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 638);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.RowCount = 1;
            this.pnlBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlBottom.Size = new System.Drawing.Size(412, 12);
            this.pnlBottom.TabIndex = 1;
            // 
            // labReg
            // 
            this.labReg.AutoSize = true;
            this.labReg.Dock = System.Windows.Forms.DockStyle.Right;
            this.labReg.ForeColor = System.Drawing.Color.Gray;
            this.labReg.Location = new System.Drawing.Point(138, 0);
            this.labReg.Name = "labReg";
            this.labReg.Size = new System.Drawing.Size(65, 12);
            this.labReg.TabIndex = 0;
            this.labReg.Text = "没有账号？";
            this.labReg.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lnkRegNow
            // 
            this.lnkRegNow.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkRegNow.AutoSize = true;
            this.lnkRegNow.Dock = System.Windows.Forms.DockStyle.Left;
            this.lnkRegNow.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkRegNow.Location = new System.Drawing.Point(209, 0);
            this.lnkRegNow.Name = "lnkRegNow";
            this.lnkRegNow.Size = new System.Drawing.Size(53, 12);
            this.lnkRegNow.TabIndex = 1;
            this.lnkRegNow.TabStop = true;
            this.lnkRegNow.Text = "立即注册";
            this.lnkRegNow.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lnkRegNow.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkRegNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRegNow_LinkClicked);
            // 
            // pnlError
            // 
            this.pnlError.Controls.Add(this.txtError);
            this.pnlError.Controls.Add(this.pnlErrorBottom);
            this.pnlError.Location = new System.Drawing.Point(54, 156);
            this.pnlError.Name = "pnlError";
            this.pnlError.Size = new System.Drawing.Size(300, 308);
            this.pnlError.TabIndex = 2;
            this.pnlError.Visible = false;
            // 
            // txtError
            // 
            this.txtError.BackColor = System.Drawing.Color.White;
            this.txtError.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtError.Location = new System.Drawing.Point(0, 0);
            this.txtError.Multiline = true;
            this.txtError.Name = "txtError";
            this.txtError.ReadOnly = true;
            this.txtError.Size = new System.Drawing.Size(300, 278);
            this.txtError.TabIndex = 0;
            // 
            // pnlErrorBottom
            // 
            this.pnlErrorBottom.Controls.Add(this.lnkErrorHelp);
            this.pnlErrorBottom.Controls.Add(this.btnReload);
            this.pnlErrorBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlErrorBottom.Location = new System.Drawing.Point(0, 278);
            this.pnlErrorBottom.Name = "pnlErrorBottom";
            this.pnlErrorBottom.Size = new System.Drawing.Size(300, 30);
            this.pnlErrorBottom.TabIndex = 1;
            // 
            // lnkErrorHelp
            // 
            this.lnkErrorHelp.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkErrorHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkErrorHelp.AutoSize = true;
            this.lnkErrorHelp.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkErrorHelp.Location = new System.Drawing.Point(244, 8);
            this.lnkErrorHelp.Name = "lnkErrorHelp";
            this.lnkErrorHelp.Size = new System.Drawing.Size(53, 12);
            this.lnkErrorHelp.TabIndex = 1;
            this.lnkErrorHelp.TabStop = true;
            this.lnkErrorHelp.Text = "查看帮助";
            this.lnkErrorHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkErrorHelp.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(32)))), ((int)(((byte)(122)))));
            this.lnkErrorHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkHelp_LinkClicked);
            // 
            // btnReload
            // 
            this.btnReload.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReload.Location = new System.Drawing.Point(92, 3);
            this.btnReload.Name = "btnReload";
            this.btnReload.Size = new System.Drawing.Size(95, 23);
            this.btnReload.TabIndex = 0;
            this.btnReload.Text = "重新加载";
            this.btnReload.UseVisualStyleBackColor = true;
            this.btnReload.Click += new System.EventHandler(this.btnReload_Click);
            // 
            // timerWaitLogin
            // 
            this.timerWaitLogin.Interval = 500;
            this.timerWaitLogin.Tick += new System.EventHandler(this.timerWaitLogin_Tick);
            // 
            // LoginForm
            // 
            this.ClientSize = new System.Drawing.Size(412, 650);
            this.Controls.Add(this.pnlMain);
            this.Name = "LoginForm";
            this.Text = "云建筑-登录";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            this.pnlError.ResumeLayout(false);
            this.pnlError.PerformLayout();
            this.pnlErrorBottom.ResumeLayout(false);
            this.pnlErrorBottom.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Button btnReload;
        private System.Windows.Forms.Panel pnlError;
        private System.Windows.Forms.TextBox txtError;
        private System.Windows.Forms.Panel pnlErrorBottom;
        private System.Windows.Forms.Timer timerWaitLogin;
        private System.Windows.Forms.TableLayoutPanel pnlBottom;
        private System.Windows.Forms.Label labReg;
        private System.Windows.Forms.LinkLabel lnkRegNow;
        private System.Windows.Forms.TableLayoutPanel pnlTop;
        private System.Windows.Forms.Label labLoadError;
        private System.Windows.Forms.LinkLabel lnkHelp;
        private System.Windows.Forms.LinkLabel lnkReload;
        private System.Windows.Forms.LinkLabel lnkErrorHelp;
    }
}
