/*
 * Collects free-text feedback and uploads it on a thread-pool thread through LogUploader. Three
 * fields are shared by the UI thread, the worker and the upload callback: _submitting, _submitSuc
 * and _lastSuccessTime. UpdateStatus derives every control's visibility and enabled state from
 * those flags, and background code reaches it only through SafeBeginInvoke. On success the form
 * shows a confirmation for one second and closes with OK; on failure it shows a message and keeps
 * the text for a retry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using RALRITIA.Common;
using RALRITIA.UI.Properties;
using RALRITIA.Connection;
using RALRITIA.Common.LoggingV2;

namespace RALRITIA.UI.Window
{
    public partial class FeedbackForm : ToolFormBase
    {
        public FeedbackForm()
        {
            InitializeComponent();
            // This must run after InitializeComponent because it replaces designer text with
            // resource strings and hooks controls created there.
            InitPartial();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            txbContent.Focus();
        }

        private void InitPartial()
        {
            this.SuspendLayout();

            Text = string.Format("{0}-{1}", Resources.main_menu_name, Resources.feedback);
            btnCancel.Text = Resources.Cancel;
            btnSubmit.Text = Resources.Submit;
            lblSuccess.Text = Resources.FeedbackSumitted;
            lblSubmiting.Text = Resources.Submitting;

            // The designer's placeholder message is cleared, so no error shows at start.
            lblMessage.Text = string.Empty;
            txbContent.Text = string.Empty;

            txbContent.TextChanged += OnContentChanged;
            btnCancel.Click += OnCancelSubmit;
            btnSubmit.Click += OnSubmit;
            // pnlTip lies over the top of the text box, so clicks on the tip are passed on as
            // focus.
            pnlTip.Click += OnTipClick;

            // Called once by hand so the empty-content state applies before any typing: the tip is
            // shown and Submit is disabled.
            OnContentChanged(txbContent, EventArgs.Empty);

            this.ResumeLayout(false);
        }

        private void OnTipClick(object sender, EventArgs e)
        {
            txbContent.Focus();
        }

        private void OnSubmit(object sender, EventArgs e)
        {
            if (!SessionManager.Instance.IsLogin)
            {
                MessageBox.Show(
                    this,
                    Resources.not_login,
                    Resources.UpdateCheck,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                    );
                return;
            }
            else if ((DateTime.Now - _lastSuccessTime) < TimeSpan.FromSeconds(10))
            {
                this.ShowExceptionLabel(Resources.DoNotSubmitFrequentTryLater);
                return;
            }

            // The flags are set and applied before the worker is queued, so Submit is already
            // disabled and a second click cannot start another upload.
            _submitting = true;
            _submitSuc = false;
            UpdateStatus();
            ShowExceptionLabel(string.Empty);
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    User u = AppHelper.AppInfo?.UserInfo?.User;
                    if (u != null)
                    {
                        LogUploader.Init(u.userId, u.trueName);
                    }

                    // The first call passes a null id, the text and the completion callback. A
                    // non-empty returned id triggers a follow-up call on that id with empty text
                    // and no callback.
                    string fileID = LogUploader.UploadLogFile(null, UploadLogParameter.LogType.Feedback, txbContent.Text, true, OnUploadFeedBackEnd);
                    if (!string.IsNullOrEmpty(fileID))
                    {
                        UtilityHelper.OnlyTry(() =>
                        {
                            LogUploader.UploadLogFile(fileID, UploadLogParameter.LogType.Feedback, "", false, null);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Failure on the worker thread: the flag is cleared, and the UI changes are
                    // marshalled back. _submitSuc stays false, so the typed text is shown again.
                    _submitting = false;
                    this.SafeBeginInvoke(() =>
                        {
                            this.ShowExceptionLabel(string.Format("{0}:{1}", Resources.SubmitFail, ex.Message));
                        });
                    this.SafeBeginInvoke(UpdateStatus);
                }
            });
        }

        private void UpdateStatus()
        {
            this.Cursor = _submitting ? Cursors.WaitCursor : Cursors.Default;

            btnSubmit.Enabled = !_submitting;

            // Clearing the text raises TextChanged, which runs UpdateStatus again with the same
            // flags before this call continues.
            if (_submitSuc)
            {
                txbContent.Text = string.Empty;
            }

            bool isContentEmpty = string.IsNullOrEmpty(txbContent.Text);
            pnlTip.Visible = isContentEmpty && !_submitSuc;
            btnSubmit.Enabled = !isContentEmpty && !_submitSuc && !_submitting;
            pnlSuccess.Visible = _submitSuc;
            txbContent.Visible = !_submitting && !_submitSuc;
            lblSubmiting.Visible = _submitting && !_submitSuc;

            // The TextBox keeps its own cursor, so it is synced by hand to show the wait cursor
            // over it too.
            txbContent.Cursor = this.Cursor;
        }

        private void OnUploadFeedBackEnd(Exception ex)
        {
            // With both flags true, the first UpdateStatus shows the success panel; the Sleep
            // blocks the callback's thread so the panel stays up for one second before the form
            // closes.
            if (ex == null)
            {
                _lastSuccessTime = DateTime.Now;
                _submitSuc = true;
                this.SafeBeginInvoke(UpdateStatus);
                System.Threading.Thread.Sleep(1000);
                _submitting = false;
                this.SafeBeginInvoke(UpdateStatus);
                this.SafeBeginInvoke(() =>
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                });
            }
            else
            {
                _submitting = false;
                this.SafeBeginInvoke(() =>
                    {
                        this.ShowExceptionLabel(Resources.SubmitFailTryLater);
                    });
                this.SafeBeginInvoke(UpdateStatus);
            }
        }

        /// <summary>
        /// _lastSuccessTime is written only on success and feeds the 10-second throttle in
        /// OnSubmit.
        /// </summary>
        private DateTime _lastSuccessTime = DateTime.MinValue;
        private bool _submitting = false;
        private bool _submitSuc = false;

        private void ShowExceptionLabel(string message)
        {
            // An empty message hides the label, so callers clear errors with string.Empty.
            lblMessage.Visible = !string.IsNullOrEmpty(message);
            lblMessage.Text = message;
        }


        private void OnCancelSubmit(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void OnContentChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        private void OnTipPaint(object sender, PaintEventArgs e)
        {
            using (StringFormat format = new StringFormat())
            {
                // This draws the gray hint at offset (2,2) inside pnlTip, which UpdateStatus shows
                // only while the content is empty.
                e.Graphics.DrawString(Resources.FeedbackTip, this.Font, Brushes.Gray, 2, 2, format);
            }
        }
    }
}
