/*
 * Provides the frame commands and the batch-plot commands; all except BatchPrint refuse to run
 * until SessionManager reports a login. Printing is a round trip. BatchPrint queues a zoom and the
 * dialog command. RunBatchPrintDialog keeps one PlotForm alive, and when the form raises
 * DisplayPreview, its requests, device and style sheet are stored under _locker and the preview
 * command is queued. BatchPreview consumes that state once, runs the preview and reopens the same
 * form, which is disposed only when no preview is pending. The frame-name command opens a region
 * form only for a block recognised as a frame.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using NB.Common;
using RALRITIA.UI;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Window;
using DormeLix.Operation;
using DormeLix.Presenter.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace DormeLix
{
    /// <summary>
    /// 批量打印
    /// </summary>
    public class BatchPlotCommands : CommandsBase
    {
        public BatchPlotCommands()
        {
        }
        [CommandMethod(CommandNames.CMD_InsertFrame)]
        /// <summary>
        /// 插入图框
        /// </summary>
        public void InsertFrame()
        {
            // Login guard: without a session the command only prints a hint and returns.
            if (!SessionManager.Instance.IsLogin)
            {
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.please_login_first);
                return;
            }

            try
            {
                // SelectFrameForm gets a fresh DwgDatabase and Jigger each time, and the using
                // block disposes the form once the modal dialog returns.
                using (Form form = new RALRITIA.UI.Window.SelectFrameForm(new DwgDatabase(), new Jigger())
                {
                    ShowInTaskbar = false,
                    Displayer = new MessageDisplayer()
                })
                {
                    form.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                // The user sees only the exception message, while the log receives the full
                // exception.
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
            }
        }

        [CommandMethod(CommandNames.CMD_SetFrameName)]
        public void SetFrameName()
        {
            if (!SessionManager.Instance.IsLogin)
            {
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.please_login_first);
                return;
            }
            SelectFrameByUser();
        }

        #region 批量打印
        /// <summary>
        /// Queues the zoom and the dialog command as one string ending in a newline. The dialog
        /// therefore opens as a separate command after this one has ended and the zoom has run.
        /// </summary>
        [CommandMethod(CommandNames.CMD_BatchPrint)]
        public void BatchPrint()
        {
            // 先缩放到图框
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"{CommandNames.CMD_ZoomAll}{CommandNames.CMD_RunPrintDialog}\n", false, false, false);
        }

        [CommandMethod(CommandNames.CMD_RunPrintDialog)]
        public void RunBatchPrintDialog()
        {
            if (!SessionManager.Instance.IsLogin)
            {
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.please_login_first);
                return;
            }

            try
            {
                // The form is kept across calls while a preview is pending, so a later call reuses
                // it instead of building another one.
                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase(), new FrameAnalyzer())
                    {
                        ShowInTaskbar = false
                    };
                    // Unsubscribing first keeps the handler attached only once, even if this block
                    // runs more than once for the same form.
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                // If IsPreviewing is still set when ShowDialog returns, DisposePrintForm keeps the
                // form for BatchPreview to reopen. Otherwise the form is disposed right after the
                // dialog.
                _plotForm.ShowDialog();
                // 无预览情况下
                DisposePrintForm();
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
            }
        }
        #endregion

        #region 实时预览
        /// <summary>
        /// Form shared between the dialog command and the preview command. It is null whenever no
        /// print session is open.
        /// </summary>
        PlotForm _plotForm;

        /// <summary>
        /// Preview state handed from the DisplayPreview handler to BatchPreview, guarded by
        /// _locker. An empty device or style sheet means nothing is pending.
        /// </summary>
        List<PlotRequest> _previewRequest = new List<PlotRequest>();
        string _previewDevice = string.Empty;
        string _styleSheet = string.Empty;
        object _locker = new object();

        [CommandMethod(CommandNames.CMD_BatchPreview)]
        public void BatchPreview()
        {
            if (!SessionManager.Instance.IsLogin)
            {
                ACadHelper.WriteInfoMessage(RALRITIA.UI.Properties.Resources.please_login_first);
                return;
            }
            // 为预览准备好数据再执行
            lock (_locker)
            {
                // Runs once per DisplayPreview. A missing piece, such as a second BatchPreview
                // after the state was cleared, makes it return without doing anything.
                if (string.IsNullOrEmpty(_previewDevice) || string.IsNullOrEmpty(_styleSheet) || _plotForm == null)
                {
                    return;
                }

                DwgPrinter printer = new DwgPrinter();
                printer.Preview(_previewRequest, _previewDevice, _styleSheet);
                // Clearing the stored state under the lock marks the request as consumed before
                // the dialog is shown again.
                _previewRequest.Clear();
                _previewDevice = string.Empty;
                _styleSheet = string.Empty;
                // Resetting IsPreviewing lets DisposePrintForm dispose the form after the reopened
                // dialog closes.
                _plotForm.IsPreviewing = false;
                // 预览结束之后的逻辑
                _plotForm.ShowDialog();
                DisposePrintForm();
            }
        }

        /// <summary>
        /// Copies the requests into the shared list instead of keeping e.Requests. It then queues
        /// BatchPreview to run as its own command once the current one ends.
        /// </summary>
        private void PlotForm_DisplayPreview(object sender, PreviewArg e)
        {
            lock (_locker)
            {
                _previewRequest.Clear();
                _previewRequest.AddRange(e.Requests);
                _previewDevice = e.Device;
                _styleSheet = e.StyleSheet;
            }
            // 发送预览命令
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"{CommandNames.CMD_BatchPreview}\n", false, false, false);
        }

        /// <summary>
        /// Detaches and disposes the form only when no preview is pending. A null form is ignored,
        /// so a second call does nothing.
        /// </summary>
        private void DisposePrintForm()
        {
            if (_plotForm == null)
            {
                return;
            }
            if (!_plotForm.IsPreviewing)
            {
                _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                _plotForm.Dispose();
                _plotForm = null;
            }
        }
        #endregion

        /// <summary>
        /// Asks for a single object. Cancelling, an empty pick or more than one id ends the command
        /// without a message.
        /// </summary>
        private void SelectFrameByUser()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            PromptSelectionResult psResult = ed.GetSelection(pso);

            if (psResult.Status != PromptStatus.OK)
            {
                return;
            }
            SelectionSet set = psResult.Value;
            ObjectId[] ids = set.GetObjectIds();

            if (ids.Length != 1)
            {
                return;
            }
            ObjectId id = ids[0];
            // The region form is shown while this transaction is still open. The transaction is
            // committed whether or not the pick was a frame.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                DBObject ent = tr.GetObject(id, OpenMode.ForRead);

                if (ExtractFrame(ent, tr, out Frame selectedFrame, out Rectangle frameRect, out Rotation frameRotation))
                {
                    using (Form form = new RALRITIA.UI.Window.SelectRegionForm(new DwgDatabase(), new Jigger(), selectedFrame, FrameCollection.Instance, frameRect, frameRotation))
                    {
                        form.ShowInTaskbar = false;
                        form.ShowDialog();
                    }
                }

                tr.Commit();
                return;
            }
        }
        /// <summary>
        /// For a non-block it returns false with a null frame and rectangle and Rotation0. The insert
        /// point from IsFrameBlock is discarded.
        /// </summary>
        bool ExtractFrame(DBObject ent, Transaction tx, out Frame selectedFrame, out Rectangle frameRect, out Rotation frameRotation)
        {
            selectedFrame = null;
            frameRect = null;
            frameRotation = Rotation.Rotation0;
            if (!(ent is BlockReference))
            {
                return false;
            }
            // For a block reference, the result and every out value come from
            // DwgDatabase.IsFrameBlock, which matches the block against FrameCollection.Instance.
            DwgDatabase dwgDatabase = new DwgDatabase();
            return dwgDatabase.IsFrameBlock(
                ent as BlockReference,
                FrameCollection.Instance,
                tx,
                out selectedFrame,
                out Point3D insertPoint,
                out frameRotation,
                out frameRect
                );
        }
    }
}
