namespace RALRITIA.UI.Window
{
    partial class PlotForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridView_paper = new System.Windows.Forms.DataGridView();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox_device = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDown_count = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBox_style = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBox_outDir = new System.Windows.Forms.TextBox();
            this.button_select = new System.Windows.Forms.Button();
            this.button_setFilename = new System.Windows.Forms.Button();
            this.button_preview = new System.Windows.Forms.Button();
            this.button_print = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.TableLayoutPanel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.labSplit = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_paper)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_count)).BeginInit();
            this.pnlMain.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView_paper
            // 
            this.dataGridView_paper.AllowUserToAddRows = false;
            this.dataGridView_paper.AllowUserToDeleteRows = false;
            this.dataGridView_paper.AllowUserToResizeColumns = false;
            this.dataGridView_paper.AllowUserToResizeRows = false;
            this.dataGridView_paper.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView_paper.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_paper.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView_paper.Location = new System.Drawing.Point(3, 73);
            this.dataGridView_paper.Name = "dataGridView_paper";
            this.dataGridView_paper.RowHeadersVisible = false;
            this.dataGridView_paper.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView_paper.RowTemplate.Height = 23;
            this.dataGridView_paper.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dataGridView_paper.Size = new System.Drawing.Size(703, 496);
            this.dataGridView_paper.TabIndex = 1;
            this.dataGridView_paper.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_paper_CellEndEdit);
            this.dataGridView_paper.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView_paper_MouseDoubleClick);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 30);
            this.label1.TabIndex = 0;
            this.label1.Text = "打印格式";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox_device
            // 
            this.comboBox_device.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_device.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_device.FormattingEnabled = true;
            this.comboBox_device.Location = new System.Drawing.Point(58, 5);
            this.comboBox_device.Margin = new System.Windows.Forms.Padding(3, 5, 15, 5);
            this.comboBox_device.Name = "comboBox_device";
            this.comboBox_device.Size = new System.Drawing.Size(282, 20);
            this.comboBox_device.TabIndex = 1;
            this.comboBox_device.MouseHover += new System.EventHandler(this.comboBox_device_MouseHover);
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(355, 0);
            this.label2.Margin = new System.Windows.Forms.Padding(0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 30);
            this.label2.TabIndex = 2;
            this.label2.Text = "打印份数";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDown_count
            // 
            this.numericUpDown_count.Location = new System.Drawing.Point(413, 5);
            this.numericUpDown_count.Margin = new System.Windows.Forms.Padding(3, 5, 15, 5);
            this.numericUpDown_count.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numericUpDown_count.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_count.Name = "numericUpDown_count";
            this.numericUpDown_count.Size = new System.Drawing.Size(82, 21);
            this.numericUpDown_count.TabIndex = 3;
            this.numericUpDown_count.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(510, 0);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 30);
            this.label3.TabIndex = 4;
            this.label3.Text = "打印样式";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox_style
            // 
            this.comboBox_style.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_style.FormattingEnabled = true;
            this.comboBox_style.Location = new System.Drawing.Point(568, 5);
            this.comboBox_style.Margin = new System.Windows.Forms.Padding(3, 5, 5, 5);
            this.comboBox_style.Name = "comboBox_style";
            this.comboBox_style.Size = new System.Drawing.Size(130, 20);
            this.comboBox_style.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(0, 30);
            this.label4.Margin = new System.Windows.Forms.Padding(0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(55, 30);
            this.label4.TabIndex = 6;
            this.label4.Text = "输出路径";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBox_outDir
            // 
            this.textBox_outDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.textBox_outDir, 3);
            this.textBox_outDir.Location = new System.Drawing.Point(58, 35);
            this.textBox_outDir.Margin = new System.Windows.Forms.Padding(3, 5, 15, 5);
            this.textBox_outDir.Name = "textBox_outDir";
            this.textBox_outDir.Size = new System.Drawing.Size(437, 21);
            this.textBox_outDir.TabIndex = 7;
            // 
            // button_select
            // 
            this.button_select.Location = new System.Drawing.Point(510, 33);
            this.button_select.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.button_select.Name = "button_select";
            this.button_select.Size = new System.Drawing.Size(55, 24);
            this.button_select.TabIndex = 8;
            this.button_select.Text = "选择";
            this.button_select.UseVisualStyleBackColor = true;
            this.button_select.Click += new System.EventHandler(this.button_select_Click);
            // 
            // button_setFilename
            // 
            this.button_setFilename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_setFilename.Location = new System.Drawing.Point(10, 13);
            this.button_setFilename.Name = "button_setFilename";
            this.button_setFilename.Size = new System.Drawing.Size(110, 30);
            this.button_setFilename.TabIndex = 0;
            this.button_setFilename.Text = "文件名设置";
            this.button_setFilename.UseVisualStyleBackColor = true;
            this.button_setFilename.Click += new System.EventHandler(this.button_setFilename_Click);
            // 
            // button_preview
            // 
            this.button_preview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_preview.Location = new System.Drawing.Point(10, 487);
            this.button_preview.Name = "button_preview";
            this.button_preview.Size = new System.Drawing.Size(110, 30);
            this.button_preview.TabIndex = 1;
            this.button_preview.Text = "打印预览";
            this.button_preview.UseVisualStyleBackColor = true;
            this.button_preview.Click += new System.EventHandler(this.button_preview_Click);
            // 
            // button_print
            // 
            this.button_print.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_print.Location = new System.Drawing.Point(10, 523);
            this.button_print.Name = "button_print";
            this.button_print.Size = new System.Drawing.Size(110, 30);
            this.button_print.TabIndex = 2;
            this.button_print.Text = "打印";
            this.button_print.UseVisualStyleBackColor = true;
            this.button_print.Click += new System.EventHandler(this.button_print_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.White;
            this.pnlMain.ColumnCount = 2;
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 135F));
            this.pnlMain.Controls.Add(this.dataGridView_paper, 0, 1);
            this.pnlMain.Controls.Add(this.pnlRight, 1, 0);
            this.pnlMain.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(10, 10);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.RowCount = 2;
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMain.Size = new System.Drawing.Size(844, 572);
            this.pnlMain.TabIndex = 0;
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.labSplit);
            this.pnlRight.Controls.Add(this.button_print);
            this.pnlRight.Controls.Add(this.button_preview);
            this.pnlRight.Controls.Add(this.button_setFilename);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlRight.Location = new System.Drawing.Point(712, 3);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Padding = new System.Windows.Forms.Padding(0, 10, 10, 10);
            this.pnlMain.SetRowSpan(this.pnlRight, 2);
            this.pnlRight.Size = new System.Drawing.Size(129, 566);
            this.pnlRight.TabIndex = 2;
            // 
            // labSplit
            // 
            this.labSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labSplit.Dock = System.Windows.Forms.DockStyle.Left;
            this.labSplit.Location = new System.Drawing.Point(0, 10);
            this.labSplit.Name = "labSplit";
            this.labSplit.Size = new System.Drawing.Size(2, 546);
            this.labSplit.TabIndex = 3;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 300F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.button_select, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBox_outDir, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.label3, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.numericUpDown_count, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_device, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_style, 5, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(703, 64);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // PlotForm
            // 
            this.ClientSize = new System.Drawing.Size(854, 592);
            this.Controls.Add(this.pnlMain);
            this.Name = "PlotForm";
            this.Padding = new System.Windows.Forms.Padding(10, 10, 0, 10);
            this.Text = "PlotForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlotForm_FormClosing);
            this.Load += new System.EventHandler(this.PlotForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_paper)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_count)).EndInit();
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlRight.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridView_paper;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox_device;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDown_count;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBox_style;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBox_outDir;
        private System.Windows.Forms.Button button_select;
        private System.Windows.Forms.Button button_setFilename;
        private System.Windows.Forms.Button button_preview;
        private System.Windows.Forms.Button button_print;
        private System.Windows.Forms.TableLayoutPanel pnlMain;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label labSplit;
    }
}
