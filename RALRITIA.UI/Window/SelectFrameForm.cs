/*
 * Lets the user pick a frame definition, a drawing scale and a rotation, then places that frame in
 * the drawing again and again through the jigger until a drag is cancelled or fails. Init loads
 * the shared FrameCollection from file and restores the last scale and rotation from NBSettings,
 * and closing writes them back. Choosing a frame with the OK button or a double-click hides the
 * form for the placing loop and shows it again afterward. After a placement, SelectRegionForm may
 * open to mark a missing title or number region, and frames added through AddCustomFrameForm join
 * the collection and are saved at once.
 */
using RALRITIA.Common;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Properties;
using System;
using System.Windows.Forms;
using DormeLix.Presenter.Geometry;

namespace RALRITIA.UI.Window
{
    public partial class SelectFrameForm : ToolFormBase
    {
        private IJigger _jigger;
        private IDatabase _database;
        /// <summary>
        /// The shared singleton; Add and Save here change the same collection that SelectRegionForm
        /// receives.
        /// </summary>
        private FrameCollection _frameCollection = FrameCollection.Instance;
        public IMessageDisplayer Displayer { get; set; }
        /// <summary>
        /// Reset to true at the start of each LoopLocateFrame; once the user cancels
        /// SelectRegionForm it turns false, so no more region forms appear for the rest of that
        /// loop.
        /// </summary>
        private bool _popupSelectRegionForm = true;

        public SelectFrameForm(IDatabase db, IJigger jigger)
        {
            InitializeComponent();
            this._database = db;
            this._jigger = jigger;
            this.Init();
        }

        private void Init()
        {
            // 注册快捷键
            this.KeyPreview = true;

            // 国际化
            this.label_newFrame.Text = Resources.newFrame;
            this.button_OK.Text = Resources.confirm;
            this.label2.Text = Resources.paperScale;
            this.label3.Text = Resources.rotate;
            this.label4.Text = Resources.degree;

            this.comboBox_degree.Items.Add(0);
            this.comboBox_degree.Items.Add(90);
            this.comboBox_degree.Items.Add(180);
            this.comboBox_degree.Items.Add(270);
            // The saved Rotation's integer value is used directly as an item index, and
            // FormClosing stores the index back as a Rotation, so the item order 0, 90, 180, 270
            // must match the enum's values.
            this.comboBox_degree.SelectedIndex = (int)NBSettings.Instance.LastFrameRotation;

            this.Text = String.Format("{0}-{1}", Resources.main_menu_name, Resources.selectFrame);

            // 获取图幅
            this._frameCollection.ReadFromFile();
            this.RefreshFrameList();

            // NumericUpDown rejects a value outside its range, here 0 to 10000, with
            // ArgumentOutOfRangeException.
            this.numericUpDown_scale.Value = NBSettings.Instance.PaperScale;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // 获取框选点
            var frame = listBox_frames.SelectedItem as Frame;
            if (frame == null)
            {
                return;
            }
            this.LoopLocateFrame(frame);
        }

        private void label_newFrame_Click(object sender, EventArgs e)
        {
            try
            {
                var addForm = new AddCustomFrameForm
                {
                    ShowInTaskbar = false,
                    Displayer = this.Displayer
                };
                // Subscribed before the modal ShowDialog, so each frame the dialog appends reaches
                // the list and the file at once; Dispose follows because a form shown with
                // ShowDialog is not disposed when it closes.
                addForm.OnAppendFrame += new OnAppendFrameEventHandler(this.AddForm_OnAppendFrame);
                addForm.ShowDialog();
                addForm.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Default.Warn(ex);
                this.Displayer?.Console(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the drag was cancelled or failed. Returns false after a
        /// frame is placed, which makes LoopLocateFrame start another placement.
        /// </summary>
        private bool LocateFrame(Frame selected, IUserInteraction userInteraction)
        {
            // 获取页面范围
            this.Hide();

            int paperWidth, paperHeight;
            FrameQuerier.GetSize(selected.Size, selected.Extent, out paperWidth, out paperHeight);
            Logger.Default.InfoFormat("New frame. Size:{0}; Extent:{1}.", paperWidth, paperHeight);

            // 开始定位
            Point3D mousePt = this._database.ScreenToWCS(Control.MousePosition);
            var scale = GetScale();
            // The dragged rectangle is the paper size times the scale: a paper width of 841 at
            // scale 100 gives 84100 drawing units.
            var status = this._jigger.DragRectangle(mousePt, paperWidth * scale, paperHeight * scale, GetRotation(), scale, selected, out Rectangle resultRect);

            // Cancel and Error both fall through to return true, which ends the loop; any other
            // status counts as a placed frame.
            switch (status)
            {
                case JiggerStatus.Cancel:
                    break;
                case JiggerStatus.Error:
                    break;
                default:
                    Logger.Default.DebugFormat("Frame position. LB:{0}; RT:{1}.", resultRect.LeftBottom, resultRect.RightTop);

                    // The region form opens only when the setting allows it, it was not cancelled
                    // earlier in this loop, and the frame still lacks a title or number region.
                    if (NBSettings.Instance.PopupSelectRegionForm && _popupSelectRegionForm)
                    {

                        // 标题区和编号区没标定
                        if (selected.RelNumberRect == null || selected.RelTitleRect == null)
                        {
                            // 绘制图签区和编号区
                            var regionForm = new SelectRegionForm(this._database, this._jigger, selected, this._frameCollection, resultRect, GetRotation())
                            {
                                ShowInTaskbar = false,
                                Displayer = this.Displayer
                            };
                            regionForm.ShowDialog();
                            _popupSelectRegionForm = !regionForm.Cancelled;
                            regionForm.Dispose();
                        }
                    }
                    // False tells LoopLocateFrame to start another placement of the same frame.
                    return false;
            }
            return true;
        }

        private Rotation GetRotation()
        {
            // Items were added as boxed ints, so this unboxing works; any value other than the
            // four angles throws.
            int degree = (int)this.comboBox_degree.SelectedItem;
            if (degree == 0)
                return Rotation.Rotation0;
            else if (degree == 90)
                return Rotation.Rotation90;
            else if (degree == 180)
                return Rotation.Rotation180;
            else if (degree == 270)
                return Rotation.Rotation270;
            else
                throw new ArgumentOutOfRangeException("无法解析的角度");

        }

        private double GetScale()
        {
            return Convert.ToDouble(this.numericUpDown_scale.Value);
        }

        private void AddForm_OnAppendFrame(object sender, Frame frame)
        {
            if (frame != null)
            {
                this._frameCollection.Add(frame);
                this.RefreshFrameList();
                this._frameCollection.Save();
            }
        }

        private void RefreshFrameList()
        {
            this.listBox_frames.Items.Clear();
            foreach (var frame in this._frameCollection)
            {
                this.listBox_frames.Items.Add(frame);
            }
        }

        private void listBox_frames_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double-click on blank space below the items is ignored even if an item is still
            // selected.
            if (this.listBox_frames.IndexFromPoint(e.Location) == System.Windows.Forms.ListBox.NoMatches)
                return;

            // 获取选中图幅
            var frame = listBox_frames.SelectedItem as Frame;
            if (frame == null)
                return;

            this.LoopLocateFrame(frame);
        }

        /// <summary>
        /// Keeps placing the selected frame until LocateFrame reports a cancel or an error.
        /// </summary>
        private void LoopLocateFrame(Frame selected)
        {
            try
            {
                _popupSelectRegionForm = true; // 重置状态
                bool isFinished = false;
                // 重复画图签
                while (isFinished == false)
                {
                    // Each pass hides the form and waits for one drag; the loop ends only on
                    // Cancel or Error, or through an exception caught below.
                    isFinished = this.LocateFrame(selected, null);
                }
                this.Show();
            }
            catch (Exception ex)
            {
                Logger.Default.Warn(ex);
                this.Displayer?.Console(ex.Message);
                // LocateFrame hid the form; a failed placement shows it again.
                this.Show();
            }
        }

        private void SelectFrameForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Reached even when a child control has focus, because Init turns on KeyPreview.
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private void SelectFrameForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // The decimal cast drops any fraction; any exception here is swallowed so closing
                // always goes on.
                NBSettings.Instance.PaperScale = (int)this.numericUpDown_scale.Value;
                NBSettings.Instance.LastFrameRotation = (Rotation)this.comboBox_degree.SelectedIndex;
            }
            catch (Exception)
            {
                
            }
        }
    }
}
