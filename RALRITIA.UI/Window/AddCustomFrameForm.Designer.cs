using System.Windows.Forms;
namespace RALRITIA.UI.Window
{
    partial class AddCustomFrameForm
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDown_extent = new System.Windows.Forms.NumericUpDown();
            this.comboBox_frame = new System.Windows.Forms.ComboBox();
            this.button_add = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_extent)).BeginInit();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 30);
            this.label1.TabIndex = 0;
            this.label1.Text = "基础图幅";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(3, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 30);
            this.label2.TabIndex = 2;
            this.label2.Text = "加长长度";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDown_extent
            // 
            this.pnlMain.SetColumnSpan(this.numericUpDown_extent, 2);
            this.numericUpDown_extent.DecimalPlaces = 3;
            this.numericUpDown_extent.Increment = new decimal(new int[] {
            125,
            0,
            0,
            196608});
            this.numericUpDown_extent.Location = new System.Drawing.Point(63, 35);
            this.numericUpDown_extent.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.numericUpDown_extent.Maximum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericUpDown_extent.Name = "numericUpDown_extent";
            this.numericUpDown_extent.Size = new System.Drawing.Size(154, 21);
            this.numericUpDown_extent.TabIndex = 3;
            // 
            // comboBox_frame
            // 
            this.pnlMain.SetColumnSpan(this.comboBox_frame, 2);
            this.comboBox_frame.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_frame.FormattingEnabled = true;
            this.comboBox_frame.Location = new System.Drawing.Point(63, 5);
            this.comboBox_frame.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.comboBox_frame.Name = "comboBox_frame";
            this.comboBox_frame.Size = new System.Drawing.Size(154, 20);
            this.comboBox_frame.TabIndex = 1;
            // 
            // button_add
            // 
            this.button_add.Location = new System.Drawing.Point(60, 93);
            this.button_add.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.button_add.Name = "button_add";
            this.button_add.Size = new System.Drawing.Size(77, 24);
            this.button_add.TabIndex = 4;
            this.button_add.Text = "添加";
            this.button_add.UseVisualStyleBackColor = true;
            this.button_add.Click += new System.EventHandler(this.button_add_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(143, 93);
            this.button_cancel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(77, 24);
            this.button_cancel.TabIndex = 5;
            this.button_cancel.Text = "取消";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.ColumnCount = 4;
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlMain.Controls.Add(this.label1, 0, 0);
            this.pnlMain.Controls.Add(this.label2, 0, 1);
            this.pnlMain.Controls.Add(this.comboBox_frame, 1, 0);
            this.pnlMain.Controls.Add(this.numericUpDown_extent, 1, 1);
            this.pnlMain.Controls.Add(this.button_add, 1, 3);
            this.pnlMain.Controls.Add(this.button_cancel, 2, 3);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(20, 20);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.RowCount = 5;
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMain.Size = new System.Drawing.Size(221, 122);
            this.pnlMain.TabIndex = 0;
            // 
            // AddCustomFrameForm
            // 
            this.ClientSize = new System.Drawing.Size(261, 162);
            this.Controls.Add(this.pnlMain);
            this.Name = "AddCustomFrameForm";
            this.Padding = new System.Windows.Forms.Padding(20);
            this.Text = "新增图幅";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_extent)).EndInit();
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private Label label1;
        private Label label2;
        private ComboBox comboBox_frame;
        private Button button_add;
        private Button button_cancel;
        private NumericUpDown numericUpDown_extent;
        private TableLayoutPanel pnlMain;
    }
}
