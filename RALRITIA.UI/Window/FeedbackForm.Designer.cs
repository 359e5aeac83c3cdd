namespace RALRITIA.UI.Window
{
    partial class FeedbackForm
    {
        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            btnSubmit = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            lblMessage = new System.Windows.Forms.Label();
            txbContent = new System.Windows.Forms.TextBox();
            panel1 = new System.Windows.Forms.Panel();
            lblSubmiting = new System.Windows.Forms.Label();
            pnlSuccess = new System.Windows.Forms.Panel();
            lblSuccess = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            pnlTip = new System.Windows.Forms.Panel();
            panel1.SuspendLayout();
            pnlSuccess.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // btnSubmit
            // 
            btnSubmit.Enabled = false;
            btnSubmit.Location = new System.Drawing.Point(103, 192);
            btnSubmit.Name = "btnSubmit";
            btnSubmit.Size = new System.Drawing.Size(75, 23);
            btnSubmit.TabIndex = 1;
            btnSubmit.Text = "提交";
            btnSubmit.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(216, 192);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(81, 23);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "取消";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblMessage
            // 
            lblMessage.ForeColor = System.Drawing.Color.Red;
            lblMessage.Location = new System.Drawing.Point(28, 223);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new System.Drawing.Size(344, 23);
            lblMessage.TabIndex = 2;
            lblMessage.Text = "网络异常";
            lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txbContent
            // 
            txbContent.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txbContent.Location = new System.Drawing.Point(3, 3);
            txbContent.Multiline = true;
            txbContent.Name = "txbContent";
            txbContent.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            txbContent.Size = new System.Drawing.Size(336, 153);
            txbContent.TabIndex = 0;
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.SystemColors.Window;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.CausesValidation = false;
            panel1.Controls.Add(lblSubmiting);
            panel1.Controls.Add(pnlSuccess);
            panel1.Controls.Add(pnlTip);
            panel1.Controls.Add(txbContent);
            panel1.Location = new System.Drawing.Point(28, 12);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(344, 161);
            panel1.TabIndex = 4;
            // 
            // lblSubmiting
            // 
            lblSubmiting.AutoSize = true;
            lblSubmiting.Location = new System.Drawing.Point(126, 66);
            lblSubmiting.Name = "lblSubmiting";
            lblSubmiting.Size = new System.Drawing.Size(77, 12);
            lblSubmiting.TabIndex = 6;
            lblSubmiting.Text = "正在提交....";
            lblSubmiting.Visible = false;
            // 
            // pnlSuccess
            // 
            pnlSuccess.BackColor = System.Drawing.Color.Transparent;
            pnlSuccess.Controls.Add(lblSuccess);
            pnlSuccess.Controls.Add(pictureBox1);
            pnlSuccess.Location = new System.Drawing.Point(127, 52);
            pnlSuccess.Name = "pnlSuccess";
            pnlSuccess.Size = new System.Drawing.Size(137, 37);
            pnlSuccess.TabIndex = 5;
            pnlSuccess.Visible = false;
            // 
            // lblSuccess
            // 
            lblSuccess.AutoSize = true;
            lblSuccess.Location = new System.Drawing.Point(23, 14);
            lblSuccess.Name = "lblSuccess";
            lblSuccess.Size = new System.Drawing.Size(71, 12);
            lblSuccess.TabIndex = 1;
            lblSuccess.Text = "反馈已提交!";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.committed;
            pictureBox1.Location = new System.Drawing.Point(3, 11);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(18, 18);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // pnlTip
            // 
            pnlTip.BackColor = System.Drawing.SystemColors.Window;
            pnlTip.Location = new System.Drawing.Point(12, 1);
            pnlTip.Name = "pnlTip";
            pnlTip.Size = new System.Drawing.Size(327, 37);
            pnlTip.TabIndex = 4;
            pnlTip.Paint += new System.Windows.Forms.PaintEventHandler(OnTipPaint);
            // 
            // FeedbackForm
            // 
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(396, 254);
            Controls.Add(panel1);
            Controls.Add(lblMessage);
            Controls.Add(btnCancel);
            Controls.Add(btnSubmit);
            Name = "FeedbackForm";
            Text = "意见反馈";
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            pnlSuccess.ResumeLayout(false);
            pnlSuccess.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnSubmit;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.TextBox txbContent;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel pnlTip;
        private System.Windows.Forms.Panel pnlSuccess;
        private System.Windows.Forms.Label lblSuccess;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblSubmiting;
    }
}
