namespace RALRITIA.UI.Window
{
    partial class SelectFrameForm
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
            this.listBox_frames = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label_newFrame = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDown_scale = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox_degree = new System.Windows.Forms.ComboBox();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_scale)).BeginInit();
            this.SuspendLayout();
            // 
            // listBox_frames
            // 
            this.pnlMain.SetColumnSpan(this.listBox_frames, 4);
            this.listBox_frames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox_frames.FormattingEnabled = true;
            this.listBox_frames.ItemHeight = 12;
            this.listBox_frames.Location = new System.Drawing.Point(3, 3);
            this.listBox_frames.Name = "listBox_frames";
            this.listBox_frames.Size = new System.Drawing.Size(261, 246);
            this.listBox_frames.TabIndex = 0;
            this.listBox_frames.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBox_frames_MouseDoubleClick);
            // 
            // label1
            // 
            this.pnlMain.SetColumnSpan(this.label1, 3);
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 252);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(183, 30);
            this.label1.TabIndex = 1;
            this.label1.Text = "列表中没有想要的图幅？点击";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label_newFrame
            // 
            this.label_newFrame.AutoSize = true;
            this.label_newFrame.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label_newFrame.Location = new System.Drawing.Point(186, 252);
            this.label_newFrame.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.label_newFrame.Name = "label_newFrame";
            this.label_newFrame.Size = new System.Drawing.Size(53, 12);
            this.label_newFrame.TabIndex = 2;
            this.label_newFrame.Text = "新增图幅";
            this.label_newFrame.Click += new System.EventHandler(this.label_newFrame_Click);
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(189, 315);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(74, 24);
            this.button_OK.TabIndex = 3;
            this.button_OK.Text = "确认";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.ColumnCount = 4;
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.pnlMain.Controls.Add(this.listBox_frames, 0, 0);
            this.pnlMain.Controls.Add(this.label1, 0, 1);
            this.pnlMain.Controls.Add(this.label2, 0, 2);
            this.pnlMain.Controls.Add(this.label3, 0, 3);
            this.pnlMain.Controls.Add(this.numericUpDown_scale, 1, 2);
            this.pnlMain.Controls.Add(this.label_newFrame, 3, 1);
            this.pnlMain.Controls.Add(this.button_OK, 3, 3);
            this.pnlMain.Controls.Add(this.label4, 2, 3);
            this.pnlMain.Controls.Add(this.comboBox_degree, 1, 3);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(10, 10);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.RowCount = 4;
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlMain.Size = new System.Drawing.Size(267, 342);
            this.pnlMain.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 291);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "图纸比例 1:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 321);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "旋转";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDown_scale
            // 
            this.numericUpDown_scale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pnlMain.SetColumnSpan(this.numericUpDown_scale, 2);
            this.numericUpDown_scale.Location = new System.Drawing.Point(83, 288);
            this.numericUpDown_scale.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDown_scale.Name = "numericUpDown_scale";
            this.numericUpDown_scale.Size = new System.Drawing.Size(100, 21);
            this.numericUpDown_scale.TabIndex = 6;
            this.numericUpDown_scale.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(163, 321);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(17, 12);
            this.label4.TabIndex = 1;
            this.label4.Text = "度";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox_degree
            // 
            this.comboBox_degree.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBox_degree.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_degree.FormattingEnabled = true;
            this.comboBox_degree.Location = new System.Drawing.Point(83, 317);
            this.comboBox_degree.Name = "comboBox_degree";
            this.comboBox_degree.Size = new System.Drawing.Size(74, 20);
            this.comboBox_degree.TabIndex = 0;
            // 
            // SelectFrameForm
            // 
            this.ClientSize = new System.Drawing.Size(287, 362);
            this.Controls.Add(this.pnlMain);
            this.Name = "SelectFrameForm";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Text = "SelectFrameForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectFrameForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectFrameForm_KeyDown);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_scale)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox listBox_frames;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label_newFrame;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.TableLayoutPanel pnlMain;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDown_scale;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBox_degree;
    }
}
