namespace RALRITIA.UI.Window
{
    partial class SelectRegionForm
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox_name = new System.Windows.Forms.TextBox();
            this.textBox_size = new System.Windows.Forms.TextBox();
            this.button_name = new System.Windows.Forms.Button();
            this.button_size = new System.Windows.Forms.Button();
            this.labtRegionComment = new System.Windows.Forms.Label();
            this.labSplit = new System.Windows.Forms.Label();
            this.checkBox_neverPopup = new System.Windows.Forms.CheckBox();
            this.labClickWhenDisabled = new System.Windows.Forms.Label();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 30);
            this.label1.TabIndex = 0;
            this.label1.Text = "框选图名区域";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(3, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(79, 30);
            this.label2.TabIndex = 3;
            this.label2.Text = "框选图号区域";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBox_name
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.textBox_name, 2);
            this.textBox_name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_name.Enabled = false;
            this.textBox_name.Location = new System.Drawing.Point(88, 5);
            this.textBox_name.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.textBox_name.Name = "textBox_name";
            this.textBox_name.Size = new System.Drawing.Size(220, 21);
            this.textBox_name.TabIndex = 1;
            // 
            // textBox_size
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.textBox_size, 2);
            this.textBox_size.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_size.Enabled = false;
            this.textBox_size.Location = new System.Drawing.Point(88, 35);
            this.textBox_size.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.textBox_size.Name = "textBox_size";
            this.textBox_size.Size = new System.Drawing.Size(220, 21);
            this.textBox_size.TabIndex = 4;
            // 
            // button_name
            // 
            this.button_name.Location = new System.Drawing.Point(314, 3);
            this.button_name.Name = "button_name";
            this.button_name.Size = new System.Drawing.Size(74, 24);
            this.button_name.TabIndex = 2;
            this.button_name.Text = "框选";
            this.button_name.UseVisualStyleBackColor = true;
            this.button_name.Click += new System.EventHandler(this.button_name_Click);
            // 
            // button_size
            // 
            this.button_size.Location = new System.Drawing.Point(314, 33);
            this.button_size.Name = "button_size";
            this.button_size.Size = new System.Drawing.Size(74, 24);
            this.button_size.TabIndex = 5;
            this.button_size.Text = "框选";
            this.button_size.UseVisualStyleBackColor = true;
            this.button_size.Click += new System.EventHandler(this.button_size_Click);
            // 
            // labtRegionComment
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.labtRegionComment, 4);
            this.labtRegionComment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labtRegionComment.Location = new System.Drawing.Point(3, 60);
            this.labtRegionComment.Name = "labtRegionComment";
            this.labtRegionComment.Size = new System.Drawing.Size(385, 50);
            this.labtRegionComment.TabIndex = 6;
            this.labtRegionComment.Text = "说明：在图纸中框选图纸与图号的区域，打印时可以自动命名。";
            this.labtRegionComment.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // labSplit
            // 
            this.labSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel1.SetColumnSpan(this.labSplit, 4);
            this.labSplit.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labSplit.Location = new System.Drawing.Point(3, 113);
            this.labSplit.Name = "labSplit";
            this.labSplit.Size = new System.Drawing.Size(385, 2);
            this.labSplit.TabIndex = 7;
            this.labSplit.Text = "label4";
            // 
            // checkBox_neverPopup
            // 
            this.checkBox_neverPopup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBox_neverPopup.Location = new System.Drawing.Point(3, 118);
            this.checkBox_neverPopup.Name = "checkBox_neverPopup";
            this.checkBox_neverPopup.Size = new System.Drawing.Size(79, 24);
            this.checkBox_neverPopup.TabIndex = 8;
            this.checkBox_neverPopup.Text = "不再提示";
            this.checkBox_neverPopup.UseVisualStyleBackColor = true;
            // 
            // labClickWhenDisabled
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.labClickWhenDisabled, 4);
            this.labClickWhenDisabled.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labClickWhenDisabled.Location = new System.Drawing.Point(3, 145);
            this.labClickWhenDisabled.Name = "labClickWhenDisabled";
            this.labClickWhenDisabled.Size = new System.Drawing.Size(385, 30);
            this.labClickWhenDisabled.TabIndex = 11;
            this.labClickWhenDisabled.Text = "（关闭后可以右击图框打开设置）";
            this.labClickWhenDisabled.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // button_ok
            // 
            this.button_ok.Location = new System.Drawing.Point(314, 118);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(74, 24);
            this.button_ok.TabIndex = 10;
            this.button_ok.Text = "确定";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(234, 118);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(74, 24);
            this.button_cancel.TabIndex = 9;
            this.button_cancel.Text = "取消";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 85F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labClickWhenDisabled, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.button_ok, 3, 4);
            this.tableLayoutPanel1.Controls.Add(this.button_cancel, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.textBox_name, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.button_name, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.button_size, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.checkBox_neverPopup, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.textBox_size, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labSplit, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labtRegionComment, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(20, 20);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(391, 176);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // SelectRegionForm
            // 
            this.ClientSize = new System.Drawing.Size(431, 216);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "SelectRegionForm";
            this.Padding = new System.Windows.Forms.Padding(20);
            this.Text = "SelectRegionForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SelectRegionForm_FormClosed);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox_name;
        private System.Windows.Forms.TextBox textBox_size;
        private System.Windows.Forms.Button button_name;
        private System.Windows.Forms.Button button_size;
        private System.Windows.Forms.Label labtRegionComment;
        private System.Windows.Forms.Label labSplit;
        private System.Windows.Forms.CheckBox checkBox_neverPopup;
        private System.Windows.Forms.Label labClickWhenDisabled;
        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
