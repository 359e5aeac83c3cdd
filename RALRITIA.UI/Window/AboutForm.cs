using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using RALRITIA.Common;
using RALRITIA.Common.SoftwareCenter;
using RALRITIA.Connection;
using RALRITIA.Connection.SoftwareCenter;
using RALRITIA.UI.Properties;

namespace RALRITIA.UI.Window
{
    /// <summary>
    /// About dialog. Its update button follows AppCenter install state through the AppInstalling
    /// event.
    /// </summary>
    public class AboutForm : ToolFormBase
    {
        /// <summary>
        /// Each link handler below opens one of these addresses through UtilityHelper.VisitLink.
        /// </summary>
        private const string BIM_URL = @"https://bim.example/";
        private const string ZENVALOR_ALNEVEL_URL = @"http://design.example/";
        private const string HELP_URL = @"https://help.example/docs/";
        private const string PLUGIN_DESCRIPTION = "云建筑插件是示例公司发行的一款CAD插件，它兼容各个版本的CAD（从CAD2008到最新的CAD2018）。\r\n提供图框管理、配置、批量出图等功能，与示例公司云建筑无缝集成实现CAD文件同步，实现协同设计办公。";

        #region private defines
        private Label lblVersionLable;
        private LinkLabel lklOfficial;
        private Label lblOfficialSite;
        private LinkLabel lklHelp;
        private Label lblVersion;
        private Button btnCheckUpdate;
        private Label lblCopyright;
        private Panel pnlDescription;
        private TextBox txbDescription;
        private LinkLabel llAlneVel;
        private TableLayoutPanel pnlMain;
        private FlowLayoutPanel pnlLink;
        private FlowLayoutPanel pnlQq;
        private Label labQq;
        private LinkLabel lklCopyQq;
        private PictureBox pcbQq;
        /// <summary>
        /// True from the start of an update check until the query returns or the check ends. It is
        /// written on the worker thread and read in posted UI callbacks, and it keeps the button
        /// disabled in the meantime.
        /// </summary>
        private bool _checking;

        #endregion
        #region constructor
        public AboutForm()
        {
            // Must run first, because InitPartial assigns text and handlers to controls created
            // here.
            InitializeComponent();
            InitPartial();
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the handler added in InitPartial; otherwise AppCenter.Instance keeps
            // referencing this form and calling UpdateStatus after it is disposed.
            AppCenter.Instance.AppInstalling -= OnInstalling;
            base.Dispose(disposing);
        }

        private void InitPartial()
        {
            SuspendLayout();
            #region text initialize
            // Joins the two resource strings with a hyphen to form the title.
            Text = $@"{Resources.main_menu_name}-{Resources.about}";
            lblCopyright.Text = GetCopyrightDeclare();
            btnCheckUpdate.Text = Resources.UpdateCheck;
            lblOfficialSite.Text = $@"{Resources.Link}:";
            lblVersionLable.Text = Resources.CurrentVersion;
            lklHelp.LinkClicked += OnHelperLinkClick;
            lklOfficial.LinkClicked += OnOfficialSiteClick;
            llAlneVel.LinkClicked += OnAlneVelClick;
            // Replaces the shorter text set in the designer.
            txbDescription.Text = PLUGIN_DESCRIPTION;
            // Overwrites the designer's placeholder version with the running version.
            lblVersion.Text = $@"{AppHelper.AppVersion}";
            labQq.Text = Resources.QqGroup;
            lklCopyQq.Text = Resources.Copy;

            AppCenter.Instance.AppInstalling += OnInstalling;
            // Sets the button state at once, in case an install is already running when the dialog
            // opens.
            UpdateStatus();
            #endregion
            // Pairs with SuspendLayout above; false skips an immediate layout pass.
            ResumeLayout(false);
        }

        private void OnAlneVelClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            UtilityHelper.VisitLink(ZENVALOR_ALNEVEL_URL);
        }

        /// <summary>
        /// Needs an AssemblyCopyrightAttribute on this assembly; with none, index 0 throws and the
        /// constructor fails.
        /// </summary>
        private static string GetCopyrightDeclare()
        {
            return
                ((AssemblyCopyrightAttribute)
                    typeof(AboutForm).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true)[0])
                .Copyright;
        }

        private void OnInstalling(object sender, InstallEventArgs e)
        {
            UpdateStatus();
        }

        private void OnOfficialSiteClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            UtilityHelper.VisitLink(BIM_URL);
        }


        private void OnHelperLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            UtilityHelper.VisitLink(HELP_URL);
        }

        private void OnCheckUpdateClick(object sender, EventArgs e)
        {
            // Set before the login test, so the not-logged-in branch must clear it itself: that
            // path returns before the worker's finally block exists.
            _checking = true;
            if (!SessionManager.Instance.IsLogin)
            {
                MessageBox.Show(this,
                    Resources.not_login,
                    Resources.UpdateCheck,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                _checking = false;
                return;
            }
            // Posts a refresh that disables the button, since _checking is now true.
            UpdateStatus();
            // This body runs through AsyncExecute; controls and message boxes are reached only
            // through SafeInvoke or SafeBeginInvoke.
            this.AsyncExecute(() =>
            {
                try
                {
                    // The query runs on the worker, so a slow AppCenter lookup does not block the
                    // dialog.
                    AppInfoEntry app = AppCenter.Instance.QueryAppInfo(AppCenterExtensions.AppId);
                    if (app == null)
                    {
                        // Thrown so the catch below shows it as an operation failure.
                        throw new Exception(Resources.ConfigNotFoundInSoftwareCenter);
                    }
                    // Cleared once the query has returned, so this refresh re-enables the button
                    // unless an install is running, even while the prompt below is still open.
                    _checking = false;
                    UpdateStatus();
                    if (!app.NeedUpdate(AppHelper.AppVersion))
                    {
                        this.SafeBeginInvoke(() => MessageBox.Show(this,
                                   Resources.PluginIsUpdateNoNeedUpgrade,
                                   Resources.UpdateCheck,
                                   MessageBoxButtons.OK, MessageBoxIcon.Asterisk));
                        return;
                    }
                    UpdateStatus();
                    // Stays false unless the user answers Yes, so closing or declining the prompt
                    // never starts an upgrade.
                    bool? upgradeNow = false;
                    // Must block until the user answers: upgradeNow is read on the next lines, and
                    // a posted call would leave it false there.
                    this.SafeInvoke(
                        () =>
                        {
                            if (MessageBox.Show(this,
                                    string.Format(Resources.NewVersionDetectedQueryUpgradeNow_ArgVersion,
                                        app.Version),
                                    Resources.UpdateCheck,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                upgradeNow = true;
                            }
                        });
                    if (upgradeNow != null && upgradeNow.Value)
                    {
                         // Upgrades only after an explicit Yes. Later install state reaches the
                         // button through the AppInstalling subscription.
                         AppCenter.Instance.AutoUpgrade(false);
                    }
                    UpdateStatus();
                }
                catch (Exception exception)
                {
                    // Shows the exception message, including the missing-configuration message
                    // thrown above, under the operation-failure caption.
                    this.SafeBeginInvoke(() => MessageBox.Show(this,
                              exception.Message,
                              Resources.OperationFail,
                              MessageBoxButtons.OK, MessageBoxIcon.Asterisk));
                }
                finally
                {
                    // Runs on every path, including the early return and the catch, so a finished
                    // check re-enables the button unless an install is running.
                    _checking = false;
                    UpdateStatus();
                }
            }, Resources.UpdateCheck);
        }

        private void UpdateStatus()
        {
            // Posted to the UI thread, so it can be called from the worker body and from the
            // AppInstalling handler.
            this.SafeBeginInvoke(() =>
            {
                // Enabled only when neither an install nor a check is running. For example,
                // Installing false and _checking true disables it.
                btnCheckUpdate.Enabled = !AppCenter.Instance.Installing && !_checking;
                // The text depends only on Installing. During a plain check the button keeps its
                // normal label but stays disabled.
                btnCheckUpdate.Text = AppCenter.Instance.Installing
                    ? Resources.Upgrading
                    : Resources.UpdateCheck;
            });
        }

        private void OnlklCopyQqLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Passing true keeps the text on the clipboard after the process exits. Clipboard
                // calls can fail while another program holds it, hence the catch.
                System.Windows.Forms.Clipboard.SetDataObject(labQq.Text,true);
            }
            catch (Exception exception)
            {
                // A copy failure is only logged; the user sees no message.
                Logger.Default.Error("copy qq error", exception);
            }
        }

        #endregion

        #region designer

        private void InitializeComponent()
        {
            this.lblVersionLable = new System.Windows.Forms.Label();
            this.lklOfficial = new System.Windows.Forms.LinkLabel();
            this.lblOfficialSite = new System.Windows.Forms.Label();
            this.lklHelp = new System.Windows.Forms.LinkLabel();
            this.txbDescription = new System.Windows.Forms.TextBox();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnCheckUpdate = new System.Windows.Forms.Button();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.pnlDescription = new System.Windows.Forms.Panel();
            this.llAlneVel = new System.Windows.Forms.LinkLabel();
            this.pnlMain = new System.Windows.Forms.TableLayoutPanel();
            this.pnlLink = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlQq = new System.Windows.Forms.FlowLayoutPanel();
            this.labQq = new System.Windows.Forms.Label();
            this.lklCopyQq = new System.Windows.Forms.LinkLabel();
            this.pcbQq = new System.Windows.Forms.PictureBox();
            this.pnlDescription.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.pnlLink.SuspendLayout();
            this.pnlQq.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbQq)).BeginInit();
            this.SuspendLayout();
            // 
            // lblVersionLable
            // 
            this.lblVersionLable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblVersionLable.Location = new System.Drawing.Point(3, 0);
            this.lblVersionLable.Name = "lblVersionLable";
            this.lblVersionLable.Size = new System.Drawing.Size(59, 30);
            this.lblVersionLable.TabIndex = 0;
            this.lblVersionLable.Text = "当前版本";
            this.lblVersionLable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lklOfficial
            // 
            this.lklOfficial.AutoSize = true;
            this.lklOfficial.Location = new System.Drawing.Point(3, 3);
            this.lklOfficial.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.lklOfficial.Name = "lklOfficial";
            this.lklOfficial.Size = new System.Drawing.Size(41, 12);
            this.lklOfficial.TabIndex = 0;
            this.lklOfficial.TabStop = true;
            this.lklOfficial.Text = "云建筑";
            this.lklOfficial.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblOfficialSite
            // 
            this.lblOfficialSite.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblOfficialSite.Location = new System.Drawing.Point(3, 187);
            this.lblOfficialSite.Name = "lblOfficialSite";
            this.lblOfficialSite.Size = new System.Drawing.Size(59, 25);
            this.lblOfficialSite.TabIndex = 4;
            this.lblOfficialSite.Text = "链接";
            this.lblOfficialSite.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lklHelp
            // 
            this.lklHelp.AutoSize = true;
            this.lklHelp.Location = new System.Drawing.Point(181, 3);
            this.lklHelp.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.lklHelp.Name = "lklHelp";
            this.lklHelp.Size = new System.Drawing.Size(29, 12);
            this.lklHelp.TabIndex = 2;
            this.lklHelp.TabStop = true;
            this.lklHelp.Text = "帮助";
            this.lklHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txbDescription
            // 
            this.txbDescription.BackColor = System.Drawing.Color.White;
            this.txbDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txbDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txbDescription.Location = new System.Drawing.Point(10, 10);
            this.txbDescription.Multiline = true;
            this.txbDescription.Name = "txbDescription";
            this.txbDescription.ReadOnly = true;
            this.txbDescription.ShortcutsEnabled = false;
            this.txbDescription.Size = new System.Drawing.Size(442, 135);
            this.txbDescription.TabIndex = 0;
            this.txbDescription.Text = "云建筑插件是示例公司发行的一款CAD插件，它兼容各个版本的CAD（从CAD2008到最新的CAD2018）。";
            // 
            // lblVersion
            // 
            this.lblVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblVersion.Location = new System.Drawing.Point(68, 0);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(69, 30);
            this.lblVersion.TabIndex = 1;
            this.lblVersion.Text = "V0.1.0.1";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnCheckUpdate
            // 
            this.btnCheckUpdate.Location = new System.Drawing.Point(143, 3);
            this.btnCheckUpdate.Name = "btnCheckUpdate";
            this.btnCheckUpdate.Size = new System.Drawing.Size(74, 24);
            this.btnCheckUpdate.TabIndex = 2;
            this.btnCheckUpdate.Text = "检查更新";
            this.btnCheckUpdate.UseVisualStyleBackColor = true;
            this.btnCheckUpdate.Visible = false;
            this.btnCheckUpdate.Click += new System.EventHandler(this.OnCheckUpdateClick);
            // 
            // lblCopyright
            // 
            this.pnlMain.SetColumnSpan(this.lblCopyright, 5);
            this.lblCopyright.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCopyright.Location = new System.Drawing.Point(3, 237);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(458, 25);
            this.lblCopyright.TabIndex = 7;
            this.lblCopyright.Text = "示例科技有限公司© 2017-2018";
            this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // pnlDescription
            // 
            this.pnlDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlMain.SetColumnSpan(this.pnlDescription, 5);
            this.pnlDescription.Controls.Add(this.txbDescription);
            this.pnlDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDescription.Location = new System.Drawing.Point(0, 30);
            this.pnlDescription.Margin = new System.Windows.Forms.Padding(0);
            this.pnlDescription.Name = "pnlDescription";
            this.pnlDescription.Padding = new System.Windows.Forms.Padding(10);
            this.pnlDescription.Size = new System.Drawing.Size(464, 157);
            this.pnlDescription.TabIndex = 3;
            // 
            // llAlneVel
            // 
            this.llAlneVel.AutoSize = true;
            this.llAlneVel.Location = new System.Drawing.Point(50, 3);
            this.llAlneVel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.llAlneVel.Name = "llAlneVel";
            this.llAlneVel.Size = new System.Drawing.Size(125, 12);
            this.llAlneVel.TabIndex = 1;
            this.llAlneVel.TabStop = true;
            this.llAlneVel.Text = "示例互联网设计院";
            this.llAlneVel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlMain
            // 
            this.pnlMain.ColumnCount = 5;
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 65F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 136F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 38F));
            this.pnlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlMain.Controls.Add(this.lblVersionLable, 0, 0);
            this.pnlMain.Controls.Add(this.pnlDescription, 0, 1);
            this.pnlMain.Controls.Add(this.lblOfficialSite, 0, 2);
            this.pnlMain.Controls.Add(this.lblVersion, 1, 0);
            this.pnlMain.Controls.Add(this.btnCheckUpdate, 2, 0);
            this.pnlMain.Controls.Add(this.lblCopyright, 0, 4);
            this.pnlMain.Controls.Add(this.pnlLink, 1, 2);
            this.pnlMain.Controls.Add(this.pnlQq, 1, 3);
            this.pnlMain.Controls.Add(this.pcbQq, 0, 3);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(10, 10);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.RowCount = 6;
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.pnlMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMain.Size = new System.Drawing.Size(464, 262);
            this.pnlMain.TabIndex = 0;
            // 
            // pnlLink
            // 
            this.pnlMain.SetColumnSpan(this.pnlLink, 4);
            this.pnlLink.Controls.Add(this.lklOfficial);
            this.pnlLink.Controls.Add(this.llAlneVel);
            this.pnlLink.Controls.Add(this.lklHelp);
            this.pnlLink.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLink.Location = new System.Drawing.Point(65, 187);
            this.pnlLink.Margin = new System.Windows.Forms.Padding(0);
            this.pnlLink.Name = "pnlLink";
            this.pnlLink.Size = new System.Drawing.Size(399, 25);
            this.pnlLink.TabIndex = 5;
            // 
            // pnlQq
            // 
            this.pnlMain.SetColumnSpan(this.pnlQq, 4);
            this.pnlQq.Controls.Add(this.labQq);
            this.pnlQq.Controls.Add(this.lklCopyQq);
            this.pnlQq.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlQq.Location = new System.Drawing.Point(65, 212);
            this.pnlQq.Margin = new System.Windows.Forms.Padding(0);
            this.pnlQq.Name = "pnlQq";
            this.pnlQq.Size = new System.Drawing.Size(399, 25);
            this.pnlQq.TabIndex = 6;
            // 
            // labQq
            // 
            this.labQq.AutoSize = true;
            this.labQq.Location = new System.Drawing.Point(3, 3);
            this.labQq.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.labQq.Name = "labQq";
            this.labQq.Size = new System.Drawing.Size(59, 12);
            this.labQq.TabIndex = 0;
            this.labQq.Text = "123456789";
            this.labQq.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lklCopyQq
            // 
            this.lklCopyQq.AutoSize = true;
            this.lklCopyQq.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lklCopyQq.Location = new System.Drawing.Point(68, 3);
            this.lklCopyQq.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.lklCopyQq.Name = "lklCopyQq";
            this.lklCopyQq.Size = new System.Drawing.Size(29, 12);
            this.lklCopyQq.TabIndex = 1;
            this.lklCopyQq.TabStop = true;
            this.lklCopyQq.Text = "复制";
            this.lklCopyQq.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lklCopyQq.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnlklCopyQqLinkClicked);
            // 
            // pcbQq
            // 
            this.pcbQq.BackgroundImage = Resources.qq;
            this.pcbQq.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pcbQq.Dock = System.Windows.Forms.DockStyle.Left;
            this.pcbQq.Location = new System.Drawing.Point(3, 215);
            this.pcbQq.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.pcbQq.Name = "pcbQq";
            this.pcbQq.Size = new System.Drawing.Size(51, 19);
            this.pcbQq.TabIndex = 11;
            this.pcbQq.TabStop = false;
            // 
            // AboutForm
            // 
            this.ClientSize = new System.Drawing.Size(484, 282);
            this.Controls.Add(this.pnlMain);
            this.Name = "AboutForm";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.pnlDescription.ResumeLayout(false);
            this.pnlDescription.PerformLayout();
            this.pnlMain.ResumeLayout(false);
            this.pnlLink.ResumeLayout(false);
            this.pnlLink.PerformLayout();
            this.pnlQq.ResumeLayout(false);
            this.pnlQq.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbQq)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
