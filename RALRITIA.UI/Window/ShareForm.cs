/*
 * Shows a share text, made of the description and a fixed address, in a read-only box. Clicking
 * the address link opens it, and clicking the copy link copies the box's text; a failed copy is
 * only logged.
 */
using System;
using System.Windows.Forms;
using RALRITIA.Common;
using RALRITIA.UI.Properties;

namespace RALRITIA.UI.Window
{
    /// <summary>
    /// 分享插件: shows the share text and the download link, and copies both on request. Shown
    /// modeless, so it disposes itself when closed.
    /// </summary>
    public class ShareForm : ToolFormBase
    {
        /// <summary>
        /// One constant feeds both the share text and the link, so both change together.
        /// </summary>
        private const string SHARE_URL = @"https://bim.example/";

        #region private defines
        private TextBox txbShare;
        private LinkLabel lklUrl;
        private LinkLabel lklCopy;
        #endregion

        public ShareForm()
        {
            InitializeComponent();
            Text = $@"{Resources.main_menu_name}-{Resources.share}";
            txbShare.Text = $"{Resources.share_description}\r\n{SHARE_URL}";
            lklUrl.Text = SHARE_URL;
            // Replaces the text the designer sets on this link.
            lklCopy.Text = Resources.Copy;
        }

        /// <summary>
        /// 复制到剪贴板的分享内容
        /// </summary>
        public string ShareText
        {
            get
            {
                // Reads the box, so the copied text is whatever the box shows.
                return txbShare.Text;
            }
        }

        private void OnCopyClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Passing true keeps the text on the clipboard after the process exits.
                Clipboard.SetDataObject(ShareText, true);
            }
            catch (Exception exception)
            {
                Logger.Default.Error("copy share error", exception);
            }
        }

        private void OnUrlClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            UtilityHelper.VisitLink(SHARE_URL);
        }

        #region designer

        private void InitializeComponent()
        {
            this.txbShare = new System.Windows.Forms.TextBox();
            this.lklUrl = new System.Windows.Forms.LinkLabel();
            this.lklCopy = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // txbShare
            // 
            this.txbShare.BackColor = System.Drawing.Color.White;
            this.txbShare.Location = new System.Drawing.Point(12, 12);
            this.txbShare.Multiline = true;
            this.txbShare.Name = "txbShare";
            this.txbShare.ReadOnly = true;
            this.txbShare.Size = new System.Drawing.Size(360, 90);
            this.txbShare.TabIndex = 0;
            // 
            // lklUrl
            // 
            this.lklUrl.AutoSize = true;
            this.lklUrl.Location = new System.Drawing.Point(12, 112);
            this.lklUrl.Name = "lklUrl";
            this.lklUrl.TabIndex = 1;
            this.lklUrl.TabStop = true;
            this.lklUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnUrlClick);
            // 
            // lklCopy
            // 
            this.lklCopy.AutoSize = true;
            this.lklCopy.Location = new System.Drawing.Point(330, 112);
            this.lklCopy.Name = "lklCopy";
            this.lklCopy.TabIndex = 2;
            this.lklCopy.TabStop = true;
            this.lklCopy.Text = "复制";
            this.lklCopy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnCopyClick);
            // 
            // ShareForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 140);
            this.Controls.Add(this.txbShare);
            this.Controls.Add(this.lklUrl);
            this.Controls.Add(this.lklCopy);
            this.Name = "ShareForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
