/*
 * Dialog for picking two regions of a drawing frame, a title region and a number region, and
 * storing them on the frame relative to the frame rectangle. The constructor stores the database,
 * jigger, frame and rotation, replaces the designer texts with resource strings, and shows
 * whatever text already lies in the regions stored on the frame. Each select button hides the
 * form, lets the user drag a window, and shows the text found there. OK converts the picked world
 * rectangles to frame-relative ones and saves the frame collection. Every close writes the "never
 * popup" setting.
 */
using System.Linq;
using RALRITIA.Common;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Properties;
using System;
using System.Windows.Forms;
using Rectangle = DormeLix.Presenter.Geometry.Rectangle;

namespace RALRITIA.UI.Window
{
    public partial class SelectRegionForm : ToolFormBase
    {
        /// <summary>
        /// The constructor already reads region text, and an object initializer sets this only
        /// after the constructor has run, so errors raised there are logged but never shown on the
        /// console.
        /// </summary>
        public IMessageDisplayer Displayer { get; set; }

        private IJigger _jigger;
        private IDatabase _database;
        private FrameCollection _frameCollection;
        private Frame _frame;
        private Rectangle _frameRect;
        /// <summary>
        /// These stay null until the user picks a region, so OK only overwrites the regions that
        /// were actually reselected.
        /// </summary>
        private Rectangle _titleRect, _numberRect;
        private Rotation _rotation;
        /// <summary>
        /// Only the cancel button sets this; closing the window any other way leaves it false.
        /// </summary>
        public bool Cancelled { get; private set; }

        public SelectRegionForm(IDatabase db, IJigger jigger, Frame frame, FrameCollection frameCollection, Rectangle frameRect, Rotation rotation)
        {
            InitializeComponent();
            _database = db;
            _jigger = jigger;
            _frameCollection = frameCollection;
            _frame = frame;
            _frameRect = frameRect;
            _rotation = rotation;
            Cancelled = false;
            // This must run after InitializeComponent, because it replaces the designer texts.
            Init();
            ReadContent(frame, frameRect);
        }

        void Init()
        {
            Text = string.Format("{0}-{1}", Resources.main_menu_name, Resources.selectNameAndSize);
            label1.Text = Resources.selectNameRegion;
            label2.Text = Resources.selectSizeRegion;
            labtRegionComment.Text = Resources.selectRegionComment;
            labClickWhenDisabled.Text = Resources.rightClickWhenDisabled;
            button_name.Text = Resources.selectRegion;
            button_size.Text = Resources.selectRegion;
            button_ok.Text = Resources.confirm;
            button_cancel.Text = Resources.notToday;
            checkBox_neverPopup.Text = Resources.neverPopup;
        }

        void ReadContent(Frame frame, Rectangle frameRect)
        {
            //显示不再提示为false的按钮
            checkBox_neverPopup.Checked = !NBSettings.Instance.PopupSelectRegionForm;
            // There are two separate try blocks, so a failure on the title region still lets the
            // number region load.
            try
            {
                // A null relative rectangle means no region is stored yet, and the text box stays
                // empty.
                if (frame.RelTitleRect != null)
                {
                    var titleRect = frame.GetTitleRect(_frameRect,
                        _rotation);

                    var texts = _database.SelectTexts(titleRect.LeftBottom, titleRect.RightTop);
                    textBox_name.Text = ConvertToOneString(texts);
                }
            }
            catch (Exception e)
            {
                Logger.Default.Warn(e);
                Displayer?.Console(e.Message);
            }

            try
            {
                if (frame.RelNumberRect != null)
                {
                    var numberRect = frame.GetNumberRect(_frameRect,
                        _rotation);
                    var texts = _database.SelectTexts(numberRect.LeftBottom, numberRect.RightTop);
                    textBox_size.Text = ConvertToOneString(texts);
                }
            }
            catch (Exception e)
            {
                Logger.Default.Warn(e);
                Displayer?.Console(e.Message);
            }
        }

        string SelectTextInRegion(out Rectangle rect)
        {
            if (_jigger.SelectWindow(out rect))
            {
                 
                var texts = _database.SelectTextsInView(rect.LeftBottom, rect.RightTop);
                return ConvertToOneString(texts);
            }
            return string.Empty;
        }

        string ConvertToOneString(System.Collections.Generic.IEnumerable<TextData> texts)
        {
            string oneString = string.Empty;
            // Texts are ordered top line first and joined with no separator. For example, "A" at
            // Y=20 and "B" at Y=10 give "AB". Texts with equal Y keep their input order, because
            // the sort is stable.
            texts = Enumerable.OrderByDescending(texts, t => t.Position.Y);
            foreach (var text in texts)
            {
                oneString += text.Text;
            }
            return oneString;
        }

        private void button_name_Click(object sender, EventArgs e)
        {
            // The hide, select and show steps run inside the interaction scope. Exceptions are
            // caught so that the form is shown again.
            using (_database.CreateUserInteraction(this))
            {
                this.Hide();
                try
                {
                    textBox_name.Text = SelectTextInRegion(out _titleRect);
                }
                catch (Exception ex)
                {
                    Logger.Default.Warn(ex);
                    Displayer?.Console(ex.Message);
                }

                Show();
            }
        }

        private void button_size_Click(object sender, EventArgs e)
        {
            using (_database.CreateUserInteraction(this))
            {
                this.Hide();

                try
                {
                    textBox_size.Text = SelectTextInRegion(out _numberRect);
                }
                catch (Exception ex)
                {
                    Logger.Default.Warn(ex);
                    Displayer?.Console(ex.Message);
                }
                Show();
            }
        }

        private void SelectRegionForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // This runs on every close, including cancel, so the check box state is always
                // saved.
                NBSettings.Instance.PopupSelectRegionForm = !checkBox_neverPopup.Checked;
                NBSettings.Instance.Save();
            }
            catch (Exception ex)
            {
                Logger.Default.Warn(ex);
                Displayer?.Console(ex.Message);
            }

        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            Cancelled = true;
            Close();
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            try
            {
                // The stored regions are relative to the frame rectangle, so world points are
                // converted with the frame rectangle and rotation that were passed in.
                if (_titleRect != null)
                {
                    _frame.SetRelTitleRect(new Rectangle
                    {
                        LeftBottom = _titleRect.LeftBottom.WCSToRelative(_frameRect),
                        RightTop =  _titleRect.RightTop.WCSToRelative(_frameRect)
                    }, _rotation);
                }
                if (_numberRect != null)
                {
                    _frame.SetRelNumberRect(new Rectangle
                    {
                        LeftBottom = _numberRect.LeftBottom.WCSToRelative(_frameRect),
                        RightTop = _numberRect.RightTop.WCSToRelative(_frameRect)
                    }, _rotation);
                }
                // The collection is saved even when neither region was picked.
                _frameCollection.Save();
                Close();
            }
            catch (Exception ex)
            {
                Logger.Default.Warn(ex);
                Displayer?.Console(ex.Message);
                // The form closes even after a failure, and any region already set on the frame
                // before the error stays in memory.
                Close();
            }
        }

        /// <summary>
        /// Translation only, with no rotation: origin (100,50,0) plus local (5,5,0) gives
        /// (105,55,0).
        /// </summary>
        private static DormeLix.Presenter.Geometry.Point3D LocalToWCS(DormeLix.Presenter.Geometry.Point3D origin, DormeLix.Presenter.Geometry.Point3D local)
        {
            return new DormeLix.Presenter.Geometry.Point3D(origin.X + local.X, origin.Y + local.Y, origin.Z + local.Z);
        }
    }
}
