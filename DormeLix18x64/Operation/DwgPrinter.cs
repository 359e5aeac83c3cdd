/*
 * Plots frame blocks of the active AutoCAD drawing to files, or shows them in plot preview, one
 * page per frame. Each public entry point first hides the frame layer from plotting. Then
 * InternalPrint opens one transaction on the active drawing and hands the requests to BatchPlot or
 * BatchPreview. For every request, a page setup is copied from the current layout and a paper size
 * is matched to the frame. ConfigValidator then points the plot window at the frame's rectangle,
 * and DoPlot drives the plot engine through one document and page. Per-file results are reported
 * through OnPrindEnd and a finished batch through OnBatchPrintEnd.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.PlottingServices;
using System.Threading;
using System.ComponentModel;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Properties;
using RALRITIA.UI.Interface;
using NB.Common;
using Newtonsoft.Json;
using Rectangle = DormeLix.Presenter.Geometry.Rectangle;
using Size = System.Drawing.Size;

namespace DormeLix.Operation
{
    /// <summary>
    /// Keeps no state besides the two events; every call works on the drawing that is active when
    /// it runs.
    /// </summary>
    class DwgPrinter : IPrinter
    {
        /// <summary>
        /// Raised once per output file with Success, Fail or Cancelled, and also with Fail when a
        /// whole call aborts; the block in the argument is null when the failing frame is not
        /// known.
        /// </summary>
        public event OnPrintEndEventHandler OnPrindEnd;
        /// <summary>
        /// Raised after a batch Print or Preview finishes without an exception escaping
        /// InternalPrint; the single-frame Print never raises it.
        /// </summary>
        public event EventHandler<EventArgs> OnBatchPrintEnd;
        #region IPrinter Members

        /// <summary>
        /// Plots one frame to one file. The path is checked by really creating and deleting a file
        /// there before anything is plotted. An invalid path throws IOException whose message is
        /// the path, and the catch below turns it into a Fail event.
        /// </summary>
        public void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath)
        {
            // BACKGROUNDPLOT 0 makes AutoCAD plot in the foreground, so the plot engine finishes
            // inside this call. The saved value is put back in finally; when it could not be read
            // (null), nothing is restored.
            short? userBackgroundPlot = GetUserBackgroundPlot();
            SetBackgroundPlot(0);
            try
            {
                // 判断路径有效性
                if (!ValidPath(outPath))
                {
                    throw new IOException(outPath);
                }
                // The single path is wrapped into a one-request batch, so the same InternalPrint
                // route as the batch overload is used.
                PlotRequest request = new PlotRequest
                                          {
                                              FrameBlock = frameBlock,
                                              OutPaths = new List<string> { outPath },
                                          };
                List<PlotRequest> requests = new List<PlotRequest> { request };
                // Objects on the frame layer are left out of the output; this change is committed
                // to the drawing and is not undone after plotting.
                SetFrameNotPlottable();
                InternalPrint(requests, deviceName, styleSheet,false);
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                // "eNoFileName" is the message AutoCAD gives for ErrorStatus.NoFileName; it is
                // reported with the class's own file-name message instead of the raw code.
                if (ex.Message == "eNoFileName")
                {
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Fail) { ErrorMsg = "非法的文件名" });
                }
                else
                {
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
                }
            }
            finally
            {
                if (userBackgroundPlot.HasValue)
                {
                    SetBackgroundPlot(userBackgroundPlot.Value);
                }
            }
        }

        /// <summary>
        /// Plots every request, each possibly to several files. Failures of single files are
        /// reported inside ForeachPlot and do not stop the batch. An exception that reaches here,
        /// such as NBPrintException when no paper size fits a frame, stops the remaining requests
        /// and is reported once.
        /// </summary>
        public void Print(List<PlotRequest> requests, string deviceName, string styleSheet)
        {
            short? userBackgroundPlot = GetUserBackgroundPlot();
            SetBackgroundPlot(0);
            try
            {
                SetFrameNotPlottable();
                InternalPrint(requests, deviceName, styleSheet, false);
                if (OnBatchPrintEnd != null)
                {
                    OnBatchPrintEnd(this, EventArgs.Empty);
                }
            }
            catch (NBPrintException ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                // NBPrintException carries the frame that failed, so the event can name it; other
                // exceptions are reported with a null block.
                OnPrindEnd?.Invoke(this, new PrintResultArg(ex.Block, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
            }
            finally
            {
                if (userBackgroundPlot.HasValue)
                {
                    SetBackgroundPlot(userBackgroundPlot.Value);
                }
            }
        }

        /// <summary>
        /// Shows the requests one at a time in AutoCAD's plot preview and lets the user step
        /// between them. Unlike Print, it leaves BACKGROUNDPLOT as it is.
        /// </summary>
        public void Preview(List<PlotRequest> requests, string deviceName, string styleSheet)
        {
            try
            {
                SetFrameNotPlottable();
                InternalPrint(requests, deviceName, styleSheet, true);
                if (OnBatchPrintEnd != null)
                {
                    OnBatchPrintEnd(this,EventArgs.Empty);
                }
            }
            catch (NBPrintException ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                OnPrindEnd?.Invoke(this, new PrintResultArg(ex.Block, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
            }
            catch(System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
            }
        }

        #endregion

        /// <summary>
        /// Opens the layer table of the working database for write and clears IsPlottable on the
        /// frame layer if that layer exists. The transaction commits in both cases. Any error is
        /// only logged, so plotting still goes ahead with the layer plottable.
        /// </summary>
        private void SetFrameNotPlottable()
        {
            try
            {
                Database acCurDb = HostApplicationServices.WorkingDatabase;
                using (Transaction transaction = acCurDb.TransactionManager.StartTransaction())
                {
                    using (LayerTable table = transaction.GetObject(acCurDb.LayerTableId, OpenMode.ForWrite) as LayerTable)
                    {
                        if (table.Has(DwgHelper.FRAME_LAYER_NAME))
                        {
                            using (LayerTableRecord frameLayer = transaction.GetObject(table[DwgHelper.FRAME_LAYER_NAME], OpenMode.ForWrite) as LayerTableRecord)
                            {
                                frameLayer.IsPlottable = false;
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Default.Error(e);
            }
        }

        /// <summary>
        /// Returns true when a file can be created at path. File.Create truncates any file already
        /// there, and the finally block deletes the path whether or not creation succeeded, so
        /// nothing is left at the path afterwards; a failed delete is ignored.
        /// </summary>
        private bool ValidPath(string path)
        {
            FileStream stream = null;
            try
            {
                stream = File.Create(path);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
                try
                {
                    File.Delete(path);
                }
                catch (System.Exception)
                {

                }
            }
        }

        /// <summary>
        /// Writes the BACKGROUNDPLOT system variable; failures are logged and otherwise ignored, so
        /// a plot can still run with the user's setting.
        /// </summary>
        private void SetBackgroundPlot(short val)
        {
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("BACKGROUNDPLOT", val);
            }
            catch (System.Exception e)
            {
                Logger.Default.Error(e);
            }
        }

        /// <summary>
        /// Reads BACKGROUNDPLOT as a short and returns null on any failure, so callers know there
        /// is nothing to restore.
        /// </summary>
        private short? GetUserBackgroundPlot()
        {
            try
            {
                return (short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("BACKGROUNDPLOT");
            }
            catch (System.Exception e)
            {
                Logger.Default.Error(e);
                return null;
            }
        }

        /// <summary>
        /// One transaction serves every request. It is not committed, so when it is disposed
        /// AutoCAD aborts it, and the page setups that ConfigPlotSetting added to the drawing are
        /// rolled back.
        /// </summary>
        private void InternalPrint(List<PlotRequest> requests, string deviceName, string styleSheet,bool preview)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                if (preview)
                {
                    BatchPreview(requests, acDoc, acCurDb, acTrans, deviceName, styleSheet);
                }
                else
                {
                    BatchPlot(requests, acDoc, deviceName, acCurDb, acTrans, styleSheet);
                }
            }
        }

        /// <summary>
        /// Applies device, media, plot window, scale, units, rotation and style sheet to acPlSet
        /// through the plot settings validator. Device and media are set first, and the remaining
        /// steps configure the plot for that paper.
        /// </summary>
        private void ConfigValidator(PlotSettings acPlSet, Layout acLayout,
            string deviceName, string mediaName, string styleSheet, DormeLix.Presenter.Geometry.Rectangle plotRegion, Rotation frameRotation)
        {
            PlotSettingsValidator acPlSetVdr = PlotSettingsValidator.Current;
            acPlSetVdr.SetPlotConfigurationName(acPlSet, deviceName, mediaName);
            var viewTableRecord = Autodesk.AutoCAD.ApplicationServices
                .Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView();
            // plotRegion is in world coordinates, but a window plot area is given in display
            // coordinates of the current view.
            Extents3d extents =
             new Extents3d(new Point3d(plotRegion.LeftBottom.X, plotRegion.LeftBottom.Y, 0), new Point3d(plotRegion.RightTop.X, plotRegion.RightTop.Y, 0));
            // The display-to-world transform of the view is rebuilt here: the plane of the view
            // direction, moved to the target and turned by the view twist. It is then inverted, so
            // the frame's extents land in display coordinates.
            var planeToWorld = Matrix3d.PlaneToWorld(viewTableRecord.ViewDirection);
            var plan = Matrix3d.Displacement(viewTableRecord.Target - Point3d.Origin) * planeToWorld;
            var twist = Matrix3d.Rotation(-viewTableRecord.ViewTwist, viewTableRecord.ViewDirection, viewTableRecord.Target);
            var worldToDisplay = (twist * plan).Inverse();
            extents.TransformBy(worldToDisplay);
            // Set the plot area
            acPlSetVdr.SetPlotWindowArea(acPlSet, new Autodesk.AutoCAD.DatabaseServices.Extents2d(extents.MinPoint.X, extents.MinPoint.Y, extents.MaxPoint.X, extents.MaxPoint.Y));

            // Set the Plot Type to Window
            acPlSetVdr.SetPlotType(acPlSet, Autodesk.AutoCAD.DatabaseServices.PlotType.Window);

            // Set the plot offset to be centered on the page
            acPlSetVdr.SetPlotCentered(acPlSet, true);

            // ScaleToFit together with centering makes the frame fill the chosen paper, whatever
            // its drawing size.
            acPlSetVdr.SetUseStandardScale(acPlSet, true);
            acPlSetVdr.SetStdScaleType(acPlSet, Autodesk.AutoCAD.DatabaseServices.StdScaleType.ScaleToFit);

            acPlSetVdr.SetPlotPaperUnits(acPlSet, PlotPaperUnit.Millimeters);
            acPlSet.ShowPlotStyles = true;
            // Refreshes the validator's lists for the device just set before the style sheet below
            // is chosen.
            acPlSetVdr.RefreshLists(acPlSet);
            acPlSet.PrintLineweights = true;
            acPlSet.PlotPlotStyles = true;
            acPlSet.DrawViewportsFirst = true;
            // Set the plot rotation
            acPlSetVdr.SetPlotRotation(acPlSet, GetPlotRotation(frameRotation));

            // Set the plot style
            acPlSetVdr.SetCurrentStyleSheet(acPlSet, styleSheet);
            acPlSetVdr.SetZoomToPaperOnUpdate(acPlSet, true);
        }

        /// <summary>
        /// Maps the frame's rotation to the paper rotation, always one quarter turn ahead: 0 gives
        /// 90, 90 gives 180, 180 gives 270, and 270 wraps to 0. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private PlotRotation GetPlotRotation(Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotation0:
                    return PlotRotation.Degrees090;
                case Rotation.Rotation90:
                    return PlotRotation.Degrees180;
                case Rotation.Rotation180:
                    return PlotRotation.Degrees270;
                case Rotation.Rotation270:
                    return PlotRotation.Degrees000;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// 配置打印设置
        /// </summary>
        /// <param name="acCurDb"></param>
        /// <param name="acTrans"></param>
        /// <returns></returns>
        private PlotSettings ConfigPlotSetting(Database acCurDb,
            Transaction acTrans, out Layout acLayout, out bool createNew)
        {
            // Builds a new page setup from whatever layout is current, copying its settings so the
            // plot starts from that layout's setup. It is named "MyPageSetup", added to the
            // drawing's plot settings dictionary and registered with acTrans, which then manages
            // it. createNew is set to false on every path.
            PlotSettings acPlSet = null;
            createNew = false;
            LayoutManager acLayoutMgr = LayoutManager.Current;
            acLayout = acTrans.GetObject(
                acLayoutMgr.GetLayoutId(acLayoutMgr.CurrentLayout),
                OpenMode.ForRead) as Layout;
            acPlSet = new PlotSettings(acLayout.ModelType);
            acPlSet.CopyFrom(acLayout);
            acPlSet.PlotSettingsName = "MyPageSetup";
            acPlSet.AddToPlotSettingsDictionary(acCurDb);
            acTrans.AddNewlyCreatedDBObject(acPlSet, true);
            return acPlSet;
        }

        /// <summary>
        /// Looks for paper in two passes. The first pass wants a media whose locale name equals the
        /// frame's computed name exactly. The second accepts any canonical name containing the
        /// frame size's name. An empty result makes both callers throw NBPrintException.
        /// </summary>
        private string GetMediaName(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName)
        {
            string canonicalMediaName =
                 SearchUserDefineMedia(frameBlock, acPlSet, deviceName);
            if (string.IsNullOrEmpty(canonicalMediaName))
            {
                canonicalMediaName =
                     SearchDefaultMedia(frameBlock, acPlSet, deviceName);
            }
            return canonicalMediaName;
        }

        /// <summary>
        /// Returns the first canonical media name of the device that contains the frame size's enum
        /// name, so the device's list order decides between several matches; the result is empty
        /// when none matches.
        /// </summary>
        private string SearchDefaultMedia(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName)
        {
            PlotSettingsValidator psv = PlotSettingsValidator.Current;
            // A null media selects only the device, so its media list can be read; the real media
            // is set later by ConfigValidator.
            psv.SetPlotConfigurationName(acPlSet, deviceName, null);
            var acList = psv.GetCanonicalMediaNameList(acPlSet);
            foreach (string media in acList)
            {
                if (media.Contains(frameBlock.Frame.Size.ToString()))
                {
                    // If it is, use it
                    return media;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares each media's locale name, the one shown to users, with ComputeFrameName,
        /// ignoring case. Returns the canonical name of the first match, or empty.
        /// </summary>
        private string SearchUserDefineMedia(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName)
        {
            PlotSettingsValidator psv = PlotSettingsValidator.Current;
            psv.SetPlotConfigurationName(acPlSet, deviceName, null);
            var acList = psv.GetCanonicalMediaNameList(acPlSet);
            foreach (string media in acList)
            {
                string localeName = psv.GetLocaleMediaName(acPlSet, media);
                string cname = ComputeFrameName(frameBlock.Frame.Size, frameBlock.Frame.Extent);
                if (localeName.Equals(cname, StringComparison.OrdinalIgnoreCase))
                {
                    // If it is, use it

                    return media;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// When frameSize has no named constant, Enum.GetName returns null. The bare case then
        /// yields null and the other case yields "+" followed by the extent; neither equals a
        /// locale name.
        /// </summary>
        private string ComputeFrameName(FrameSize frameSize, FrameExtent frameExtent)
        {
            // The extent is counted in eighths. An extent of 4 gives ext 0.5 and the name
            // "<size>+0.5", while an extent of 0 gives the bare size name. ext is formatted with
            // the invariant culture, so it is "0.5" in every culture, as the paper names are.
            float ext = ((float)frameExtent / 8);
            string cname = string.Empty;
            // ext is exactly 0 only for an extent of 0; an extent of 12 gives 1.5 and the name
            // "<size>+1.5".
            if (ext == 0)
            {
                cname = Enum.GetName(typeof(FrameSize), (int)frameSize);
            }
            else
            {
                cname = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}+{1}", Enum.GetName(typeof(FrameSize), (int)frameSize), ext);
            }
            return cname;
        }

        /// <summary>
        /// Picks the UserDefinedMetric media whose parsed numbers are closest to the frame's
        /// Measurement, by the sum of absolute differences. Only names holding 'x', '(' and '毫' are
        /// parsed. The number between '(' and 'x' is compared with Measurement.Height, and the
        /// number between 'x' and '毫' with Measurement.Width.
        /// </summary>
        private string SearchUserDefineMedia2(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName)
        {
            PlotSettingsValidator psv = PlotSettingsValidator.Current;
            psv.SetPlotConfigurationName(acPlSet, deviceName, null);
            var acList = psv.GetCanonicalMediaNameList(acPlSet);
            Size measurement = frameBlock.Frame.Measurement;
            // The large start value lets any parsed candidate win the first comparison; because
            // the test is a strict <, a later media at the same distance never replaces an earlier
            // one.
            double diff = 1000000;
            string result = string.Empty;
            foreach (string media in acList)
            {
                string localeName = psv.GetLocaleMediaName(acPlSet, media);
                if (media.Contains("UserDefinedMetric"))
                {
                    int xindex = media.IndexOf('x');
                    if (xindex >= 0)
                    {
                        int lpareth = media.IndexOf('(');
                        if (lpareth >= 0)
                        {
                            int mmindex = media.IndexOf('毫');
                            if (mmindex >= 0)
                            {
                                double width, height;
                                if (double.TryParse(media.Substring(lpareth + 1, xindex - lpareth - 1), out width) &&
                                    double.TryParse(media.Substring(xindex + 1, mmindex - xindex - 1), out height))
                                {
                                    // For parsed numbers 297 and 420 and a Measurement of Width
                                    // 420 and Height 297, d is 0 and that media is kept.
                                    double dHeight = Math.Abs(width - measurement.Height);
                                    double dWidth = Math.Abs(height - measurement.Width);
                                    double d = dHeight + dWidth;
                                    if (d < diff)
                                    {
                                        diff = d;
                                        result = media;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Turns the frame's insertion point, width, height and rotation into the axis-aligned
        /// rectangle it covers in world coordinates; Z comes from Position. With Position (100,50),
        /// Width 420 and Height 297: Rotation0 gives (100,50)-(520,347), Rotation90 gives
        /// (-197,50)-(100,470), Rotation180 gives (-320,-247)-(100,50) and Rotation270 gives
        /// (100,-370)-(397,50). Any other rotation returns null.
        /// </summary>
        private Rectangle ComputePlotRegion(FrameBlock frameBlock)
        {
            switch (frameBlock.Rot)
            {
                case Rotation.Rotation0:
                    return new Rectangle()
                    {
                        LeftBottom = frameBlock.Position,
                        RightTop =
                            new DormeLix.Presenter.Geometry.Point3D
                            {
                                X = frameBlock.Position.X + frameBlock.Width,

                                Y = frameBlock.Position.Y + frameBlock.Height,

                                Z = frameBlock.Position.Z
                            },
                    };
                case Rotation.Rotation90:
                    return new Rectangle()
                    {
                        LeftBottom =
                            new DormeLix.Presenter.Geometry.Point3D
                            {
                                X = frameBlock.Position.X - frameBlock.Height,

                                Y = frameBlock.Position.Y,

                                Z = frameBlock.Position.Z
                            },
                        RightTop =
                           new DormeLix.Presenter.Geometry.Point3D
                           {
                               X = frameBlock.Position.X,

                               Y = frameBlock.Position.Y + frameBlock.Width,

                               Z = frameBlock.Position.Z
                           },
                    };
                case Rotation.Rotation180:
                    return new Rectangle()
                    {
                        LeftBottom =
                            new DormeLix.Presenter.Geometry.Point3D
                            {
                                X = frameBlock.Position.X - frameBlock.Width,

                                Y = frameBlock.Position.Y - frameBlock.Height,

                                Z = frameBlock.Position.Z
                            },
                        RightTop = frameBlock.Position,
                    };
                case Rotation.Rotation270:
                    return new Rectangle()
                    {
                        LeftBottom =
                            new DormeLix.Presenter.Geometry.Point3D
                            {
                                X = frameBlock.Position.X,

                                Y = frameBlock.Position.Y - frameBlock.Width,

                                Z = frameBlock.Position.Z
                            },
                        RightTop =
                            new DormeLix.Presenter.Geometry.Point3D
                            {
                                X = frameBlock.Position.X + frameBlock.Height,

                                Y = frameBlock.Position.Y,

                                Z = frameBlock.Position.Z
                            }
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs all output files under one progress dialog whose ranges count files, taken from
        /// PlotCount, while ForeachPlot creates a separate publish engine for each file.
        /// OnBeginPlot and OnBeginSheet are called once for the batch. If ForeachPlot throws, the
        /// closing calls below are skipped and the using block only disposes the dialog.
        /// </summary>
        private void BatchPlot(List<PlotRequest> plotRequest,
            Document acDoc, string deviceName, Database acCurDb, Transaction acTrans, string styleSheet)
        {
            int totalNum = PlotCount(plotRequest);
            using (PlotProgressDialog acPlProgDlg = new PlotProgressDialog(false, 1, true))
            {
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelJobButtonMessage, Resources.Cancel);
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelSheetButtonMessage, Resources.Cancel);
                acPlProgDlg.PlotProgressPos = 0;
                acPlProgDlg.LowerPlotProgressRange = 0;
                acPlProgDlg.UpperPlotProgressRange = totalNum;
                acPlProgDlg.OnBeginPlot();
                acPlProgDlg.IsVisible = true;
                acPlProgDlg.OnBeginSheet();
                acPlProgDlg.LowerSheetProgressRange = 0;
                acPlProgDlg.UpperSheetProgressRange = totalNum;
                // DoPlot appends this extension to every path in OutPaths when it names the output
                // file.
                string ext = ComputeExt(deviceName);
                ForeachPlot(plotRequest, acPlProgDlg, acDoc.Name, ext, false,
                    acCurDb, acTrans, deviceName, styleSheet);
                acPlProgDlg.OnEndSheet();
                acPlProgDlg.PlotProgressPos = 100;
                acPlProgDlg.OnEndPlot();
            }
        }

        /// <summary>
        /// Chooses the file extension from the device name, case-insensitively, testing dwf, pdf
        /// and plt in that order; a name containing several of these gets the first. Other devices
        /// get an empty extension, so the file is written to the path exactly as given. A null
        /// device name throws NullReferenceException.
        /// </summary>
        private string ComputeExt(string deviceName)
        {
            if (deviceName.ToLower().Contains("dwf"))
            {
                return ".dwf";
            }
            if (deviceName.ToLower().Contains("pdf"))
            {
                return ".pdf";
            }
            if (deviceName.ToLower().Contains("plt"))
            {
                return ".plt";
            }
            return string.Empty;
        }

        /// <summary>
        /// 批量打印预览
        /// </summary>
        /// <param name="plotRequest"></param>
        /// <param name="acDoc"></param>
        /// <param name="acCurDb"></param>
        /// <param name="acTrans"></param>
        private void BatchPreview(List<PlotRequest> plotRequest, Document acDoc,
            Database acCurDb, Transaction acTrans, string deviceName, string styleSheet)
        {
            // plotIndex is the request being shown. Each pass of the loop builds a fresh preview
            // engine and dialog for it, and the button the user presses in the preview decides the
            // next pass.
            int plotIndex = 0;
            bool cancel = false;
            while (!cancel)
            {
                // Polls every 100 ms, so a new engine is only created once ProcessPlotState is
                // NotPlotting.
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    Thread.Sleep(100);
                    continue;
                }
                // The flags enable the preview's previous and next buttons only where a
                // neighbouring request exists, which keeps plotIndex inside the list.
                using (PlotEngine acPlEng = PlotFactory.CreatePreviewEngine(PreviewFlag(plotIndex, plotRequest.Count)))
                {
                    using (PlotProgressDialog acPlProgDlg = new PlotProgressDialog(false, 1, true))
                    {
                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelJobButtonMessage, Resources.Cancel);
                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelSheetButtonMessage, Resources.Cancel);
                        acPlProgDlg.PlotProgressPos = 0;
                        acPlProgDlg.LowerPlotProgressRange = 0;
                        acPlProgDlg.UpperPlotProgressRange = 100;
                        acPlProgDlg.OnBeginPlot();
                        acPlProgDlg.IsVisible = true;
                        acPlEng.BeginPlot(acPlProgDlg, null);
                        acPlProgDlg.OnBeginSheet();
                        acPlProgDlg.LowerSheetProgressRange = 0;
                        acPlProgDlg.UpperSheetProgressRange = 100;
                        PreviewEndPlotStatus status = PreviewEndPlotStatus.Normal;
                        bool newCreated = false;
                        try
                        {
                            Layout acLayout;
                            // Setup matches ForeachPlot but runs inside try, so finally still ends
                            // the sheet and the engine when no media is found. The exception then
                            // leaves the loop and reaches Preview's catch.
                            var acPlSet = ConfigPlotSetting(acCurDb, acTrans, out acLayout, out newCreated);
                            Rectangle plotRegion = ComputePlotRegion(plotRequest[plotIndex].FrameBlock);
                            string mediaName = GetMediaName(plotRequest[plotIndex].FrameBlock, acPlSet, deviceName);
                            Logger.Default.DebugFormat("Plot media name:{0}", mediaName);
                            if (string.IsNullOrEmpty(mediaName))
                            {
                                throw new NBPrintException(plotRequest[plotIndex].FrameBlock, "无法找到合适的打印尺寸。");
                            }
                            ConfigValidator(acPlSet,
                                    acLayout, deviceName, mediaName, styleSheet, plotRegion, plotRequest[plotIndex].FrameBlock.Rot);
                            plotRequest[plotIndex].Layout = acLayout;
                            plotRequest[plotIndex].PlotSetting = acPlSet;
                            // DoPlot returns how the user closed the preview; it gets an empty
                            // path and a null extension because preview writes no file.
                            status = DoPlot(plotIndex, plotRequest[plotIndex], string.Empty, acPlEng, acPlProgDlg, acDoc.Name, null,
                                    true);
                        }
                        finally
                        {
                            if (newCreated)
                            {
                                ((PlotSettings)plotRequest[plotIndex].PlotSetting).Dispose();
                            }
                            acPlProgDlg.OnEndSheet();
                            acPlProgDlg.PlotProgressPos = 100;
                            acPlProgDlg.OnEndPlot();
                            acPlEng.EndPlot(null);
                        }
                        // Next and Previous show a neighbouring request on the next pass. Normal,
                        // Cancel and Plot all leave the loop, so choosing Plot in the preview
                        // sends nothing to the device here.
                        if (status == PreviewEndPlotStatus.Next)
                        {
                            ++plotIndex;
                        }
                        else if (status == PreviewEndPlotStatus.Previous)
                        {
                            --plotIndex;
                        }
                        else if (status == PreviewEndPlotStatus.Normal
                            || status == PreviewEndPlotStatus.Cancel)
                        {
                            cancel = true;
                        }
                        else if (status == PreviewEndPlotStatus.Plot)
                        {
                            cancel = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always allows Plot, adds PreviousSheet after the first request and adds NextSheet before
        /// the last. For 3 requests, index 0 gives Plot|NextSheet, 1 gives all three and 2 gives
        /// Plot|PreviousSheet; a single request gets Plot only.
        /// </summary>
        private int PreviewFlag(int plotIndex, int totalNum)
        {
            PreviewEngineFlags flag = PreviewEngineFlags.Plot;
            if (plotIndex > 0)
            {
                flag |= PreviewEngineFlags.PreviousSheet;
            }
            if (plotIndex < totalNum - 1)
            {
                flag |= PreviewEngineFlags.NextSheet;
            }
            return (int)flag;
        }

        /// <summary>
        /// Builds and configures a page setup once for each request, then plots it to every path in
        /// OutPaths, each with its own publish engine. A missing media throws NBPrintException out
        /// of the loop and ends the batch. An error for one output file is reported through
        /// OnPrindEnd and the next file is tried, while a user break stops the rest of the batch.
        /// </summary>
        private void ForeachPlot(List<PlotRequest> plotRequest, PlotProgressDialog acPlProgDlg,
            string docName, string extension, bool preview, Database acCurDb, Transaction acTrans, string deviceName, string styleSheet)
        {
            // index counts files across all requests and sets the sheet progress position in
            // DoPlot.
            int index = 0;
            foreach (var request in plotRequest)
            {
                bool cancel = false;
                Layout acLayout;
                bool newCreated;
                var acPlSet
                    = ConfigPlotSetting(acCurDb, acTrans, out acLayout, out newCreated);
                Rectangle plotRegion = ComputePlotRegion(request.FrameBlock);
                string mediaName = GetMediaName(request.FrameBlock, acPlSet, deviceName);
                Logger.Default.DebugFormat("Plot media name:{0}", mediaName);

                if (string.IsNullOrEmpty(mediaName))
                {
                    throw new NBPrintException(request.FrameBlock, "无法找到合适的打印尺寸。");
                }
                ConfigValidator(acPlSet,
                        acLayout, deviceName, mediaName, styleSheet, plotRegion, request.FrameBlock.Rot);
                request.Layout = acLayout;
                request.PlotSetting = acPlSet;

                foreach (var outPath in request.OutPaths)
                {
                    // Waits, polling every 100 ms, until no other plot is running before the next
                    // publish engine is created.
                    while (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    using (PlotEngine acPlEng = PlotFactory.CreatePublishEngine())
                    {
                        try
                        {
                            // After a cancel, the remaining paths of this request are skipped;
                            // break leaves the path loop and the method returns below.
                            if (cancel)
                            {
                                break;
                            }
                            Logger.Default.DebugFormat("Begin to plot. Position: {0}; Rotation:{1}; Outpath:{2} ",
                                request.FrameBlock.Position, request.FrameBlock.Rot, outPath);
                            // 判断路径有效性
                            if (!ValidPath(outPath))
                            {
                                throw new IOException("非法的文件名");
                            }
                            acPlEng.BeginPlot(acPlProgDlg, null);
                            Logger.Default.Debug("Begin");
                            DoPlot(index++, request, outPath, acPlEng, acPlProgDlg, docName, extension,
                                preview);
                            Logger.Default.Debug("End");
                        }
                        catch (Exception ex)
                        {
                            switch (ex.ErrorStatus)
                            {
                                case ErrorStatus.NoFileName:
                                    if (OnPrindEnd != null)
                                    {
                                        OnPrindEnd(this, new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail) { ErrorMsg = "非法的文件名" });
                                    }
                                    break;
                                // UserBreak and BadDxf are both reported as Cancelled and set
                                // cancel, which stops the rest of the batch.
                                case ErrorStatus.UserBreak:
                                case ErrorStatus.BadDxf:
                                    OnPrindEnd?.Invoke(this, new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Cancelled) { ErrorMsg = "被取消" });
                                    cancel = true;
                                    break;
                                default:
                                    OnPrindEnd?.Invoke(this, new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
                                    break;

                            }
                            // continue moves to the next path after finally has ended the engine;
                            // with cancel set, that path is then skipped.
                            continue;
                        }
                        catch (System.Exception ex)
                        {
                            ACadHelper.WriteInfoMessage(ex.Message);
                            Logger.Default.ErrorFormat("Fail to plot: " + outPath, ex);
                            OnPrindEnd?.Invoke(this, new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
                        }
                        finally
                        {
                            // EndPlot is called for every engine created, even when BeginPlot did
                            // not run; its errors are swallowed so the loop carries on.
                            try
                            {
                                acPlEng.EndPlot(null);
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
                // The page setup is built once per request and shared by all its paths, and it is
                // disposed here only when it was marked newly created.
                if (newCreated)
                {
                    acPlSet.Dispose();
                }
                if (cancel)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Stages of the plot engine sequence; DoPlot records in a local the stage it has reached.
        /// </summary>
        private enum PlotStep
        {
            None,
            BeginPlot,
            BeginDocument,
            BeginPage,
            BeginGenerateGraphics,
        }

        /// <summary>
        /// 计算待打印文件总数目
        /// </summary>
        /// <param name="plotRequest"></param>
        /// <returns></returns>
        private int PlotCount(List<PlotRequest> plotRequest)
        {
            // Counts one per output path, so two requests with 2 and 3 paths give 5, and an empty
            // list gives 0. The result is the top of the batch dialog's progress ranges.
            int count = 0;
            foreach (var request in plotRequest)
            {
                // 对需要输出多个文件的相同图框
                foreach (var outPath in request.OutPaths)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Plots one page for request. It validates the plot info built from the request's layout
        /// and page setup, then runs the engine through BeginDocument, BeginPage, graphics, EndPage
        /// and EndDocument. The caller must have called BeginPlot on acPlEng already and calls
        /// EndPlot afterwards. The returned status comes from the preview window and only has
        /// meaning in preview.
        /// </summary>
        private PreviewEndPlotStatus DoPlot(int index, PlotRequest request, string outPath, PlotEngine acPlEng, PlotProgressDialog acPlProgDlg, string docName, string extension, bool preview)
        {
            // An existing file at the final path that is held open elsewhere stops the plot with
            // IOException; the check is skipped in preview and when there is no extension.
            if (!preview && !string.IsNullOrEmpty(extension) && File.Exists(outPath + extension) && UtilityHelper.IsOccupied(outPath + extension))
            {
                throw new IOException("文件被占用");
            }
            PlotStep step = PlotStep.None;
            PreviewEndPlotInfo preEndPlotInfo = new PreviewEndPlotInfo();
            using (PlotInfo acPlInfo = new PlotInfo())
            {
                acPlInfo.Layout = ((Layout)request.Layout).ObjectId;
                // OverrideSettings makes the engine use the configured page setup instead of the
                // layout's own settings.
                acPlInfo.OverrideSettings = (PlotSettings)request.PlotSetting;
                using (PlotInfoValidator acPlInfoVdr = new PlotInfoValidator())
                {
                    acPlInfoVdr.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
                    acPlInfoVdr.Validate(acPlInfo);
                    acPlProgDlg.set_PlotMsgString(PlotMessageIndex.DialogTitle, string.Format("{0} - {1}", Resources.ploting, outPath));
                    using (PlotPageInfo acPlPageInfo = new PlotPageInfo())
                    {
                        //3. Start to plot
                        step = PlotStep.BeginDocument;
                        // Output goes to a file only when not previewing. The file name is outPath
                        // plus extension, which in preview is empty because the path is empty and
                        // the extension null.
                        acPlEng.BeginDocument(
                            acPlInfo,
                            docName,//文档的名称 ，用户规定了
                            null, //全局图形处理器名称
                            1,//要生产的拷贝文本的份数
                            !preview,
                            outPath + extension);//输出文件名称
                        acPlProgDlg.SheetProgressPos = index;
                        acPlEng.BeginPage(acPlPageInfo, acPlInfo, true, null);
                        // Some plotter drivers, such as the PressReady driver, rely on
                        // the BeginGenerateGaphics methods and EndGenerateGraphics
                        // methods to be called. They are optional, but make this call
                        // for best printing support.
                        step = PlotStep.BeginGenerateGraphics;
                        acPlEng.BeginGenerateGraphics(null);
                        acPlEng.EndGenerateGraphics(null);
                        acPlEng.EndPage(preEndPlotInfo);
                        acPlEng.EndDocument(null);
                    }
                }
            }
            // Success is reported after EndDocument; an exception thrown by a handler is only
            // logged, so it does not turn a finished plot into a failure.
            acPlProgDlg.SheetProgressPos = index + 1;
            try
            {
                OnPrindEnd?.Invoke(this, new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Success));
            }
            catch(System.Exception e)
            {
                Logger.Default.Error(e);
            }
            return preEndPlotInfo.Status;
        }

    }

}
