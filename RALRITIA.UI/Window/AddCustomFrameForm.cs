/*
 * Lets the user pick a base frame size and an extension length, then raises OnAppendFrame with a
 * Frame built from both. Init fills the list and selects its first entry, so the FrameSize cast
 * always has an item to read.
 */
using System;
using System.Windows.Forms;
using RALRITIA.Common;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Properties;

namespace RALRITIA.UI.Window
{
    public partial class AddCustomFrameForm : ToolFormBase
    {
        public IMessageDisplayer Displayer { get; set; }


        public FrameSize FrameSize => (FrameSize) comboBox_frame.SelectedItem;

        /// <summary>
        /// The spinner steps by 0.125 up to 2, so the value times 8 gives a whole count from 0 to
        /// 16, e.g. 0.375 * 8 = 3.
        /// </summary>
        public FrameExtent FrameExtent
            => (FrameExtent) Convert.ToInt32(Math.Round(numericUpDown_extent.Value*8));

        public event OnAppendFrameEventHandler OnAppendFrame;

        public AddCustomFrameForm()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            Text = $@"{Resources.main_menu_name}-{Resources.newFrame}";
            label1.Text = Resources.baseFrame;
            label2.Text = Resources.extent;
            button_add.Text = Resources.add;
            button_cancel.Text = Resources.Cancel;
            comboBox_frame.Items.Clear();
            // Adds every FrameSize value from 0 up to and including A4.
            for (int i = 0; i <= (int)FrameSize.A4; i++)
            {
                comboBox_frame.Items.Add((FrameSize) i);
            }
            comboBox_frame.SelectedIndex = 0;
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button_add_Click(object sender, EventArgs e)
        {
            try
            {
                // A handler exception is logged and shown, and the form still closes.
                OnAppendFrame?.Invoke(this, new Frame {Size = FrameSize, Extent = FrameExtent});
            }
            catch (Exception exception)
            {
                Logger.Default.Warn(exception);
                Displayer?.Console(exception.Message);
            }
            Close();
        }
    }
}
