/*
 * Runs frame recognition from a form. A start click reloads the frame collection, saves the three
 * switches to NBSettings, calls ISmartFrame.SmartInsertFrame with OnProgress as callback and lists
 * the frames found. Both buttons are disabled during the run and re-enabled in finally. An
 * exception from recognition leaves the list empty and Count unchanged, and propagates from the
 * click handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RALRITIA.Common;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Properties;

namespace RALRITIA.UI.Window
{
    /// <summary>
    /// 智能识图: runs the recognition with its progress and lists the frames found by name and
    /// count. The switches are saved in NBSettings before each run.
    /// </summary>
    public class SmartInsertFrameForm : ToolFormBase
    {
        /// <summary>
        /// Set once in the constructor; every run goes through it.
        /// </summary>
        private ISmartFrame _smartFrame;

        #region private defines
        private CheckBox checkBox_wucha;
        private CheckBox checkBox_rotation;
        private CheckBox checkBox_bounds;
        private ProgressBar progressBar;
        private Label label_found;
        private ListBox listBox_result;
        private Button button_start;
        private Button button_close;
        #endregion

        /// <summary>
        /// 识别到的图框总数（含已标记的图框）
        /// </summary>
        public int Count { get; private set; }

        public SmartInsertFrameForm(ISmartFrame smartFrame)
        {
            _smartFrame = smartFrame;
            InitializeComponent();
            Text = $@"{Resources.main_menu_name}-{Resources.smart_insert_frame}";
            checkBox_wucha.Checked = NBSettings.Instance.SmartFrameEnableWucha;
            checkBox_rotation.Checked = NBSettings.Instance.SmartFrameEnableAdjustRotation;
            checkBox_bounds.Checked = NBSettings.Instance.SmartFrameEnableBoundsAndRect;
        }

        private void button_start_Click(object sender, EventArgs e)
        {
            // 识别时按图框集合匹配, 集合为空则什么也找不到
            FrameCollection.Instance.ReadFromFile();

            NBSettings.Instance.SmartFrameEnableWucha = checkBox_wucha.Checked;
            NBSettings.Instance.SmartFrameEnableAdjustRotation = checkBox_rotation.Checked;
            NBSettings.Instance.SmartFrameEnableBoundsAndRect = checkBox_bounds.Checked;
            // A failed save is only logged, and the run still goes ahead.
            try
            {
                NBSettings.Instance.Save();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("保存设置失败", ex);
            }

            // Recognition pumps messages, so without this a second start or a close could be
            // clicked mid-run.
            button_start.Enabled = false;
            button_close.Enabled = false;
            listBox_result.Items.Clear();
            try
            {
                // SmartFrame runs on the CAD thread and pumps messages itself, so the progress
                // shows while it works.
                var result = _smartFrame.SmartInsertFrame(OnProgress) ?? new SortedList<string, int>();
                foreach (var item in result)
                {
                    // Unknown IDs show as the raw key. For {A: 2, B: 1} with only A named P, the
                    // list reads P × 2 and B × 1, and Count is 3.
                    var frame = FrameCollection.Instance.FirstOrDefault(f => f.ID == item.Key);
                    listBox_result.Items.Add($"{(frame == null ? item.Key : frame.Name)} × {item.Value}");
                }
                Count = result.Values.Sum();
                label_found.Text = $"共识别到 {Count} 个图框";
            }
            finally
            {
                button_start.Enabled = true;
                button_close.Enabled = true;
            }
        }

        private void OnProgress(FrameReadProgressEventArgs e)
        {
            // Maximum is at least 1 so a TotalCount of 0 still gives a valid bar. Value is capped
            // at Maximum because a ProgressBar throws for a value above it, so a total of 50 with
            // a current count of 60 shows full.
            progressBar.Maximum = Math.Max(e.TotalCount, 1);
            progressBar.Value = Math.Min(e.CurrentCount, progressBar.Maximum);
            label_found.Text = $"已找到 {e.ReadCount} 个图框";
        }

        private void button_close_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region designer

        private void InitializeComponent()
        {
            this.checkBox_wucha = new System.Windows.Forms.CheckBox();
            this.checkBox_rotation = new System.Windows.Forms.CheckBox();
            this.checkBox_bounds = new System.Windows.Forms.CheckBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label_found = new System.Windows.Forms.Label();
            this.listBox_result = new System.Windows.Forms.ListBox();
            this.button_start = new System.Windows.Forms.Button();
            this.button_close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBox_wucha
            // 
            this.checkBox_wucha.AutoSize = true;
            this.checkBox_wucha.Location = new System.Drawing.Point(12, 12);
            this.checkBox_wucha.Name = "checkBox_wucha";
            this.checkBox_wucha.TabIndex = 0;
            this.checkBox_wucha.Text = "允许误差（按整数比例匹配）";
            // 
            // checkBox_rotation
            // 
            this.checkBox_rotation.AutoSize = true;
            this.checkBox_rotation.Location = new System.Drawing.Point(12, 36);
            this.checkBox_rotation.Name = "checkBox_rotation";
            this.checkBox_rotation.TabIndex = 1;
            this.checkBox_rotation.Text = "按图块形状调整旋转方向";
            // 
            // checkBox_bounds
            // 
            this.checkBox_bounds.AutoSize = true;
            this.checkBox_bounds.Location = new System.Drawing.Point(12, 60);
            this.checkBox_bounds.Name = "checkBox_bounds";
            this.checkBox_bounds.TabIndex = 2;
            this.checkBox_bounds.Text = "找不到外框时使用图块范围";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 88);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(340, 18);
            this.progressBar.TabIndex = 3;
            // 
            // label_found
            // 
            this.label_found.Location = new System.Drawing.Point(12, 110);
            this.label_found.Name = "label_found";
            this.label_found.Size = new System.Drawing.Size(340, 18);
            this.label_found.TabIndex = 4;
            this.label_found.Text = "已找到 0 个图框";
            // 
            // listBox_result
            // 
            this.listBox_result.Location = new System.Drawing.Point(12, 132);
            this.listBox_result.Name = "listBox_result";
            this.listBox_result.Size = new System.Drawing.Size(340, 150);
            this.listBox_result.TabIndex = 5;
            // 
            // button_start
            // 
            this.button_start.Location = new System.Drawing.Point(196, 292);
            this.button_start.Name = "button_start";
            this.button_start.Size = new System.Drawing.Size(75, 24);
            this.button_start.TabIndex = 6;
            this.button_start.Text = "开始识别";
            this.button_start.Click += new System.EventHandler(this.button_start_Click);
            // 
            // button_close
            // 
            this.button_close.Location = new System.Drawing.Point(277, 292);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(75, 24);
            this.button_close.TabIndex = 7;
            this.button_close.Text = "关闭";
            this.button_close.Click += new System.EventHandler(this.button_close_Click);
            // 
            // SmartInsertFrameForm
            // 
            this.AcceptButton = this.button_start;
            this.CancelButton = this.button_close;
            this.ClientSize = new System.Drawing.Size(364, 328);
            this.Controls.Add(this.checkBox_wucha);
            this.Controls.Add(this.checkBox_rotation);
            this.Controls.Add(this.checkBox_bounds);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.label_found);
            this.Controls.Add(this.listBox_result);
            this.Controls.Add(this.button_start);
            this.Controls.Add(this.button_close);
            this.Name = "SmartInsertFrameForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
