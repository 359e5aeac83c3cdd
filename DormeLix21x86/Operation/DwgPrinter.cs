/*
 * Plots rectangular drawing frames from the active AutoCAD drawing, either to output files or
 * through an interactive preview window. The public entry points stop the frame layer from
 * plotting and, when printing, force foreground plotting through the BACKGROUNDPLOT system
 * variable. They then open one transaction and pass the requests to a batch plot loop or a batch
 * preview loop. For each frame, a page setup is copied from the current layout and a paper size is
 * picked from the device's media list. The plot window is derived from the frame's position, size
 * and rotation, and DoPlot then drives the plot engine through its document, page and graphics
 * stages. Results go back through OnPrindEnd for each sheet, and exceptions are caught at the
 * entry points, logged, uploaded to analytics and turned into failure events.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using RALRITIA.UI.Entity;
using DormeLix.Presenter.Geometry;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Analytics;
using RALRITIA.UI.Properties;
using NB.Common;
using Exception = System.Exception;

namespace DormeLix.Operation {
    class DwgPrinter : IPrinter {
        /// <summary>
        /// Raised once for each output file or previewed sheet that plots successfully, and once
        /// for each failure. The FrameBlock is null when a batch fails with an exception that
        /// carries no block.
        /// </summary>
        public event OnPrintEndEventHandler OnPrindEnd;
        /// <summary>
        /// Raised only when a batch print or preview finishes without an exception escaping to the
        /// entry point; the single-frame Print never raises it.
        /// </summary>
        public event EventHandler<EventArgs> OnBatchPrintEnd;
        /// <summary>
        /// Plots one frame to one output path. The call is synchronous because BACKGROUNDPLOT is
        /// held at 0 for its duration. Failures are reported only through OnPrindEnd and are never
        /// rethrown.
        /// </summary>
        public void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath) {
            // A null backup means the variable could not be read, so the finally block leaves it
            // untouched instead of writing a guessed value.
            var backupPlot = GetUserBackgroundPlot();
            SetBackgroundPlot(0);
            try {
                // The path is probed by creating the file before any engine work starts, so an
                // unwritable or malformed path fails fast as an IOException whose message is the
                // path.
                if(!ValidPath(outPath)) {
                    throw new IOException(outPath);
                }

                var req = new List<PlotRequest>() {
                        new PlotRequest(){ FrameBlock=frameBlock, OutPaths=new List<string>(){ outPath} }
                 };
                // The frame layer is switched off for plotting before any page setup is built, so
                // the frame border drawn on that layer does not appear in the output.
                SetFrameNotPlottable();
                InternalPrint(req, deviceName, styleSheet, false);
            }catch(Exception ex) {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                // AutoCAD reports a missing or invalid output name with this status text, so it is
                // replaced by a readable message meaning "invalid file name"; every other message
                // is passed through unchanged.
                if(ex.Message== "eNoFileName") {
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Fail) {
                        ErrorMsg = "非法的文件名"
                    });
                }else {
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Fail) {
                        ErrorMsg = ex.Message
                    });
                }
            }finally {
                // The user's own BACKGROUNDPLOT value is restored whether plotting succeeded or
                // threw.
                if(backupPlot != null) {
                    SetBackgroundPlot(backupPlot.Value);
                }
            }
        }

        /// <summary>
        /// Plots every output path of every request in order. An NBPrintException carries the frame
        /// that failed, so the failure event can name it; any other exception is reported with a
        /// null block.
        /// </summary>
        public void Print(List<PlotRequest> requests, string deviceName, string styleSheet) {
            var backupPlot = GetUserBackgroundPlot();
            SetBackgroundPlot(0);
            try {
                SetFrameNotPlottable();
                InternalPrint(requests, deviceName, styleSheet, false);
                // This is reached only if ForeachPlot returns normally, which includes the case
                // where the user cancels part way through.
                OnBatchPrintEnd?.Invoke(this, EventArgs.Empty);
            }catch(NBPrintException ex) {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(ex.Block, PrintResultArg.Status.Fail) {
                    ErrorMsg = ex.Message,
                });
            }catch(Exception e) {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", e);
                new ExceptionAnalyticsItem(e).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Fail) { ErrorMsg=e.Message} );
            }finally {
                if(backupPlot != null) {
                    SetBackgroundPlot(backupPlot.Value);
                }
            }
        }

        /// <summary>
        /// Runs the preview loop without touching BACKGROUNDPLOT, and uses the same error reporting
        /// as the batch Print.
        /// </summary>
        public void Preview(List<PlotRequest> requests, string deviceName, string styleSheet) {
            try {
                SetFrameNotPlottable();
                InternalPrint(requests, deviceName, styleSheet, true);
                OnBatchPrintEnd?.Invoke(this, EventArgs.Empty);
            }catch(NBPrintException ex) {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(ex.Block, PrintResultArg.Status.Fail) { 
                    ErrorMsg=ex.Message
                });
            }catch(Exception e) {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}",e);
                new ExceptionAnalyticsItem(e).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Fail) { 
                    ErrorMsg=e.Message
                });
            }
        }

        /// <summary>
        /// Sets the frame layer of the working database to non-plottable inside its own committed
        /// transaction. Nothing in this class sets the layer back. Any failure is logged and
        /// swallowed, so printing goes on with the layer unchanged.
        /// </summary>
        private void SetFrameNotPlottable() {
            try {
                Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;

                using(Transaction incTrans = db.TransactionManager.StartTransaction())
                using(LayerTable acLyrTbl = incTrans.GetObject(db.LayerTableId,
                                                OpenMode.ForWrite) as LayerTable) {
                    // The layer is looked up by name first, so a drawing without the frame layer
                    // commits an empty change and is not treated as an error.
                    if(acLyrTbl.Has(DwgHelper.FRAME_LAYER_NAME)) {
                        using(
                           LayerTableRecord acLyrTblRec= incTrans.GetObject(acLyrTbl[DwgHelper.FRAME_LAYER_NAME],
                                                OpenMode.ForWrite) as LayerTableRecord) {
                            acLyrTblRec.IsPlottable = false;
                        }

                    }incTrans.Commit();
                }
                
            }catch(Exception ex) {
                // Errors here must not stop the plot, so they are only logged and uploaded.
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Tests writability by creating the file at the path and returning true if that succeeds.
        /// The finally block always disposes the stream and then deletes the file at that path,
        /// ignoring any delete error, so no probe file is left behind.
        /// </summary>
        private bool ValidPath(string path) {
            FileStream fs = null;
            try {
                fs=File.Create(path);
                return true;
            } catch(Exception ex) {
                return false;
            } finally {
                if(fs!=null) {
                    fs.Dispose();
                }

                try {
                    File.Delete(path);
                }catch(Exception ex) { }
            }
        }

        /// <summary>
        /// Writes the BACKGROUNDPLOT system variable. A value of 0 makes plotting run in the
        /// foreground, so the loops below can wait on PlotFactory state. Failures are logged rather
        /// than thrown, so plotting still proceeds.
        /// </summary>
        private void SetBackgroundPlot(short val) {
            try {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("BACKGROUNDPLOT", val);
            }catch(Exception e) {
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// Reads BACKGROUNDPLOT as a short. A read or cast failure yields null, which tells the
        /// callers to skip restoring it.
        /// </summary>
        private short? GetUserBackgroundPlot() {
            try {
                return (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("BACKGROUNDPLOT");
            }catch(Exception e) {
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
                return null;
            }
        }

        /// <summary>
        /// Runs the batch inside one transaction on the active document's database. That
        /// transaction is disposed without Commit, so the page setups that ConfigPlotSetting adds
        /// to it are rolled back when it is disposed.
        /// </summary>
        private void InternalPrint(List<PlotRequest> requests, string deviceName, string styleSheet, bool preview) {
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            using(Transaction acTrans = acCurDb.TransactionManager.StartTransaction()) {
                if(preview) {
                    BatchPreview(requests, acDoc, acCurDb, acTrans, deviceName, styleSheet);
                }else {
                    BatchPlot(requests, acDoc, deviceName, acCurDb, acTrans, styleSheet);
                }
            }
        }

        /// <summary>
        /// Applies all plot options to the page setup for one frame: the device and media, a window
        /// area in display coordinates, scale-to-fit on millimetre paper, centring, plot styles,
        /// lineweights, rotation and the style sheet. The plot configuration has to be set first
        /// because the media name is only valid for that device.
        /// </summary>
        private void ConfigValidator(PlotSettings acPlSet,
                                    Layout acLayout,
                                      string deviceName,
                                      string mediaName,
                                      string styleSheet,
                                      Rectangle plotRegion,
                                      Rotation frameRotation) {
            PlotSettingsValidator acPlSetVdr = PlotSettingsValidator.Current;

            // We need to link the PlotConfig with the PlotSettings
            // before we can configure its layout handle as it needs
            // to refer to Plotconfig specific media names, etc

            acPlSetVdr.SetPlotConfigurationName(acPlSet, deviceName, mediaName);
            // The frame rectangle is in world coordinates, but the plot window is read in the
            // current view's display coordinates, so the current view supplies the transform.
            ViewTableRecord view = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView();
            var win = new Extents3d(new Point3d(plotRegion.LeftBottom.X, plotRegion.LeftBottom.Y, 0),
                                    new Point3d(plotRegion.RightTop.X, plotRegion.RightTop.Y, 0));
            // Builds the display-to-world matrix from the view direction, the view target and the
            // negated twist. Inverting it gives world-to-display. In a plain top view with no
            // twist and the target at the origin, the rectangle passes through unchanged.
            var viewMatrix = Matrix3d.PlaneToWorld(view.ViewDirection);
            viewMatrix = Matrix3d.Displacement(view.Target - Point3d.Origin) * viewMatrix;
            viewMatrix = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) * viewMatrix;
            viewMatrix = viewMatrix.Inverse();

            win.TransformBy(viewMatrix);
            // After the transform only X and Y are kept. The min and max points still bound the
            // window because the rectangle is axis-aligned in a view without twist.
            acPlSetVdr.SetPlotWindowArea(acPlSet, new Extents2d(win.MinPoint.X, win.MinPoint.Y, win.MaxPoint.X, win.MaxPoint.Y));

            acPlSetVdr.SetPlotType(acPlSet, Autodesk.AutoCAD.DatabaseServices.PlotType.Window);
            acPlSetVdr.SetPlotCentered(acPlSet, true);

            acPlSetVdr.SetUseStandardScale(acPlSet, true);
            // Scale-to-fit, together with the centring above, stretches the window to the chosen
            // paper, so a small mismatch between frame size and media size does not clip the
            // drawing.
            acPlSetVdr.SetStdScaleType(acPlSet, StdScaleType.ScaleToFit);
            acPlSetVdr.SetPlotPaperUnits(acPlSet, PlotPaperUnit.Millimeters);
            acPlSet.ShowPlotStyles = true;

            // RefreshLists is called once the device, media and window are set, so the validator's
            // lists match the new configuration before the remaining options are applied.
            acPlSetVdr.RefreshLists(acPlSet);
            // The follow feature is very important
            acPlSet.PrintLineweights = true;
            acPlSet.PlotPlotStyles = true;
          
            //// 在批量打印中由于量大经常会出现不同页码的图重影现象，所以先画OLE图层再画其他图层打印可以解决这个问题 bug:3178
            acPlSet.DrawViewportsFirst = true;
            // The plot rotation is derived from the frame's own rotation, so rotated frames come
            // out upright on the sheet.
            acPlSetVdr.SetPlotRotation(acPlSet, GetPlotRotation(frameRotation));

            acPlSetVdr.SetCurrentStyleSheet(acPlSet, styleSheet); 

            // Makes the plot fit the paper again whenever the page setup is updated.
            acPlSetVdr.SetZoomToPaperOnUpdate(acPlSet, true);
        }

        /// <summary>
        /// Maps the frame rotation to a plot rotation that is always 90 degrees further on,
        /// wrapping around. For example, Rotation0 gives Degrees090 and Rotation270 gives
        /// Degrees000.
        /// </summary>
        private PlotRotation GetPlotRotation(Rotation rotation) {
            switch(rotation) {
                case Rotation.Rotation0:
                    return PlotRotation.Degrees090;
                case Rotation.Rotation90:
                    return PlotRotation.Degrees180;
                case Rotation.Rotation180:
                    return PlotRotation.Degrees270;
                case Rotation.Rotation270:
                    return PlotRotation.Degrees000;
                default:
                    // An undefined Rotation value aborts the whole batch through the caller's
                    // exception handling.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds a fresh page setup for one sheet by copying the current layout's settings.
        /// createNew is set only to false here, and callers dispose the settings only when it comes
        /// back true.
        /// </summary>
        private PlotSettings ConfigPlotSetting(Database acCurDb, Transaction acTrans, out Layout acLayout, out bool createNew) {
            PlotSettings acPlSet = null;
            createNew = false;
            // Create a new, custom one based on the current layout
            LayoutManager acLayoutMgr = LayoutManager.Current;
            acLayout = acTrans.GetObject(acLayoutMgr.GetLayoutId(acLayoutMgr.CurrentLayout),
                            OpenMode.ForRead) as Layout;

            // The settings are created with the layout's model type, so CopyFrom takes model-space
            // or paper-space settings to match the current layout.
            acPlSet = new PlotSettings(acLayout.ModelType);
            acPlSet.CopyFrom(acLayout);
            acPlSet.PlotSettingsName = "MyPageSetup";
            // The setup is added to the database dictionary under a fixed name and registered with
            // the caller's transaction. Because that transaction is not committed, the entry does
            // not stay in the drawing.
            acPlSet.AddToPlotSettingsDictionary(acCurDb);
            acTrans.AddNewlyCreatedDBObject(acPlSet, true);
            return acPlSet;
        }

        /// <summary>
        /// Picks the canonical media name for a frame. An exact match of the localized name against
        /// Frame.MediaName comes first; if there is none, the first canonical name containing
        /// Frame.StandardMediaName is used. An empty result makes the callers throw
        /// NBPrintException with a message meaning "no suitable print size found".
        /// </summary>
        private string GetMediaName(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName) {
            string mediaName = SearchUserDefineMedia(frameBlock, acPlSet, deviceName);
            if(string.IsNullOrEmpty(mediaName)) {
                mediaName = SearchDefaultMedia(frameBlock, acPlSet, deviceName);
            }

            return mediaName;
        }

        /// <summary>
        /// Passing a null media name only attaches the device, so the validator can list that
        /// device's canonical media names.
        /// </summary>
        private string SearchDefaultMedia(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName) {
            PlotSettingsValidator acPlSetVdr = PlotSettingsValidator.Current;
            // We need to link the PlotConfig with the PlotSettings
            // before we can configure its layout handle as it needs
            // to refer to Plotconfig specific media names, etc
            acPlSetVdr.SetPlotConfigurationName(acPlSet, deviceName, null);
            var nameList = acPlSetVdr.GetCanonicalMediaNameList(acPlSet);
            foreach(var mediaName in nameList) {
                // This is a substring test and the first hit in the device's list wins. A short
                // standard name can therefore match a longer variant of the same paper if that
                // variant is listed earlier.
                if(mediaName.Contains(frameBlock.Frame.StandardMediaName)) {
                    return mediaName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Matches the user's paper name against the localized media names, ignoring case, but
        /// returns the canonical name, because SetPlotConfigurationName expects canonical names.
        /// </summary>
        private string SearchUserDefineMedia(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName) {
            PlotSettingsValidator acPlSetVdr = PlotSettingsValidator.Current;
            // We need to link the PlotConfig with the PlotSettings
            // before we can configure its layout handle as it needs
            // to refer to Plotconfig specific media names, etc
            acPlSetVdr.SetPlotConfigurationName(acPlSet, deviceName, null);
            var nameList = acPlSetVdr.GetCanonicalMediaNameList(acPlSet);
            foreach(var mediaName in nameList) {
                // Localized names are what the device's paper list shows, so this is the form in
                // which a user-typed media name can match.
                var name = acPlSetVdr.GetLocaleMediaName(acPlSet, mediaName);
                if(name.Equals(frameBlock.Frame.MediaName, StringComparison.OrdinalIgnoreCase)) {
                    return mediaName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Picks the custom metric paper whose parsed size is closest to the frame's measured size.
        /// The distance is the sum of the absolute width and height differences. An empty string is
        /// returned when no custom metric media name can be parsed.
        /// </summary>
        private string SearchUserDefineMedia2(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName) {
            PlotSettingsValidator acPlSetVdr = PlotSettingsValidator.Current;
            // We need to link the PlotConfig with the PlotSettings
            // before we can configure its layout handle as it needs
            // to refer to Plotconfig specific media names, etc
            acPlSetVdr.SetPlotConfigurationName(acPlSet, deviceName, null);
            var nameList = acPlSetVdr.GetCanonicalMediaNameList(acPlSet);
            var size = frameBlock.Frame.Measurement;
            // This starting distance is larger than any realistic paper difference, so the first
            // parsed candidate always replaces it.
            double deviation = 1000000;
            string resultName = string.Empty;
            foreach(var mediaName in nameList) {
                var name = acPlSetVdr.GetLocaleMediaName(acPlSet, mediaName);
                if(mediaName.Contains("UserDefinedMetric")) {
                    var xIndex = mediaName.IndexOf('x');
                    if(xIndex >= 0) {
                        var startIndex = mediaName.IndexOf('(');
                        if(startIndex >= 0) {
                            var endIndex = mediaName.IndexOf('毫');
                            if(endIndex >= 0) {
                                double width, height;
                                // Width is the text between '(' and the first 'x', and height is
                                // the text between 'x' and '毫'. For example, "UserDefinedMetric
                                // (420.00 x 297.00毫米)" gives width 420 and height 297; a name
                                // without all three markers is skipped.
                                if(double.TryParse(mediaName.Substring(startIndex + 1, xIndex - startIndex - 1), out width) &&
                                    double.TryParse(mediaName.Substring(xIndex + 1, endIndex - xIndex - 1), out height)) {
                                    // The media width is compared with the frame's Height and the
                                    // media height with its Width. With that example and a
                                    // Measurement of Width 297 and Height 420, both differences
                                    // are 0, so the candidate is chosen.
                                    var widthDiff = Math.Abs(width - size.Height);
                                        var heightDiff = Math.Abs(height - size.Width);
                                        if(widthDiff + heightDiff < deviation) {
                                            deviation = widthDiff + heightDiff;
                                            resultName = mediaName;

                                        }
                                }
                            }
                        }
                    }
                }
            }

            return resultName;
        }

        /// <summary>
        /// Turns the frame's insertion point, size and rotation into an axis-aligned world
        /// rectangle. The insertion point ends up at a different corner for each rotation, and for
        /// 90 and 270 degrees the width and height swap axes.
        /// </summary>
        private Rectangle ComputePlotRegion(FrameBlock frameBlock) {
            switch(frameBlock.Rot) {
                case Rotation.Rotation0:
                    return new Rectangle() {
                        LeftBottom = frameBlock.Position,
                        RightTop = new Point3D() {
                            X = frameBlock.Position.X + frameBlock.Width,
                            Y = frameBlock.Position.Y + frameBlock.Height,
                            Z = frameBlock.Position.Z,
                        }
                    };
                // Example: Position (100, 50), Width 420 and Height 297 give LeftBottom (-197, 50)
                // and RightTop (100, 470), because the frame extends left and up from its
                // insertion point.
                case Rotation.Rotation90:
                    return new Rectangle() {
                        LeftBottom = new Point3D() {
                            X = frameBlock.Position.X - frameBlock.Height,
                            Y = frameBlock.Position.Y,
                            Z = frameBlock.Position.Z
                        },
                        RightTop = new Point3D() {
                            X = frameBlock.Position.X,
                            Y = frameBlock.Position.Y + frameBlock.Width,
                            Z = frameBlock.Position.Z
                        }
                    };
                case Rotation.Rotation180:
                    return new Rectangle() {
                        LeftBottom = new Point3D() {
                            X = frameBlock.Position.X - frameBlock.Width,
                            Y = frameBlock.Position.Y - frameBlock.Height,
                            Z = frameBlock.Position.Z,
                        },
                        RightTop = frameBlock.Position
                    };
                case Rotation.Rotation270:
                    return new Rectangle() {
                        LeftBottom = new Point3D() {
                            X = frameBlock.Position.X,
                            Y = frameBlock.Position.Y - frameBlock.Width,
                            Z = frameBlock.Position.Z,
                        },
                        RightTop = new Point3D() {
                            X = frameBlock.Position.X + frameBlock.Height,
                            Y = frameBlock.Position.Y,
                            Z = frameBlock.Position.Z
                        }
                    };
                default:
                    // An unknown rotation gives null. ConfigValidator would then fail on the null
                    // region, and the caller's handler reports that failure.
                    return null;
            }
        }

        /// <summary>
        /// Plots all requests through one shared progress dialog. Its sheet range equals the total
        /// number of output paths, so SheetProgressPos in DoPlot counts files rather than frames.
        /// </summary>
        private void BatchPlot(List<PlotRequest> plotRequest, Autodesk.AutoCAD.ApplicationServices.Document acDoc, string deviceName, Database acCurDb, Transaction acTrans, string styleSheet) {
            var plotCount = PlotCount(plotRequest);
            // The dialog is set up for plotting rather than preview, for one sheet, with a cancel
            // button, which is the source of the cancel errors handled in ForeachPlot.
            using(PlotProgressDialog acPlProgDlg = new PlotProgressDialog(false, 1, true)) {
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCancelingCurrent, Resources.Cancel);
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCanceling, Resources.Cancel);
                acPlProgDlg.PlotProgressPos = 0;
                acPlProgDlg.LowerPlotProgressRange = 0;
                acPlProgDlg.UpperPlotProgressRange = plotCount;
                acPlProgDlg.OnBeginPlot();
                acPlProgDlg.IsVisible = true;
                acPlProgDlg.OnBeginSheet();
                acPlProgDlg.LowerSheetProgressRange = 0;
                acPlProgDlg.UpperSheetProgressRange = plotCount;
                // The file extension depends only on the device name, so it is computed once for
                // the whole batch.
                var extension = ComputeExt(deviceName);
                ForeachPlot(plotRequest, acPlProgDlg,acDoc.Name, extension, false,acCurDb, acTrans, deviceName, styleSheet);
                acPlProgDlg.OnEndSheet();
                acPlProgDlg.PlotProgressPos = 100;
                acPlProgDlg.OnEndPlot();
            }
        }

       /// <summary>
       /// Chooses the output extension from the device name, ignoring case and checking dwf, then
       /// pdf, then plt. For example, a device named "DWG To PDF.pc3" gives ".pdf".
       /// </summary>
       private string ComputeExt(string deviceName) {
            if(deviceName.ToLower().Contains("dwf")) {
                return ".dwf";
            }else if(deviceName.ToLower().Contains("pdf")) {
                return ".pdf";
            }else if(deviceName.ToLower().Contains("plt")) {
                return ".plt";
            }

            // With no extension, DoPlot skips its file-in-use check and uses the output path
            // exactly as given.
            return String.Empty;
        }

        /// <summary>
        /// Shows one frame at a time in the preview window and follows the user's choice. Next and
        /// Previous move the index and rebuild the engine for the new sheet, while Plot, Normal and
        /// Cancel end the loop. An exception from a sheet runs the finally block and then escapes
        /// to Preview.
        /// </summary>
        private void BatchPreview(List<PlotRequest> plotRequest, Autodesk.AutoCAD.ApplicationServices.Document acDoc, Database acCurDb, Transaction acTrans, string deviceName, string styleSheet) {
            int plotIndex = 0;
            var bBreak = false;
            while(!bBreak) {
                // A new preview engine is created only once PlotFactory reports it is idle, so the
                // loop polls every 100 ms until any running plot finishes.
                if(PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting) {
                    Thread.Sleep(100);
                    continue;
                }
                // The flags enable the previous and next buttons only where a neighbouring sheet
                // exists, so plotIndex stays within the request list.
                using(PlotEngine acPlEng = PlotFactory.CreatePreviewEngine(PreviewFlag(plotIndex, 
                                                                                        plotRequest.Count))) {
                    using(PlotProgressDialog acPlProgDlg = new PlotProgressDialog(false, 1, true)) {
                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCancelingCurrent, Resources.Cancel);
                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCanceling, Resources.Cancel);
                        acPlProgDlg.PlotProgressPos = 0;
                        acPlProgDlg.LowerPlotProgressRange = 0;
                        acPlProgDlg.UpperPlotProgressRange = 100;
                        acPlProgDlg.OnBeginPlot();
                        acPlProgDlg.IsVisible = true;
                        acPlEng.BeginPlot(acPlProgDlg, null);
                        acPlProgDlg.OnBeginSheet();
                        acPlProgDlg.LowerSheetProgressRange = 0;
                        acPlProgDlg.UpperSheetProgressRange = 100;
                        PreviewEndPlotStatus ret= PreviewEndPlotStatus.Normal;
                        bool clear = false;
                        try {
                            // A new page setup is built on every pass, because the user can move
                            // back and forth between frames with different sizes and rotations.
                            PlotSettings acPlSet = ConfigPlotSetting(acCurDb, acTrans, out var acLayout, out clear);
                            Rectangle plotRegion = ComputePlotRegion(plotRequest[plotIndex].FrameBlock);
                            var mediaName = GetMediaName(plotRequest[plotIndex].FrameBlock, acPlSet, deviceName);
                            Logger.Default.DebugFormat("Plot media name:{0}", mediaName);
                            if(string.IsNullOrEmpty(mediaName)) {
                                throw new NBPrintException(plotRequest[plotIndex].FrameBlock, "无法找到合适的打印尺寸。");
                            }
                            ConfigValidator(acPlSet, acLayout, deviceName, mediaName, styleSheet, plotRegion, plotRequest[plotIndex].FrameBlock.Rot);
                            plotRequest[plotIndex].Layout = acLayout;
                            plotRequest[plotIndex].PlotSetting = acPlSet;
                            // An empty output path and a null extension are passed, and the
                            // preview flag stops DoPlot from writing a file. The returned status
                            // reflects the button the user pressed.
                            ret = DoPlot(plotIndex, plotRequest[plotIndex], string.Empty, acPlEng, acPlProgDlg, acDoc.Name, null, true);
                        }finally {
                            if(clear) {
                                (plotRequest[plotIndex].PlotSetting as PlotSettings).Dispose();
                            }
                            acPlProgDlg.OnEndSheet();
                            acPlProgDlg.PlotProgressPos = 100;
                            acPlProgDlg.OnEndPlot();
                            acPlEng.EndPlot(null);
                        }
                        if(ret == PreviewEndPlotStatus.Next) {
                            plotIndex++;
                        }else if(ret == PreviewEndPlotStatus.Previous) {
                            plotIndex--;
                        }else if(ret == PreviewEndPlotStatus.Normal || ret== PreviewEndPlotStatus.Cancel) {
                            bBreak = true;
                        }else if(ret == PreviewEndPlotStatus.Plot) {
                            bBreak = true;
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Builds the preview engine flags for one sheet. Plot is always set, PreviousSheet is
        /// added after the first sheet and NextSheet before the last. For example, with three
        /// requests, index 0 gives Plot|NextSheet, index 1 gives all three, and index 2 gives
        /// Plot|PreviousSheet.
        /// </summary>
        private int PreviewFlag(int plotIndex, int totalNum) {
            var flag = PreviewEngineFlags.Plot;
            if(plotIndex > 0) {
                flag |= PreviewEngineFlags.PreviousSheet;
            }
            if(plotIndex < totalNum - 1) {
                flag |= PreviewEngineFlags.NextSheet;
            }
            return (int)flag;
        }

        /// <summary>
        /// For each request, one page setup is configured and then reused for every one of its
        /// output paths. Each path gets its own publish engine. Per-file failures become failure
        /// events and the loop continues, while a user cancel stops the whole batch.
        /// </summary>
        private void ForeachPlot(List<PlotRequest> plotRequest, PlotProgressDialog acPlProgDlg,string docName, string extension, bool preview, Database acCurDb, Transaction acTrans, string deviceName, string styleSheet) {
            int plotIndex=0;
            foreach(var item in plotRequest) {
                var clear = false;
                PlotSettings acPlSet = ConfigPlotSetting(acCurDb, acTrans, out var acLayout, out clear);
                Rectangle plotRegion = ComputePlotRegion(item.FrameBlock);
                var mediaName = GetMediaName(item.FrameBlock, acPlSet, deviceName);
                Logger.Default.DebugFormat("Plot media name:{0}", mediaName);
                // This throw is outside the per-file try block, so a missing paper size aborts all
                // remaining requests and reaches the entry point as an NBPrintException naming
                // this frame.
                if(string.IsNullOrEmpty(mediaName)) {
                    throw new NBPrintException(item.FrameBlock,"无法找到合适的打印尺寸。");
                }
                ConfigValidator(acPlSet, acLayout, deviceName, mediaName, styleSheet, plotRegion, item.FrameBlock.Rot);
                item.Layout = acLayout;
                item.PlotSetting = acPlSet;
                var plotCancel = false;
                // The same frame can be written to several paths. Each path is a separate document
                // with its own engine.
                foreach(var outPath in item.OutPaths) {
                    // A new publish engine is created only after any earlier plot has fully
                    // finished.
                    while(PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting) {
                        Thread.Sleep(100);
                    }
                    using(PlotEngine acPlEng = PlotFactory.CreatePublishEngine()) {
                            try {
                                // After a cancel, any remaining paths of this request are skipped.
                                // The check after the loop then ends the batch.
                                if(plotCancel) {
                                    break;
                                }
                                Logger.Default.DebugFormat("Begin to plot. Position: {0}; Rotation:{1}; Outpath:{2} ", item.FrameBlock.Position,item.FrameBlock.Rot,outPath);
                                // The path is probed before BeginPlot, so an invalid name becomes
                                // a per-file failure event instead of an engine error.
                                if(!ValidPath(outPath)) {
                                    throw new IOException("非法的文件名");
                                }
                                acPlEng.BeginPlot(acPlProgDlg, null);
                                Logger.Default.Debug("Begin");
                                // plotIndex counts output files across the whole batch and drives
                                // the sheet progress position.
                                DoPlot(plotIndex++, item, outPath, acPlEng, acPlProgDlg, docName,extension, preview);
                                Logger.Default.Debug("End");
                            }catch(Autodesk.AutoCAD.Runtime.Exception ex) {
                                var err = ex.ErrorStatus;
                                if(err == ErrorStatus.FileNameIsInvalid) {
                                    OnPrindEnd?.Invoke(this, new PrintResultArg(item.FrameBlock, PrintResultArg.Status.Fail) {
                                        ErrorMsg = "非法的文件名"
                                    });
                                }else if(err == ErrorStatus.OperationCanceled || err == ErrorStatus.OperationStopped) {
                                    OnPrindEnd?.Invoke(this, new PrintResultArg(item.FrameBlock, PrintResultArg.Status.Fail) {
                                        ErrorMsg = "被取消"
                                    });
                                    plotCancel = true;
                                }else {
                                    OnPrindEnd?.Invoke(this, new PrintResultArg(item.FrameBlock, PrintResultArg.Status.Fail) {
                                        ErrorMsg = ex.Message
                                    });
                                }
                            } catch(Exception e) {
                                ACadHelper.WriteInfoMessage(e.Message);
                                Logger.Default.ErrorFormat("Fail to plot: {0},{1}", outPath, e);
                                new ExceptionAnalyticsItem(e).UploadAsync();
                                OnPrindEnd?.Invoke(this, new PrintResultArg(item.FrameBlock, PrintResultArg.Status.Fail) {
                                    ErrorMsg = e.Message
                                });
                            }finally {
                                // EndPlot runs even after a failure, so the engine closes before
                                // the next file. Errors from it are ignored because the file's
                                // result has already been reported.
                                try {
                                    acPlEng.EndPlot(null);
                                }catch(Exception) { }
                            }
                    }
                }
                if(clear) {
                    acPlSet.Dispose();
                }
                // Returning here, after the settings have been released, stops all later requests
                // once the user has cancelled.
                if(plotCancel) {  return; }
            }
        }
        /// <summary>
        /// Counts output files rather than requests. For example, two requests with 2 and 3 paths
        /// give 5.
        /// </summary>
        private int PlotCount(List<PlotRequest> plotRequest) {
            var result = 0;
            foreach(var r in plotRequest) {
                foreach(var o in r.OutPaths) {
                    result++;
                }
            }

            return result;
        }
        /// <summary>
        /// Names the engine stages in the order in which BatchPreview, ForeachPlot and DoPlot call
        /// them.
        /// </summary>
        private enum PlotStep {
          None=0,
          BeginPlot,
          BeginDocument,
          BeginPage,
          BeginGenerateGraphics,
            
        }
        /// <summary>
        /// Sends one sheet through the engine's document, page and graphics stages, then raises a
        /// success event. The preview status filled in by EndPage is returned; only BatchPreview
        /// uses it.
        /// </summary>
        private PreviewEndPlotStatus DoPlot(int index, PlotRequest request, string outPath, PlotEngine acPlEng, PlotProgressDialog acPlProgDlg,string docName, string extension, bool preview) {
            // When writing a real file, an existing target that is still open elsewhere is
            // rejected up front with a message meaning "file is in use", rather than failing
            // inside the engine.
            if(!preview && !string.IsNullOrEmpty(extension)) {
                var filePath = outPath + extension;
                if(File.Exists(filePath) && UtilityHelper.IsOccupied(filePath)) {
                    throw new IOException("文件被占用");
                }
            }
            var info = new PreviewEndPlotInfo();
            
            using(PlotInfo acPlInfo = new PlotInfo()) {
                acPlInfo.Layout = (request.Layout as Layout).ObjectId;
                acPlInfo.OverrideSettings = request.PlotSetting as PlotSettings;
                using(PlotInfoValidator acPlInfoVdr = new PlotInfoValidator()) {
                    // This matching policy allows enabled custom media, so custom paper sizes
                    // chosen by the media search can pass validation.
                    acPlInfoVdr.MediaMatchingPolicy = MatchingPolicy.MatchEnabledCustom;
                    acPlInfoVdr.Validate(acPlInfo);
                    acPlProgDlg.set_PlotMsgString(PlotMessageIndex.DialogTitle, $"{Resources.ploting} - {outPath}");
                    using(PlotPageInfo acPlPageInfo = new PlotPageInfo()) {

                        // Output goes to a file only when not previewing, and the file name is the
                        // path plus the device's extension, for example "C:\out\sheet1" plus
                        // ".pdf".
                        acPlEng.BeginDocument(acPlInfo, docName, null, 1, !preview, outPath+extension);
                        acPlProgDlg.SheetProgressPos = index;
                        acPlEng.BeginPage(acPlPageInfo, acPlInfo, true, null);
                        // No graphics are supplied between these calls. The stages are only opened
                        // and closed in the order the engine requires.
                        acPlEng.BeginGenerateGraphics(null);

                        acPlEng.EndGenerateGraphics(null);
                        
                        // EndPage fills in info, whose Status tells BatchPreview which preview
                        // button was pressed.
                        acPlEng.EndPage(info);
                        acPlEng.EndDocument(null);
                    }
                }
            }
           
            // After a sheet completes, the progress position moves past it, so a batch of 5 files
            // ends at 5.
            acPlProgDlg.SheetProgressPos = index + 1;
            // Exceptions from event subscribers are swallowed here, so a faulty handler cannot
            // make the caller report a sheet that plotted successfully as a failure.
            try {
                OnPrindEnd?.Invoke(this, new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Success));
            }catch(Exception e) {
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            return info.Status;
        }
    }
}
