/*
 * AutoCAD commands for inserting drawing frames, recognizing frames, setting frame title data, and
 * batch or selection plotting with preview. NB_PLDY and NB_XZDY queue ZOOM Extents followed by a
 * second dialog command, so the dialog opens after the zoom. NB_XZDY stores the selected block
 * reference ids in _selectIds for NB_XZDYDHK to use. The PlotForm is kept across commands: its
 * DisplayPreview event stores the requests, device and style sheet under _locker and queues
 * NB_PLYL, which previews them and reopens the same form. Every command logs, echoes and uploads
 * exceptions and reports a click event in finally.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using NB.Common;
using RALRITIA.UI.Analytics;
using RALRITIA.UI.Window;
using DormeLix.Operation;
using RALRITIA.UI.Entity;
using DormeLix.Presenter.Geometry;
using RALRITIA.UI.Interface;
using System;
using System.Collections.Generic;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Exception = System.Exception;
using Rectangle = DormeLix.Presenter.Geometry.Rectangle;
using Point3D = DormeLix.Presenter.Geometry.Point3D;

namespace DormeLix
{
    public class BatchPlotCommands : CommandsBase
    {
        /// <summary>
        /// Set by NB_XZDY and read by NB_XZDYDHK; cleared after that dialog and after NB_PLYL, so
        /// each selection is used at most once.
        /// </summary>
        private ObjectId[] _selectIds;
        /// <summary>
        /// Kept alive between commands while the form is in preview mode; DisposePrintForm nulls it
        /// otherwise.
        /// </summary>
        private PlotForm _plotForm;

        /// <summary>
        /// Pending preview data, written by PlotForm_DisplayPreview and consumed then reset by
        /// BatchPreview; both access it under _locker.
        /// </summary>
        List<RALRITIA.UI.Interface.PlotRequest> _previewRequest = new List<RALRITIA.UI.Interface.PlotRequest>();
        string _previewDevice = string.Empty;
        string _styleSheet = string.Empty;
        object _locker = new object();
        

        [CommandMethod("NB_CRTF")]
        public void InsertFrame()
        {
            int count = 0;

            try
            {
                new SelectFrameForm(new DwgDatabase(), new Jigger()) { ShowInTaskbar = false, Displayer = new MessageDisplayer() }.ShowDialog();
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);

                Logger.Default.Error(ex);

                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "插入图框", count).UploadAsync();
            }
        }

        [CommandMethod("NB_ZNST")]
        public void SmartInsertFrame()
        {
            // The newlines act as Enter: ZOOM with option E, then the dialog command, queued to
            // run after this command ends.
            AcadApp.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nNB_ZNSTDHK\n", false, false, false);
        }

        [CommandMethod("NB_ZNSTDHK")]
        public void SmartInsertFrameDialog()
        {
            int count = 0;
            try
            {
                // The using disposes the form, so Count is read while it is still alive.
                using (var form = new SmartInsertFrameForm(new SmartFrame()))
                {
                    form.ShowInTaskbar = false;
                    form.ShowDialog();

                    count = form.Count;
                }
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);

                Logger.Default.Error(ex);

                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "智能识图", count).UploadAsync();
            }
        }

        [CommandMethod("NB_SZTMTH")]
        public void SetFrameName()
        {
            try
            {
                this.SelectFrameAndSetFrameName();
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);

                Logger.Default.Error(ex);

                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "设置图名图号").UploadAsync();
            }
        }


        [CommandMethod("NB_PLDY")]
        public void BatchPrint()
        {
            AcadApp.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nNB_PLDYDHK\n", false, false, false);
        }

        [CommandMethod("NB_XZDY")]
        public void SelectPrint()
        {
            // Lets through only INSERT entities, that is block references; the or-group wraps this
            // single condition.
            SelectionFilter filter = new SelectionFilter(new TypedValue[] {
                new TypedValue((int)DxfCode.Operator, "<or")
                ,new TypedValue((int)DxfCode.Start, "INSERT")
                ,new TypedValue((int)DxfCode.Operator, "or>"), });

            var selRes = AcadApp.DocumentManager.MdiActiveDocument.Editor.GetSelection(
                         new PromptSelectionOptions() { AllowDuplicates = false }, filter);

            // A cancel or failed selection queues nothing and leaves _selectIds as it was.
            if (selRes.Status != PromptStatus.OK)
            {
                return;
            }

            _selectIds = selRes.Value.GetObjectIds();

            AcadApp.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nNB_XZDYDHK\n", false, false, false);
        }

        [CommandMethod("NB_XZDYDHK")]
        public void RunSelectPrintDialog()
        {
            // Run directly without a prior NB_XZDY selection, the command does nothing.
            if (this._selectIds == null)
            {
                return;
            }
            int count = 0;

            try
            {
                // A form left over from a preview is reused as it is, with the database it was
                // built with, not one built from the new selection.
                if (this._plotForm == null)
                {
                    this._plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase(this._selectIds), new FrameAnalyzer()) { ShowInTaskbar = false };
                    // Removing before adding keeps exactly one subscription even when the handler
                    // is already attached.
                    this._plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    this._plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }

                this._plotForm.ShowDialog();

                // Read before DisposePrintForm, which may dispose the form and null the field.
                count = _plotForm.PrintedCount;

                this.DisposePrintForm();
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);

                Logger.Default.Error(ex);

                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Cleared in every case, so running NB_XZDYDHK again needs a new selection.
                this._selectIds = null;
                new EventAnalyticsItem("菜单点击", "点击", "选择打印", count).UploadAsync();
            }
        }

        [CommandMethod("NB_PLDYDHK")]
        public void RunBatchPrintDialog()
        {
            int count = 0;
            try
            {
                if (this._plotForm == null)
                {
                    // Built without a selection id list, unlike the select-print dialog.
                    this._plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase(), new FrameAnalyzer()) { ShowInTaskbar = false };
                    this._plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    this._plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }

                this._plotForm.ShowDialog();

                count = _plotForm.PrintedCount;

                this.DisposePrintForm();
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);

                Logger.Default.Error(ex);

                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "批量打印", count).UploadAsync();
            }
        }

        [CommandMethod("NB_PLYL")]
        public void BatchPreview()
        {
            try
            {
                lock (_locker)
                {

                    // With no pending preview or no form, nothing is shown; the finally block
                    // still reports the event.
                    if (string.IsNullOrEmpty(_previewDevice) || string.IsNullOrEmpty(_styleSheet) || _plotForm == null)
                        return;

                    DwgPrinter printer = new DwgPrinter();
                    printer.Preview(_previewRequest, _previewDevice, _styleSheet);

                    // Resetting the state makes a repeated NB_PLYL without a new preview event
                    // return early.
                    _previewRequest.Clear();
                    _previewDevice = string.Empty;
                    _styleSheet = string.Empty;

                    // Leaving preview mode before reopening means the following DisposePrintForm
                    // releases the form unless it enters preview again.
                    _plotForm.IsPreviewing = false;
                    _plotForm.ShowDialog();

                    this.DisposePrintForm();
                }
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);

                Logger.Default.Error(ex);

                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                this._selectIds = null;
                new EventAnalyticsItem("菜单点击", "点击", "预览").UploadAsync();
            }
        }

        /// <summary>
        /// Copies the preview requests into the shared list under the lock, then queues NB_PLYL,
        /// which runs once the current command has finished.
        /// </summary>
        void PlotForm_DisplayPreview(object sender, PreviewArg e)
        {
            lock (_locker)
            {
                _previewRequest.Clear();
                _previewRequest.AddRange(e.Requests);

                _previewDevice = e.Device;
                _styleSheet = e.StyleSheet;
            }

            AcadApp.DocumentManager.MdiActiveDocument.SendStringToExecute("NB_PLYL\n", false, false, false);
        }

        /// <summary>
        /// A form in preview mode is kept, with its handler, so BatchPreview can show it again.
        /// Otherwise it is unsubscribed, disposed and the field set to null.
        /// </summary>
        void DisposePrintForm()
        {
            if (this._plotForm == null)
            {
                return;
            }

            if (!this._plotForm.IsPreviewing)
            {
                this._plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                this._plotForm.Dispose();
                this._plotForm = null;
            }
        }

        // 设置图框图签中的参数
        void SelectFrameAndSetFrameName()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            //提示用户选择一个图框图签       
            PromptSelectionOptions opts = new PromptSelectionOptions
            {
                SingleOnly = true
            };
            PromptSelectionResult res = ed.GetSelection(opts);
            if (res.Status != PromptStatus.OK)
                return;

            ObjectId[] idArray = res.Value.GetObjectIds();

            // SingleOnly limits the prompt, and this check still guards against any other count.
            if (idArray.Length == 1)
            {
                var id = idArray[0];

                using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
                {
                    DBObject blkObj = tx.GetObject(id, OpenMode.ForRead);

                    Frame selectedFrame = null;
                    Rectangle frameRect = null;
                    Rotation frameRotation = Rotation.Rotation0;

                    if (ExtractFrame(blkObj, tx, out selectedFrame, out frameRect, out frameRotation))
                    {
                        var form = new SelectRegionForm(new DwgDatabase(), new Jigger(), selectedFrame, FrameCollection.Instance, frameRect, frameRotation);
                        form.ShowInTaskbar = false;
                        form.ShowDialog();
                    }

                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Sets every out value first so a false result leaves defined defaults. Anything that is
        /// not a block reference returns false; otherwise DwgDatabase.IsFrameBlock decides, and its
        /// scale and reference-point outputs are discarded.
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

            double unused;
            Point3D frameRefPoint;

            return DwgDatabase.IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out selectedFrame, out unused, out frameRefPoint, out frameRotation, out frameRect);
        }
    }
}
