/*
 * Edits the export file-name pattern held by a FileNameFormat that the caller passes in. Init
 * turns the stored indexed pattern into the named form for the text box and fills the variable
 * list. Picking a variable inserts its named placeholder into the text. OK turns the text back
 * into the indexed form on that same object and persists it. Cancel only closes, so the object and
 * the settings keep the earlier pattern.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALRITIA.Common;
using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Window
{
    /// <summary>
    /// Dialog for the export file-name pattern. The text box shows named placeholders such as {图号},
    /// while the stored pattern uses indexed ones such as {0}.
    /// </summary>
    public class SetFileNameForm : ToolFormBase
    {
        /// <summary>
        /// Shared with the caller: RefreshFormat on OK changes this instance, so the caller sees
        /// the new Format after the dialog closes.
        /// </summary>
        private FileNameFormat _fileNameFormat;

        private IContainer components;
        private Label labTip;
        private TextBox textBox_filename;
        private Label label_insertVar;
        private Button button_ok;
        private Button button_cancel;
        private ComboBox comboBox_var;
        private TableLayoutPanel tableLayoutPanel1;

        public SetFileNameForm(FileNameFormat fileNameFormat)
        {
            // Must come first, because Init sets text on the controls created here.
            InitializeComponent();

            // Assigned before Init, which reads Format and GetVarName from it.
            this._fileNameFormat = fileNameFormat;

            Init();
        }

        private void Init()
        {
            // The title joins two resource strings with a hyphen, such as the menu name followed
            // by the setting name.
            Text = string.Format("{0}-{1}", RALRITIA.UI.Properties.Resources.main_menu_name, RALRITIA.UI.Properties.Resources.setPlotFileName);

            labTip.Text = RALRITIA.UI.Properties.Resources.descSetFileName;
            label_insertVar.Text = RALRITIA.UI.Properties.Resources.insertVar;
            button_ok.Text = RALRITIA.UI.Properties.Resources.confirm;
            button_cancel.Text = RALRITIA.UI.Properties.Resources.Cancel;

            comboBox_var.Items.Clear();
            // These items must match FileNameFormat.GetVarName, or inserted placeholders are not
            // turned back into indices on save.
            comboBox_var.Items.Add("图号");
            comboBox_var.Items.Add("图名");
            comboBox_var.MouseWheel += ComboBox_var_MouseWheel;

            // Converts the stored form to the displayed form: "{0}_{1}" shows as "{图号}_{图名}".
            string format = _fileNameFormat.Format;
            // Replace changes every occurrence, so "{0}{0}" shows as "{图号}{图号}", while text with
            // no indexed placeholders is shown unchanged.
            for (int i = 0; i < FileNameFormat.VAR_NUM; i++)
            {
                string varName = _fileNameFormat.GetVarName(i);
                format = format.Replace("{" + i + "}", "{" + varName + "}");
            }

            textBox_filename.Text = format;
        }

        /// <summary>
        /// Marking the wheel handled keeps scrolling from changing the selection, which would
        /// insert a placeholder.
        /// </summary>
        private void ComboBox_var_MouseWheel(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs)e).Handled = true;
        }

        private void textBox_filename_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Inserts the chosen placeholder at the caret, or replaces the selected text.
        /// </summary>
        private void comboBox_var_SelectedIndexChanged(object sender, EventArgs e)
        {
            string varName = comboBox_var.SelectedItem as string;
            // Clearing the pick below raises this again with no item.
            if (varName == null)
                return;
            string text = textBox_filename.Text;
            string insertText = "{" + varName + "}";
            if (textBox_filename.SelectionLength == 0)
            {
                // With no selection, SelectionStart is the caret. Example: text "a-b" with the
                // caret at 1 gives "a{图号}-b".
                textBox_filename.Text = text.Insert(textBox_filename.SelectionStart, insertText);
            }
            else
            {
                // Example: text "ab" with selection start 1 and length 1 gives "a{图名}" when 图名 is
                // chosen.
                textBox_filename.Text = text.Substring(0, textBox_filename.SelectionStart)
                    + insertText
                    + text.Substring(textBox_filename.SelectionStart + textBox_filename.SelectionLength);
            }
            // Cleared, so that picking the same variable again inserts it again.
            comboBox_var.SelectedIndex = -1;
        }

        private void SetFileNameForm_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // Must run before Save, which writes whatever pattern is held. Cancel closes without
            // saving.
            _fileNameFormat.RefreshFormat(textBox_filename.Text);
            // Writes the pattern into the NBSettings instance and then saves those settings.
            _fileNameFormat.Save();
            Close();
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
        /// Builds a table of six columns and five rows: the tip spans row 0, the label and list sit
        /// in row 1, the text box spans row 2, and OK and Cancel take columns 3 and 4 of row 3.
        /// Init replaces the texts set here with resource strings.
        /// </summary>
        private void InitializeComponent()
        {
            labTip = new Label();
            textBox_filename = new TextBox();
            label_insertVar = new Label();
            button_ok = new Button();
            button_cancel = new Button();
            comboBox_var = new ComboBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labTip
            // 
            tableLayoutPanel1.SetColumnSpan(labTip, 5);
            labTip.Dock = DockStyle.Fill;
            labTip.Location = new Point(3, 0);
            labTip.Name = "labTip";
            labTip.Size = new Size(577, 30);
            labTip.TabIndex = 0;
            labTip.Text = "在下方编辑区域输入文本，插入公式{图号}_{图名}，返回的图名为“图号_图名”";
            labTip.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBox_filename
            // 
            tableLayoutPanel1.SetColumnSpan(textBox_filename, 5);
            textBox_filename.Dock = DockStyle.Fill;
            textBox_filename.Location = new Point(3, 65);
            textBox_filename.Margin = new Padding(3, 5, 3, 5);
            textBox_filename.Name = "textBox_filename";
            textBox_filename.Size = new Size(577, 21);
            textBox_filename.TabIndex = 3;
            textBox_filename.Click += new EventHandler(textBox_filename_Click);
            // 
            // label_insertVar
            // 
            label_insertVar.Dock = DockStyle.Fill;
            label_insertVar.Location = new Point(3, 30);
            label_insertVar.Name = "label_insertVar";
            label_insertVar.Size = new Size(54, 30);
            label_insertVar.TabIndex = 1;
            label_insertVar.Text = "插入变量";
            label_insertVar.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // button_ok
            // 
            button_ok.Location = new Point(426, 93);
            button_ok.Name = "button_ok";
            button_ok.Size = new Size(74, 24);
            button_ok.TabIndex = 4;
            button_ok.Text = "确定";
            button_ok.UseVisualStyleBackColor = true;
            button_ok.Click += new EventHandler(button_ok_Click);
            // 
            // button_cancel
            // 
            button_cancel.Location = new Point(506, 93);
            button_cancel.Name = "button_cancel";
            button_cancel.Size = new Size(74, 24);
            button_cancel.TabIndex = 5;
            button_cancel.Text = "取消";
            button_cancel.UseVisualStyleBackColor = true;
            button_cancel.Click += new EventHandler(button_cancel_Click);
            // 
            // comboBox_var
            // 
            comboBox_var.Dock = DockStyle.Fill;
            comboBox_var.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox_var.FormattingEnabled = true;
            comboBox_var.Location = new Point(63, 35);
            comboBox_var.Margin = new Padding(3, 5, 3, 5);
            comboBox_var.Name = "comboBox_var";
            comboBox_var.Size = new Size(94, 20);
            comboBox_var.TabIndex = 2;
            comboBox_var.SelectedIndexChanged += new EventHandler(comboBox_var_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 6;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(labTip, 0, 0);
            tableLayoutPanel1.Controls.Add(button_cancel, 4, 3);
            tableLayoutPanel1.Controls.Add(comboBox_var, 1, 1);
            tableLayoutPanel1.Controls.Add(button_ok, 3, 3);
            tableLayoutPanel1.Controls.Add(label_insertVar, 0, 1);
            tableLayoutPanel1.Controls.Add(textBox_filename, 0, 2);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(20, 20);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(583, 121);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // SetFileNameForm
            // 
            BackColor = SystemColors.Control;
            ClientSize = new Size(623, 161);
            this.Controls.Add(tableLayoutPanel1);
            this.Name = "SetFileNameForm";
            this.Padding = new Padding(20);
            Text = "SetFileNameForm";
            FormClosed += new FormClosedEventHandler(SetFileNameForm_FormClosed);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
