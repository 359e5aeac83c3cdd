/*
 * Shows short pop-up messages in the bottom-right corner of the primary screen on a dedicated UI
 * thread. Notify stores the latest message and signals an event. A single background thread,
 * started on the first call, waits on that event and runs a NotifyForm message loop for each
 * pending message, one form at a time. Each form fades in, waits, fades out and closes itself from
 * a thread-pool thread. That ends Application.Run and lets the worker wait for the next message.
 */
using RALRITIA.Common;
using RALRITIA.UI.Properties;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace RALRITIA.UI
{
    public class NotifyForm : Form
    {
        /// <summary>
        /// 线程门
        /// </summary>
        private static ManualResetEvent mre;
        /// <summary>
        /// 消息数据
        /// </summary>
        private static string s_message;
        /// <summary>
        /// 线程
        /// </summary>
        private static Thread s_thread;

        /// <summary>
        /// 消息标签
        /// </summary>
        private Label lblMessage;

        /// <summary>
        /// 构造函数
        /// </summary>
        public NotifyForm()
        {
            InitializeComponent();

            var rect = new Rectangle(0, 0, this.Width, this.Height);
            // Example: with a working area right edge of 1920 and bottom of 1040, a 300 by 180
            // form is placed at (1620, 860).
            rect.X = Screen.PrimaryScreen.WorkingArea.Right - rect.Width;
            rect.Y = Screen.PrimaryScreen.WorkingArea.Bottom - rect.Height;
            this.Location = rect.Location;

            Icon = Resources.logo;
            TopMost = true;

            this.lblMessage.Click += (s, e) =>
            {
                this.Close();
            };

            Text = Resources.main_menu_name;

            // The fade runs off the UI thread and sends each opacity change back to the form's
            // thread through SafeBeginInvoke.
            ThreadPool.QueueUserWorkItem(o =>
            {
                Animate();
            });
        }

        /// <summary>
        /// 单击事件
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            Close();
        }

        public string Message
        {
            set
            {
                lblMessage.Text = value;
            }
        }

        #region 静态方法

        /// <summary>
        /// 通知消息
        /// </summary>
        public static void Notify(string message)
        {
            // Only the first call creates the event, created already signalled, and the worker
            // thread.
            if (s_thread == null)
            {
                // 创建工作线程以及门线程
                mre = new ManualResetEvent(true);
                s_thread = new Thread(Start);
                // 启动工作线程
                s_thread.Start();
            }

            // A message sent while a form is still open overwrites s_message, so only the latest
            // one is shown after that form closes, once the worker sees the set event.
            s_message = message;

            // 打开门
            mre.Set();
        }
        #endregion

        #region 重写的方法
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// 工作线程启动
        /// </summary>
        private static void Start()
        {
            // 工作线程处理
            while (true)
            {
                // 线程等待 门
                mre.WaitOne();
                // Reset right after the wait so the next loop blocks until Notify signals again.
                // An empty message, already taken by an earlier form, just loops back to waiting.
                mre.Reset();

                if (!string.IsNullOrEmpty(s_message))
                {
                    // 创建当前窗体并显示(不会阻塞)
                    var notifyForm = new NotifyForm();
                    // 取出并重置 消息（一步完成，其间存入的消息不会丢失）
                    notifyForm.Message = Interlocked.Exchange(ref s_message, string.Empty);
                    // Blocks this worker until the form closes; the form's handle and message loop
                    // belong to this thread, not the caller's.
                    Application.Run(notifyForm);
                }
            }
        }
        #endregion

        /// <summary>
        /// 动画过程
        /// </summary>
        private void Animate()
        {
            var opacity = 0d;
            // Ten steps of 0.1 every 100 ms raise opacity to about 1.0 over roughly one second. It
            // holds three seconds, then falls back over another second before closing.
            for (var i = 0; i < 10; i++)
            {
                opacity += 0.1;
                Thread.Sleep(100);
                UtilityHelper.SafeBeginInvoke(this, () =>
                {
                    Opacity = opacity;
                });
            }

            // If the user clicked the form closed during the fade, the remaining steps are
            // skipped.
            if (this.IsDisposed)
            {
                return;
            }

            Thread.Sleep(3000);

            if (this.IsDisposed)
            {
                return;
            }

            for (var i = 0; i < 10; i++)
            {
                opacity -= 0.1;
                Thread.Sleep(100);
                UtilityHelper.SafeBeginInvoke(this, () =>
                {
                    Opacity = opacity;
                });
            }

            if (this.IsDisposed)
            {
                return;
            }

            UtilityHelper.SafeBeginInvoke(this, () =>
            {
                Close();
            });
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyForm));
            this.lblMessage = new Label();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = DockStyle.Fill;
            this.lblMessage.Location = new Point(10, 10);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(265, 140);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Message";
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // NotifyForm
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(285, 160);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotifyForm";
            this.Opacity = 0d;
            this.Padding = new System.Windows.Forms.Padding(10);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "云建筑插件";
            this.ResumeLayout(false);
        }
    }
}
