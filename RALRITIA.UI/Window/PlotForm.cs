/*
 * Lists the drawing frames taken from the database in a grid, lets the user pick frames, device,
 * style sheet, copy count and output folder, and turns the choice into plot requests that go to
 * the printer or to a preview handler. The constructor binds a single placeholder row and fills
 * the combo boxes from the database and the last saved settings. Load starts ExtractFrames in the
 * background; it stores the frame list, then on the UI thread numbers and names the frames, binds
 * them and sets _framesLoaded. The print, preview, file-name refresh, double-click and cell-edit
 * handlers read that flag under _framesLoadedLocker and do nothing until it is set. Print results
 * come back through printer events, where each successful frame is counted once per batch and its
 * analysis uploaded; the last folder, device and style are saved on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using RALRITIA.Async;
using RALRITIA.Common;
using RALRITIA.Connection;
using RALRITIA.Connection.SoftwareCenter;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;

namespace RALRITIA.UI.Window
{
    /// <summary>
    /// 绘图窗口
    /// </summary>
    public partial class PlotForm : ToolFormBase
    {
        //图幅绘制时的文件名属性数据键
        private const string KEY_FRAMEBLOCK_NAME = "NB_FRAME_NAME";

        //方便点击图纸列表时，方便双击打开和关闭窗口时的索引
        private const int COL_INDEX = 1;

        //文件名列的索引
        private const int COL_FILENAME = 5;

        /// <summary>
        /// Supplies plot devices, style sheets, the frame blocks and per-frame extra data stored
        /// under KEY_FRAMEBLOCK_NAME, and focuses a frame's object on double-click.
        /// </summary>
        private IDatabase                    _database;
        private IPrinter                     _printer;
        private IFrameAnalyzer               _frameAnalyzer;
        /// <summary>
        /// Null until ExtractFrames stores it; after loading it is the grid's data source, and rows
        /// are matched back to it by Index, not by list position.
        /// </summary>
        private List<FrameBlock>             _frameBlocks;
        /// <summary>
        /// Frames already counted and uploaded in the current print batch; Printer_OnBatchPrintEnd
        /// empties it, so the same frame counts again in a later batch.
        /// </summary>
        private List<FrameBlock>             _analyzedBlocks = new List<FrameBlock>();
        /// <summary>
        /// The same instance is handed to SetFileNameForm, so edits made there are what
        /// ComputeFileNameByFormat reads afterwards.
        /// </summary>
        private FileNameFormat               _fileNameFormat;
        /// <summary>
        /// Set by ExtractFrames once the frames are named and listed, and read on the UI thread,
        /// always under _framesLoadedLocker.
        /// </summary>
        private bool                         _framesLoaded   = false;
        /// <summary>
        /// Guards _framesLoaded and the assignment of _frameBlocks, which happen on different
        /// threads.
        /// </summary>
        private object                       _framesLoadedLocker = new object();
        /// <summary>
        /// One tooltip reused for every hover over the device box.
        /// </summary>
        private ToolTip                      _listToolTip  = new ToolTip();
        /// <summary>
        /// 记录行的选中状态
        /// </summary>
        private Dictionary<int, bool> _checkStatus;

        /// <summary>
        /// Everything in Init runs here, before the form is shown; frame extraction is left to
        /// Load.
        /// </summary>
        public PlotForm(IPrinter printer, IDatabase database, IFrameAnalyzer frameAnalyzer)
        {
            InitializeComponent();
            _database = database;
            _printer = printer;
            _frameAnalyzer = frameAnalyzer;

            _fileNameFormat = new FileNameFormat();

            IsPreviewing = false;
            Init();
        }

        /// <summary>
        /// Preview sets this to true when it hides the form; nothing in this class sets it back to
        /// false after construction.
        /// </summary>
        public bool IsPreviewing { get; set; }

        /// <summary>
        /// 对话框打开期间打印成功的图框数, 每批中每个图框只计一次
        /// </summary>
        public int PrintedCount { get; private set; }

        /// <summary>
        /// Raised by preview with the built requests; with no handler attached, the form is still
        /// hidden.
        /// </summary>
        public event DisplayPreviewEventHandler DisplayPreview;

        private void Init()
        {
            Text                  = string.Format("{0}-{1}", Properties.Resources.main_menu_name, Properties.Resources.plot);
            label1.Text           = Properties.Resources.plotDevice;
            label2.Text           = Properties.Resources.plotCount;
            label3.Text           = Properties.Resources.plotStyle;
            label4.Text           = Properties.Resources.plotDir;
            button_select.Text    = Properties.Resources.select;
            button_setFilename.Text = Properties.Resources.setPlotFileName;
            button_preview.Text     = Properties.Resources.plotPreview;
            button_print.Text       = Properties.Resources.plot;

            // The column added before any data source becomes column 0, which the binding handler
            // and GetSelectedBlocks read as the check box; bound columns follow it, which is why
            // COL_INDEX is 1 and COL_FILENAME is 5.
            dataGridView_paper.Columns.Add(new GridViewCheckBoxColumn());
            // Runs after each binding, for the placeholder and again for the real list, so check
            // marks are restored every time.
            dataGridView_paper.DataBindingComplete += DataGridView_paper_DataBindingComplete;

            // Binding the placeholder creates the bound columns that SetColStyle then sizes by
            // index, up to column 6, so this must come first.
            SetDefaultDatasource();
            SetColStyle();
            SetPlotDeviceAndSheet();
            SetLastConfig();
        }

        void SetDefaultDatasource()
        {
            FrameBlock fake = new FrameBlock(new DormeLix.Presenter.Geometry.Point3D(), 0, 0, Rotation.Rotation0, 0)
            {
                Name = "载入中",
                Number = string.Empty,
                Frame = new Frame { Size = FrameSize.A0 }
            };
            dataGridView_paper.DataSource = new List<FrameBlock> { fake };
        }

        /// <summary>
        /// Checks the header box, then gives each editable row the check state saved by preview for
        /// its row position, or true if none was saved. Example: saved {0: true, 1: false} and
        /// three rows gives checked, unchecked, checked.
        /// </summary>
        void DataGridView_paper_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            (dataGridView_paper.Columns[0].HeaderCell as DatagridViewCheckBoxHeaderCell).Checked = true;
            dataGridView_paper.InvalidateCell(dataGridView_paper.Columns[0].HeaderCell);

            //更新选中状态
            int count = 0;
            foreach (DataGridViewRow row in dataGridView_paper.Rows)
            {
                // Read-only cells keep their value, but count still advances so keys stay aligned
                // with the row positions preview saved.
                if (!row.Cells[0].ReadOnly)
                {
                    if (_checkStatus != null && _checkStatus.ContainsKey(count))
                    {
                        row.Cells[0].Value = _checkStatus[count];
                    }
                    else
                    {
                        row.Cells[0].Value = true;
                    }
                    dataGridView_paper.InvalidateCell(row.Cells[0]);
                }
                count++;
            }
            
            dataGridView_paper.Refresh();
            dataGridView_paper.RefreshEdit();
        }

        /// <summary>
        /// Uses the last plot folder if one was saved, else a Plot folder on the desktop; the
        /// folder is only created when printing.
        /// </summary>
        void SetLastConfig()
        {
            if (!string.IsNullOrEmpty(NBSettings.Instance.LastPlotDir))
            {
                textBox_outDir.Text = NBSettings.Instance.LastPlotDir;
            }
            else
            {
                string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                textBox_outDir.Text = Path.Combine(desktopDir, "Plot");
            }
        }

        /// <summary>
        /// Index is the 1-based position in the extracted list and is the key the grid and all
        /// lookups use. The file name comes from stored extra data if present, else from the format
        /// when Name or Number is set, else the index itself. Example: the third frame with no
        /// stored name and empty Name and Number gets FileName "3".
        /// </summary>
        void AssignFileNameAndIndex(List<FrameBlock> frameBlocks)
        {
            for (int i = 0; i < frameBlocks.Count; i++)
            {
                frameBlocks[i].Index = i + 1;

                string nameInFrameData = GetFileNameInFrameExData(frameBlocks[i]);
                if (string.IsNullOrEmpty(nameInFrameData))
                {
                    if (string.IsNullOrEmpty(frameBlocks[i].Name) && string.IsNullOrEmpty(frameBlocks[i].Number))
                    {
                        frameBlocks[i].FileName = frameBlocks[i].Index.ToString();
                    }
                    else
                    {
                        frameBlocks[i].FileName = ComputeFileNameByFormat(frameBlocks[i]);
                    }
                }
                else
                {
                    frameBlocks[i].FileName = nameInFrameData;
                }
            }
        }

        /// <summary>
        /// 设置数据项的样式
        /// </summary>
        void SetColStyle()
        {
            //排除Checbox的宽度
            int total = dataGridView_paper.Width - 30 - 10;
            // total is the grid width less 40 for the check box column and margin. With the
            // designer width 703, total is 663: the index column gets 663/12 = 55, columns 2, 3, 4
            // and 6 get 663/7 = 94 each, and the file name column gets 663 - 376 - 55 - 1 = 231.
            dataGridView_paper.Columns[COL_INDEX].Width = (int)(total * (1 / 12f));
            dataGridView_paper.Columns[2].Width = (int)(total * (1 / 7f));
            dataGridView_paper.Columns[3].Width = (int)(total * (1 / 7f));
            dataGridView_paper.Columns[4].Width = (int)(total * (1 / 7f));
            dataGridView_paper.Columns[6].Width = (int)(total * (1 / 7f));
            dataGridView_paper.Columns[COL_FILENAME].Width = (total - 4 * (int)(total * (1 / 7f)) - (int)(total * (1 / 12f))) - 1;

            dataGridView_paper.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView_paper.Columns[4].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            dataGridView_paper.Columns[COL_INDEX].HeaderCell.Style.WrapMode = DataGridViewTriState.False;

            foreach (var col in dataGridView_paper.Columns)
            {
                (col as DataGridViewColumn).HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
        }

        /// <summary>
        /// Fills both boxes and restores the saved choice if IndexOf still finds it, falling back
        /// to the first entry otherwise. An empty list leaves no selection, so the device or style
        /// read later as a string is null.
        /// </summary>
        void SetPlotDeviceAndSheet()
        {
            var deviceList = _database.GetPlotDevices();
            comboBox_device.Items.Clear();
            foreach (var device in deviceList)
            {
                comboBox_device.Items.Add(device);
            }
            if (comboBox_device.Items.Count > 0)
            {
                if (!string.IsNullOrEmpty(NBSettings.Instance.LastPlotDevice))
                {
                    int index = comboBox_device.Items.IndexOf(NBSettings.Instance.LastPlotDevice);
                    comboBox_device.SelectedIndex = index < 0 ? 0 : index;
                }
                else
                {
                    comboBox_device.SelectedIndex = 0;
                }
            }

            var sheetList = _database.GetStyleSheets();
            comboBox_style.Items.Clear();
            foreach (var sheet in sheetList)
            {
                comboBox_style.Items.Add(sheet);
            }
            if (comboBox_style.Items.Count > 0)
            {
                if (!string.IsNullOrEmpty(NBSettings.Instance.LastStyleSheet))
                {
                    int index = comboBox_style.Items.IndexOf(NBSettings.Instance.LastStyleSheet);
                    comboBox_style.SelectedIndex = index < 0 ? 0 : index;
                }
                else
                {
                    comboBox_style.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// A failed read is logged and returned as empty, which makes AssignFileNameAndIndex fall
        /// back to a computed name.
        /// </summary>
        private string GetFileNameInFrameExData(FrameBlock frameBlock)
        {
            try
            {
                return _database.GetFrameExData(frameBlock.ObjectID, KEY_FRAMEBLOCK_NAME);
            }
            catch (Exception exp)
            {
                Logger.Default.ErrorFormat("Fail to get ex data from Frame: {0}", exp);
                return string.Empty;
            }
        }

        /// <summary>
        /// 按文件名定义的格式计算每个图纸文件的名字
        /// </summary>
        /// <param name="frameBlock"></param>
        /// <returns></returns>
        private string ComputeFileNameByFormat(FrameBlock frameBlock)
        {
            // For each format variable i, args[i] is the value of the first public property whose
            // DisplayName equals that variable's name. A variable with no matching property stays
            // null and string.Format prints it as empty. Example: if variable 0 matches a property
            // holding "A1" and variable 1 one holding "Plan", the format "{0}-{1}" gives
            // "A1-Plan".
            object[] args = new object[FileNameFormat.VAR_NUM];//格式只有两个变量
            for (int i = 0; i < args.Length; i++)
            {
                //用属性的描述作为键，当然也可以用硬编码或枚举，这里使用反射方便一些，否则硬编码方式比较难以维护
                string varName = _fileNameFormat.GetVarName(i);
                foreach (PropertyInfo p in frameBlock.GetType().GetProperties())
                {
                    object[] attrs = p.GetCustomAttributes(false);
                    bool isBreak = false;
                    foreach (var attr in attrs)
                    {
                        if (attr is DisplayNameAttribute && (attr as DisplayNameAttribute).DisplayName == varName)
                        {
                            args[i] = p.GetValue(frameBlock, null);
                            isBreak = true;
                            break;
                        }
                    }
                    if (isBreak)
                        break;
                }
            }
            return string.Format(_fileNameFormat.Format, args);
        }

        /// <summary>
        /// Handlers are removed before adding so repeated clicks never attach twice, and removed
        /// again in finally, so results the printer reports after this method returns are not
        /// handled here.
        /// </summary>
        private void button_print_Click(object sender, EventArgs e)
        {
            // The lock only reads the flag that ExtractFrames sets once the frames are named and
            // listed. Clicks before loading ends are ignored.
            lock (_framesLoadedLocker)
            {
                if (!_framesLoaded)
                    return;
            }

            try
            {
                _printer.OnPrindEnd -= Printer_OnPrindEnd;
                _printer.OnPrindEnd += Printer_OnPrindEnd;
                _printer.OnBatchPrintEnd -= Printer_OnBatchPrintEnd;
                _printer.OnBatchPrintEnd += Printer_OnBatchPrintEnd;

                // Exceptions from GetSelectedBlocks (a missing frame or a bad check cell) or from
                // the printer end in the catch below, which logs them and shows the message.
                InternalPrint();
            }
            catch (Exception exp)
            {
                Logger.Default.Warn(exp);
                MessageBox.Show("打印遇到问题: " + exp.Message);
            }
            finally
            {
                _printer.OnPrindEnd -= Printer_OnPrindEnd;
                _printer.OnBatchPrintEnd -= Printer_OnBatchPrintEnd;
            }
        }

        /// <summary>
        /// The output folder is created with its parents first; a path that cannot be created shows
        /// a message and nothing is printed. An existing folder is accepted as is.
        /// </summary>
        void InternalPrint()
        {
            string device = comboBox_device.SelectedItem as string;
            string style = comboBox_style.SelectedItem as string;
            string outDir = textBox_outDir.Text;
            try
            {
                FileSystem.CreateDirectory(outDir);
            }
            catch (Exception)
            {
                MessageBox.Show("不合法的文件夹路径。");
                return;
            }

            List<FrameBlock> selectedBlocks = GetSelectedBlocks();
            List<PlotRequest> requests = GeneratePlotRequests(outDir, selectedBlocks);
            _printer.Print(requests, device, style);
        }

        /// <summary>
        /// Builds the same requests as printing but does not create the folder. After raising
        /// DisplayPreview it hides the form and saves each row's check state by row position, for
        /// the binding handler to restore.
        /// </summary>
        private void button_preview_Click(object sender, EventArgs e)
        {
            lock (_framesLoadedLocker)
            {
                if (!_framesLoaded)
                    return;
            }

            var outDir = textBox_outDir.Text;
            string device = comboBox_device.SelectedItem as string;
            string style = comboBox_style.SelectedItem as string;
            List<FrameBlock> selectedBlocks = GetSelectedBlocks();
            var requests = GeneratePlotRequests(outDir, selectedBlocks);
            if (DisplayPreview != null)
            {
                DisplayPreview(this,new PreviewArg()
                {
                    Requests = requests, 
                    Device = device,
                    StyleSheet = style
                });
            }
            this.Hide();
            IsPreviewing = true;

            //保存选择状态
            try
            {
                _checkStatus = new Dictionary<int, bool>();
                int count = 0;
                foreach (DataGridViewRow row in dataGridView_paper.Rows)
                {
                    // A value that is not a bool throws and ends the loop; entries saved up to
                    // that row stay in the dictionary.
                    _checkStatus[count] = (bool) row.Cells[0].Value;
                    count++;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One request per frame, with paths under outDir named by FileName; no extension is added
        /// here. With a count of 1 there is one path, otherwise one per copy with a suffix.
        /// Example: count 3 and FileName "A1" give A1(1), A1(2) and A1(3).
        /// </summary>
        List<PlotRequest> GeneratePlotRequests(string outDir, List<FrameBlock> selectedBlocks)
        {
            List<PlotRequest> requests = new List<PlotRequest>();
            foreach (var block in selectedBlocks)
            {
                var request = new PlotRequest()
                {
                    FrameBlock = block,
                    OutPaths = new List<string>()
                };
                string outPath = Path.Combine(outDir, block.FileName);
                if ((int)numericUpDown_count.Value == 1)
                {
                    request.OutPaths.Add(outPath);
                }
                else
                {
                    for (int i = 0; i < (int)numericUpDown_count.Value; i++)
                    {
                        request.OutPaths.Add(string.Format("{0}({1})", outPath, i + 1));
                    }
                }
                requests.Add(request);
            }
            return requests;
        }

        /// <summary>
        /// Walks the rows in grid order, takes those whose check cell holds true (null counts as
        /// unchecked) and maps each to its frame through the index column. Throws if a frame cannot
        /// be found or column 0 is not a check box cell.
        /// </summary>
        List<FrameBlock> GetSelectedBlocks()
        {
            List<FrameBlock> blocks = new List<FrameBlock>();
            for (int i = 0; i < dataGridView_paper.RowCount; i++)
            {
                var checkCell = dataGridView_paper[0, i];
                if (checkCell is DataGridViewCheckBoxCell)
                {
                    var cbCell = checkCell as DataGridViewCheckBoxCell;
                    if (cbCell.Value != null && (bool)cbCell.Value)
                    {
                        int index = GetIndexOfFrame(i);
                        var block = _frameBlocks.FirstOrDefault(f => f.Index == index);
                        if (block == null)
                        {
                            throw new Exception(string.Format("无法找到序号为{0}的图幅。", index));
                        }
                        else
                        {
                            blocks.Add(block);
                        }
                    }
                }
                else
                {
                    throw new Exception("第一列单元格有问题。");
                }
            }
            return blocks;
        }

        /// <summary>
        /// Reads column 1 as an int, so the bound Index must stay in that column.
        /// </summary>
        int GetIndexOfFrame(int rowIndex)
        {
            return (int)dataGridView_paper[COL_INDEX, rowIndex].Value;
        }

        /// <summary>
        /// Writes the result into the frame's PlotStatus, the success text or the error message,
        /// and refreshes the grid to show it. On success the frame is counted and uploaded only
        /// once per batch: two success reports for one frame add 1 to PrintedCount, not 2.
        /// </summary>
        void Printer_OnPrindEnd(object sender, PrintResultArg arg)
        {
            if (arg.Result == PrintResultArg.Status.Success)
            {
                Logger.Default.DebugFormat("Print Success.");
                if(arg.Block != null)
                    SetPlotStatus(arg.Block.Index, "成功");
            }
            else
            {
                Logger.Default.DebugFormat("Print Failed: {0}.", arg.ErrorMsg);
                if (arg.Block != null)
                    SetPlotStatus(arg.Block.Index, arg.ErrorMsg);
            }
            dataGridView_paper.Refresh();

            if (arg.Result == PrintResultArg.Status.Success && arg.Block != null && !_analyzedBlocks.Contains(arg.Block))
            {
                PrintedCount++;
                AnalyzeFrameAndUpload(arg.Block);
                _analyzedBlocks.Add(arg.Block);
            }
        }

        /// <summary>
        /// Ends the batch so the next one counts its frames afresh.
        /// </summary>
        void Printer_OnBatchPrintEnd(object sender, EventArgs e)
        {
            _analyzedBlocks.Clear();
        }

        /// <summary>
        /// The analyzer's result is wrapped in a message, serialized into the request and sent
        /// through the application session.
        /// </summary>
        private void AnalyzeFrameAndUpload(FrameBlock frameBlock)
        {
            var result = _frameAnalyzer.Analyze(frameBlock);
            UploadFrameDataRequest request = new UploadFrameDataRequest()
            {
                message = new UploadFrameDataMessage()
                {
                    Name = "DormeLix_FrameData",
                    Data = result
                }.SerializeObject()
            };
            AppCenter.Instance.Session.UploadFrameData(request);
        }

        /// <summary>
        /// Finds the frame by Index; an unknown index is ignored.
        /// </summary>
        void SetPlotStatus(int frameIndex, string status)
        {
            var block = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
            if (block != null)
            {
                block.PlotStatus = status;
            }
        }

        /// <summary>
        /// Cancelling or an empty selection keeps the current folder text.
        /// </summary>
        private void button_select_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(fbd.SelectedPath))
                {
                    textBox_outDir.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The dialog can change _fileNameFormat even before loading ends; in that case the new
        /// format is simply used when AssignFileNameAndIndex runs later.
        /// </summary>
        private void button_setFilename_Click(object sender, EventArgs e)
        {
            SetFileNameForm snf = new SetFileNameForm(_fileNameFormat);
            snf.ShowInTaskbar = false;
            snf.ShowDialog();
            snf.Dispose();

            lock (_framesLoadedLocker)
            {
                if (!_framesLoaded)
                    return;
            }

            //refresh out filename.
            RefreshOutFileNameByFormat(_frameBlocks);
        }

        /// <summary>
        /// Recomputes every name from the format and clears each stored name to empty, so names
        /// typed in the grid are dropped; AssignFileNameAndIndex treats an empty stored name as
        /// none. Unlike AssignFileNameAndIndex, there is no fallback to the index for frames with
        /// empty Name and Number.
        /// </summary>
        void RefreshOutFileNameByFormat(List<FrameBlock> frameBlocks)
        {
            for (int i = 0; i < frameBlocks.Count; i++)
            {
                frameBlocks[i].FileName = ComputeFileNameByFormat(frameBlocks[i]);
                SetFileNameInFrameExData(frameBlocks[i], string.Empty);
            }

            dataGridView_paper.Refresh();
        }

        /// <summary>
        /// A failed write is only logged, so the name shown in the grid and the stored one can then
        /// differ.
        /// </summary>
        void SetFileNameInFrameExData(FrameBlock frameBlock, string name)
        {
            try
            {
                _database.SetFrameExData(frameBlock.ObjectID, KEY_FRAMEBLOCK_NAME, name);
            }
            catch (Exception exp)
            {
                Logger.Default.ErrorFormat("Fail to set ex data of Frame: {0}", exp);
            }
        }

        /// <summary>
        /// Saves the folder, device and style for the next opening; any failure is ignored, and
        /// null is stored when a list had no selection.
        /// </summary>
        private void PlotForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                NBSettings.Instance.LastPlotDir = textBox_outDir.Text;
                NBSettings.Instance.LastPlotDevice = comboBox_device.SelectedItem as string;
                NBSettings.Instance.LastStyleSheet = comboBox_style.SelectedItem as string;
                NBSettings.Instance.Save();
            }
            catch (Exception)
            {
                // ignored
            }

        }

        /// <summary>
        /// Shows the selected device text in a balloon after 1 second, for 5 seconds.
        /// </summary>
        private void comboBox_device_MouseHover(object sender, EventArgs e)
        {
            _listToolTip.UseFading = true;
            _listToolTip.IsBalloon = true;
            _listToolTip.ShowAlways = true;
            //hover time(ms)
            _listToolTip.AutoPopDelay = 5000;
            _listToolTip.InitialDelay = 1000;
            _listToolTip.ReshowDelay = 0;
            _listToolTip.SetToolTip(comboBox_device, comboBox_device.Text);
        }

        /// <summary>
        /// Once frames are loaded this returns at once. Otherwise an extraction still reported as
        /// running is stopped before a new one starts.
        /// </summary>
        private void PlotForm_Load(object sender, EventArgs e)
        {
            lock (_framesLoadedLocker)
            {
                if (_framesLoaded)
                    return;
            }

            if (AsyncManager.Instance.IsRunning(ExtractFrames))
            {
                AsyncManager.Instance.StopInvoke(ExtractFrames);
            }
            AsyncManager.Instance.BeginInvoke(ExtractFrames);
        }

        /// <summary>
        /// Runs through AsyncManager off the UI thread. If extraction throws, the error is logged
        /// and _framesLoaded stays false, so the grid keeps the placeholder and actions stay
        /// ignored.
        /// </summary>
        void ExtractFrames(AsyncContext context)
        {
            try
            {
                // Extraction runs outside the lock (it may pump the UI thread, where a click waits
                // for the lock); only the finished list is stored inside it.
                var stopWatch = Stopwatch.StartNew();
                var frameBlocks = _database.ExtractFrameBlocks(FrameCollection.Instance).ToList();
                stopWatch.Stop();
                Logger.Default.DebugFormat("Time for Extract frames: {0} ", stopWatch.Elapsed.TotalSeconds);
                lock (_framesLoadedLocker)
                {
                    _frameBlocks = frameBlocks;
                }

                // Naming and binding touch the grid, so they are posted to the UI thread. The
                // frames count as loaded only after both, so a click never meets the placeholder
                // row or unnamed frames.
                UtilityHelper.SafeBeginInvoke(this, delegate
                {
                    // Reads the _frameBlocks field stored just above.
                    AssignFileNameAndIndex(_frameBlocks);
                    // Binding fires DataBindingComplete, which checks the new rows or restores
                    // saved check states.
                    dataGridView_paper.DataSource = _frameBlocks;
                    lock (_framesLoadedLocker)
                    {
                        _framesLoaded = true;
                    }
                });
            }
            catch (Exception exp)
            {
                Logger.Default.Error(exp);
            }
        }

        /// <summary>
        /// Focuses the frame's object through the database. The row comes from CurrentRow, not from
        /// the point that was clicked.
        /// </summary>
        private void dataGridView_paper_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The placeholder row stands for no frame.
            lock (_framesLoadedLocker)
            {
                if (!_framesLoaded)
                    return;
            }

            var cell = dataGridView_paper.CurrentRow.Cells[COL_INDEX];
            int frameIndex = (int)cell.Value;
            var findRst = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
            if (findRst != null)
            {
                _database.FocusOnObject(findRst.ObjectID);
            }
            else
            {
                Logger.Default.Error("Cannot find frame with index:" + frameIndex);
            }
        }

        /// <summary>
        /// Only edits to the file name column are stored, as extra data under KEY_FRAMEBLOCK_NAME,
        /// so AssignFileNameAndIndex prefers the edited name when frames are loaded again.
        /// </summary>
        private void dataGridView_paper_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != COL_FILENAME)
                return;
            lock (_framesLoadedLocker)
            {
                if (!_framesLoaded)
                    return;
            }

            int frameIndex = GetIndexOfFrame(e.RowIndex);
            var findRst = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
            if (findRst != null)
            {
                var cell = dataGridView_paper[e.ColumnIndex, e.RowIndex];
                SetFileNameInFrameExData(findRst, (string)cell.Value);
            }
            else
            {
                Logger.Default.Error("Cannot find frame with index:" + frameIndex);
            }
        }
    }
}
