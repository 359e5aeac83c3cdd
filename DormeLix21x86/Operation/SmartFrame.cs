/*
 * Finds block references in the active drawing whose box matches a known frame size and inserts a
 * frame over each one, returning how many frames of each frame ID the drawing holds afterwards.
 * The work runs in two passes over every INSERT entity. GetFrameBlocks first collects the blocks
 * already recognized as frames. SmartInsertFrameInternal then tests every visible block's box
 * against the size limits from FrameCollection, the overlap list and CanInsertFrame before
 * InsertFrame adds a frame. The frameBlocks list and the frameCounts table are shared between
 * passes through TryInsertFrame, so a frame inserted earlier in the second pass also blocks later
 * boxes that overlap it.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Linq;
using RALRITIA.Common;
using RALRITIA.UI.Analytics;
using RALRITIA.UI.Entity;
using DormeLix.Presenter.Geometry;
using RALRITIA.UI.Interface;
using System;
using System.Collections.Generic;
using wf = System.Windows.Forms;

namespace DormeLix.Operation
{
    /// <summary>
    /// Holds no fields, so each call rebuilds its state from the active document and
    /// FrameCollection.Instance.
    /// </summary>
    public class SmartFrame : ISmartFrame
    {
        /// <summary>
        /// Runs the work on the thread ACadHelper requires. When NeedInvoke is true the call is
        /// marshalled through ACadHelper.Invoke and the closure captures the result into res;
        /// otherwise it runs directly. The table maps frame ID to the count of frames found plus
        /// frames inserted.
        /// </summary>
        public SortedList<string, int> SmartInsertFrame(FrameReadProgress onFrameReadProgress)
        {
            SortedList<string, int> res = null;
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
                {
                    res = SmartInsertFrameInternal(onFrameReadProgress);
                });
            }
            else
            {
                res = SmartInsertFrameInternal(onFrameReadProgress);
            }
            return res;
        }

        private SortedList<string, int> SmartInsertFrameInternal(FrameReadProgress frameReadProgress)
        {
            Logger.Default.Debug("Begin to smart insert frame.");
            double minChangkuanbi;
            double maxChangkuanbi;
            double minChangkuan;
            // As TryInsertFrame uses them, minChangkuanbi and maxChangkuanbi bound the ratio of a
            // box's shorter side to its longer side, and minChangkuan is the smallest shorter side
            // allowed.
            FrameCollection.Instance.GetChangkuanbi(out minChangkuanbi, out maxChangkuanbi, out minChangkuan);
            var frameCounts = new SortedList<string, int>();
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // First pass. readCount receives the number of selected INSERT entities, not the
            // number of frames found, and that number sets the size of each half of the progress
            // scale.
            var frameBlocks = GetFrameBlocks(frameReadProgress, minChangkuanbi, maxChangkuanbi, (int)minChangkuan, out int readCount);
            // Seed the counts with frames already in the drawing, keyed by Frame.ID; a repeated ID
            // only raises its count.
            foreach (var v in frameBlocks)
            {
                if (!frameCounts.ContainsKey(v.Frame.ID))
                {
                    frameCounts.Add(v.Frame.ID, 0);
                }
                frameCounts[v.Frame.ID] += 1;
            }
            // Progress continues from where the first pass ended. With 50 selected entities, this
            // pass runs from 50 to 100. addFrameBlocks starts at the number of frames already
            // found and grows with each insertion.
            int currentCount = readCount;
            int totalCount = readCount * 2;
            var addFrameBlocks = frameBlocks.Count;
            // Counts only the frames inserted by this pass; it decides whether the transaction is
            // committed.
            int smartReadCount = 0;
            var editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            var filter = new SelectionFilter(new[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "INSERT"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });
            // The selection again includes blocks already recognized as frames; TryInsertFrame and
            // CanInsertFrame decide, block by block, whether another frame may go on each one.
            var selectRes = editor.SelectAll(filter);
            if (selectRes.Status == PromptStatus.OK)
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        if (frameReadProgress != null)
                        {
                            frameReadProgress(new FrameReadProgressEventArgs(totalCount, currentCount, addFrameBlocks));
                        }
                        foreach (SelectedObject selectedObject in selectRes.Value)
                        {
                            currentCount++;
                            try
                            {
                                using (var e = tr.GetObject(selectedObject.ObjectId, OpenMode.ForRead))
                                {
                                    if (e is BlockReference)
                                    {
                                        var blockRef = e as BlockReference;
                                        if (!blockRef.Visible)
                                        {
                                            // The continue still runs the finally below, so hidden
                                            // blocks advance the progress count too.
                                            continue;
                                        }
                                        // Try the box from the block's polyline first. If no frame
                                        // is inserted and SmartFrameEnableBoundsAndRect is on,
                                        // retry with the block's general extents. The retry runs
                                        // whenever the first attempt returns false, including when
                                        // the polyline box was rejected for size or overlap.
                                        var extents = blockRef.TryGetExtentByPolyline(tr);
                                        if (!TryInsertFrame(db, tr, blockRef, extents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, frameCounts, ref addFrameBlocks, ref smartReadCount))
                                        {
                                            if (NBSettings.Instance.SmartFrameEnableBoundsAndRect)
                                            {
                                                extents = blockRef.TryGetExtent(tr);
                                                TryInsertFrame(db, tr, blockRef, extents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, frameCounts, ref addFrameBlocks, ref smartReadCount);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing entity is logged and reported but does not stop the
                                // pass.
                                Logger.Default.Error(nameof(SmartInsertFrameInternal), ex);
                                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                            }
                            finally
                            {
                                if (frameReadProgress != null)
                                {
                                    frameReadProgress(new FrameReadProgressEventArgs(totalCount, currentCount, addFrameBlocks));
                                }
                                // Pump UI messages on every tenth entity (10, 20, …) so the
                                // progress display redraws during long runs.
                                if (currentCount % 10 == 0)
                                {
                                    wf.Application.DoEvents();
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Commit only when something was inserted; otherwise the transaction is
                        // disposed uncommitted and its changes are discarded. Because this sits in
                        // a finally block, frames inserted before an exception that escapes the
                        // loop are still kept.
                        if (smartReadCount > 0)
                        {
                            tr.Commit();
                        }
                    }
                }
            }
            Logger.Default.Debug("End to smart insert frame.");
            // If the second selection fails, the counts hold only the first pass.
            return frameCounts;
        }

        /// <summary>
        /// Tests one candidate box and inserts a frame when it qualifies. On success the frame is
        /// appended to frameBlocks and counted in frameCounts, and readCount (the caller's
        /// addFrameBlocks) and smartReadCount are incremented. It returns false, with nothing
        /// changed, when the box is missing, fails the size limits, overlaps a known frame, or
        /// CanInsertFrame finds no match.
        /// </summary>
        private bool TryInsertFrame(
            Database db,
            Transaction tr,
            BlockReference blockRef,
            Extents3d? gExtents,
            double minChangkuanbi,
            double maxChangkuanbi,
            double minChangkuan,
            List<FrameBlock> frameBlocks,
            SortedList<string, int> frameCounts,
            ref int readCount,
            ref int smartReadCount)
        {
            Rectangle bounds = null;
            if (gExtents.HasValue)
            {
                bounds = new Rectangle()
                {
                    LeftBottom = GeometryConverter.ToNBPoint(gExtents.Value.MinPoint),
                    RightTop = GeometryConverter.ToNBPoint(gExtents.Value.MaxPoint)
                };
            }
            else
            {
                return false;
            }
            var width = bounds.RightTop.X - bounds.LeftBottom.X;
            var height = bounds.RightTop.Y - bounds.LeftBottom.Y;
            // Ratio of the shorter side to the longer one, so the box's orientation does not
            // matter: 420 x 297 and 297 x 420 both give 297/420 ≈ 0.707.
            var changkuanbi = Math.Min(width, height) / Math.Max(width, height);
            // minChangkuan is truncated before the comparison, so a limit of 100.7 acts as 100.
            if (Math.Min(width, height) < (int)minChangkuan || changkuanbi < minChangkuanbi || changkuanbi > maxChangkuanbi)
            {
                return false;
            }
            // Intersecting any frame already found or inserted rejects the box, so frames do not
            // stack over the same area.
            if (frameBlocks.FindIndex(p => p.Bounds.IntersectsWith(bounds)) >= 0)
            {
                return false;
            }
            if (CanInsertFrame(blockRef, FrameCollection.Instance, tr, bounds, out Frame frame, out double scale, out Rotation rotation))
            {
                wf.Application.DoEvents();
                // The position comes from the candidate box, not from the bounds Jigger draws,
                // using the corner GetPosition picks for the chosen rotation.
                var position = GetPosition(bounds, rotation);
                var frameBlock = InsertFrame(blockRef, position, bounds, frame, scale, rotation, tr, db);
                // Flags frames whose rotation CanInsertFrame changed from the block's own, e.g. a
                // 0-degree block that is taller than wide placed at 270.
                frameBlock.IsAdjustRotation = rotation != blockRef.GetNBRotation();
                frameBlocks.Add(frameBlock);
                if (!frameCounts.ContainsKey(frame.ID))
                {
                    frameCounts.Add(frame.ID, 0);
                }
                frameCounts[frame.ID] += 1;
                readCount++;
                smartReadCount++;
                Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2} ", frame.DisplayName, scale, position);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a FrameBlock for every visible block reference that DwgDatabase.IsFrameBlock
        /// recognizes. total is set to the number of INSERT entities selected, or 0 when the
        /// selection fails.
        /// </summary>
        private List<FrameBlock> GetFrameBlocks(FrameReadProgress frameReadProgress, double minChangkuanbi, double maxChangkuanbi, int minChangkuan, out int total)
        {
            Logger.Default.Debug("Begin to GetFrameBlocks.");
            var res = new List<FrameBlock>();
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            var currentCount = 0; var totalCount = 0; var readCount = 0;
            var editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            var filter = new SelectionFilter(new[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "INSERT"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });
            var selectRes = editor.SelectAll(filter);
            if (selectRes.Status == PromptStatus.OK)
            {
                // This transaction is only read from and is never committed.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    totalCount = selectRes.Value.Count;
                    if (frameReadProgress != null)
                    {
                        // Reporting against twice the selection size makes this pass fill the
                        // first half of the progress scale.
                        frameReadProgress(new FrameReadProgressEventArgs(totalCount * 2, currentCount, readCount));
                    }
                    foreach (SelectedObject selectedObject in selectRes.Value)
                    {
                        currentCount++;
                        try
                        {
                            using (var e = tr.GetObject(selectedObject.ObjectId, OpenMode.ForRead))
                            {
                                if (e is BlockReference)
                                {
                                    var blockRef = e as BlockReference;
                                    if (!blockRef.Visible)
                                    {
                                        continue;
                                    }
                                    var extents = blockRef.TryGetExtentByPolyline(tr);
                                    Rectangle bounds = null;
                                    if (extents.HasValue)
                                    {
                                        bounds = new Rectangle()
                                        {
                                            LeftBottom = GeometryConverter.ToNBPoint(extents.Value.MinPoint),
                                            RightTop = GeometryConverter.ToNBPoint(extents.Value.MaxPoint)
                                        };
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    var width = bounds.RightTop.X - bounds.LeftBottom.X;
                                    var height = bounds.RightTop.Y - bounds.LeftBottom.Y;
                                    // Only the minimum shorter side filters here; unlike
                                    // TryInsertFrame, no ratio check is made.
                                    if (Math.Min(width, height) < minChangkuan)
                                    {
                                        continue;
                                    }
                                    if (DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, tr, out Frame frame, out double scale, out Point3D position, out Rotation rotation, out Rectangle frameBounds))
                                    {
                                        wf.Application.DoEvents();
                                        // The frame bounds from IsFrameBlock are passed for both
                                        // bounds arguments.
                                        var frameBlock = DwgDatabase.GenerateFrameBlock(blockRef, position, frameBounds, frame, scale, rotation, frameBounds, tr);
                                        res.Add(frameBlock);
                                        readCount++;
                                        Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2} ", frame.DisplayName, scale, position);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Default.Error(nameof(SmartInsertFrameInternal), ex);
                            new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                        }
                        finally
                        {
                            if (frameReadProgress != null)
                            {
                                frameReadProgress(new FrameReadProgressEventArgs(totalCount * 2, currentCount, readCount));
                            }
                            if (currentCount % 10 == 0)
                            {
                                wf.Application.DoEvents();
                            }
                        }
                    }
                }
            }
            Logger.Default.Debug("End to GetFrameBlocks.");
            total = totalCount;
            return res;
        }

        /// <summary>
        /// Picks the first frame in frameCollection that fits the box at some scale, together with
        /// that scale and the rotation to insert at. The outputs stay null, 1 and Rotation0
        /// whenever false is returned.
        /// </summary>
        public bool CanInsertFrame(BlockReference blockRef, FrameCollection frameCollection, Transaction tx, Rectangle bounds, out Frame frame, out double scale, out Rotation rotation)
        {
            frame = null;
            scale = 1;
            rotation = Rotation.Rotation0;
            //检查块是否能插入边框
            if (blockRef.ExtensionDictionary != ObjectId.Null)
            {
                // An entry under CommonParameters.FRAME_MARKER in the block's extension dictionary
                // rejects the block. GetAt throws when the key is absent, and the catch turns that
                // into ObjectId.Null.
                using (var ext = tx.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                {
                    var id = ObjectId.Null;
                    try
                    {
                        id = ext.GetAt(CommonParameters.FRAME_MARKER);
                    }
                    catch
                    {
                        id = ObjectId.Null;
                    }
                    if (id != ObjectId.Null)
                    {
                        return false;
                    }
                }
            }
            //按比例布置边框
            var width = bounds.RightTop.X - bounds.LeftBottom.X;
            var height = bounds.RightTop.Y - bounds.LeftBottom.Y;
            // Start from the block's own rotation. With SmartFrameEnableAdjustRotation on, a 0/180
            // block whose box is taller than wide turns to 270, and a 90/270 block whose box is
            // wider than tall turns to 0.
            var rotationTemp = blockRef.GetNBRotation();
            double scaleTemp = 0;
            var frameTemps = frameCollection.ToList();
            switch (rotationTemp)
            {
                case Rotation.Rotation0:
                case Rotation.Rotation180:
                    if (NBSettings.Instance.SmartFrameEnableAdjustRotation && width < height)
                    {
                        rotationTemp = Rotation.Rotation270;
                    }
                    break;
                case Rotation.Rotation90:
                case Rotation.Rotation270:
                    if (NBSettings.Instance.SmartFrameEnableAdjustRotation && width > height)
                    {
                        rotationTemp = Rotation.Rotation0;
                    }
                    break;
            }
            // Order candidates by DirectionMode: Hengxiang, then Shuxiang, then any other mode for
            // 0/180, and the reverse for 90/270. Both sorts are stable, so frames with the same
            // mode keep the collection's order, and the first match below wins.
            switch (rotationTemp)
            {
                case Rotation.Rotation0:
                case Rotation.Rotation180:
                    frameTemps = frameTemps.OrderBy(p => p.DirectionMode == DirectionMode.Hengxiang ? 0 : (p.DirectionMode == DirectionMode.Shuxiang ? 1 : 2)).ToList();
                    break;
                case Rotation.Rotation90:
                case Rotation.Rotation270:
                    frameTemps = frameTemps.OrderByDescending(p => p.DirectionMode == DirectionMode.Hengxiang ? 0 : (p.DirectionMode == DirectionMode.Shuxiang ? 1 : 2)).ToList();
                    break;
            }
            // With SmartFrameEnableWucha on, sides match within a tolerance and the scale is
            // rounded to a whole number; otherwise both sides must be exact multiples.
            if (NBSettings.Instance.SmartFrameEnableWucha)
            {
                // The predicate writes scaleTemp for each candidate it tests, and FirstOrDefault
                // stops at the first true, so scaleTemp ends up holding the matched frame's scale.
                // When nothing matches it holds a leftover value, but it is copied to scale only
                // after the null check.
                frame = frameTemps.FirstOrDefault(p =>
                {
                    switch (rotationTemp)
                    {
                        case Rotation.Rotation0:
                        case Rotation.Rotation180:
                            // Reject frames more than one unit larger than the box on either side.
                            // Example, a 420 x 297 frame against a 4201 x 2969 box: scaleTemp =
                            // (int)(10.0024 + 0.5) = 10. The ratios 10.0024 and 9.9966 differ by
                            // less than 0.5, and 420.1 and 296.9 are each within 1 of the frame,
                            // so it matches at scale 10.
                            if (width - p.Measurement.Width < -1 || height - p.Measurement.Height < -1)
                            {
                                return false;
                            }
                            scaleTemp = (int)(width / p.Measurement.Width + 0.5);
                            if (Math.Abs(width / p.Measurement.Width - height / p.Measurement.Height) < 0.5)
                            {
                                if (Math.Abs(width / scaleTemp - p.Measurement.Width) < 1)
                                {
                                    return Math.Abs(height / scaleTemp - p.Measurement.Height) < 1;
                                }
                            }
                            return false;
                        case Rotation.Rotation90:
                        case Rotation.Rotation270:
                            // Turned a quarter, the frame's height is matched against the box
                            // width and its width against the box height.
                            if (width - p.Measurement.Height < -1 || height - p.Measurement.Width < -1)
                            {
                                return false;
                            }
                            scaleTemp = (int)(width / p.Measurement.Height + 0.5);
                            if (Math.Abs(width / p.Measurement.Height - height / p.Measurement.Width) < 0.5)
                            {
                                if (Math.Abs(width / scaleTemp - p.Measurement.Height) < 1)
                                {
                                    return Math.Abs(height / scaleTemp - p.Measurement.Width) < 1;
                                }
                            }
                            return false;
                        default:
                            return false;
                    }
                });
            }
            else
            {
                frame = frameTemps.FirstOrDefault(p =>
                {
                    switch (rotationTemp)
                    {
                        case Rotation.Rotation0:
                        case Rotation.Rotation180:
                            if (width - p.Measurement.Width < -1 || height - p.Measurement.Height < -1)
                            {
                                return false;
                            }
                            // The scale is unrounded here, and the match needs identical ratios
                            // plus zero remainders. An 840 x 594 box against a 420 x 297 frame
                            // gives ratios 2 and 2 and remainders 0, so it matches at scale 2. An
                            // 841 x 594 box gives 2.0024 against 2 and fails.
                            scaleTemp = width / p.Measurement.Width;
                            if (width / p.Measurement.Width == height / p.Measurement.Height)
                            {
                                if (width % p.Measurement.Width == 0)
                                {
                                    return height % p.Measurement.Height == 0;
                                }
                            }
                            return false;
                        case Rotation.Rotation90:
                        case Rotation.Rotation270:
                            if (width - p.Measurement.Height < -1 || height - p.Measurement.Width < -1)
                            {
                                return false;
                            }
                            scaleTemp = width / p.Measurement.Height;
                            if (width / p.Measurement.Height == height / p.Measurement.Width)
                            {
                                if (width % p.Measurement.Height == 0)
                                {
                                    return height % p.Measurement.Width == 0;
                                }
                            }
                            return false;
                        default:
                            return false;
                    }
                });
            }
            if (frame == null)
            {
                return false;
            }
            // The outputs are set together, only on success.
            scale = scaleTemp;
            rotation = rotationTemp;
            return true;
        }

        /// <summary>
        /// Draws the frame in model space or paper space, as DwgHelper.InModelSpace decides, on the
        /// layer Jigger.GetLayerID returns. It works within the caller's transaction, whose commit
        /// keeps the frame. The bounds Jigger.AppendMyFrame reports become the FrameBlock's frame
        /// bounds, while position and bounds come from the candidate box.
        /// </summary>
        private FrameBlock InsertFrame(BlockReference blockRef, Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, Transaction trans, Database db)
        {
            string recordName;
            if (DwgHelper.InModelSpace())
                recordName = BlockTableRecord.ModelSpace;
            else
                recordName = BlockTableRecord.PaperSpace;
            using (var bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForWrite))
            {
                using (var record = (BlockTableRecord)trans.GetObject(bt[recordName], OpenMode.ForWrite))
                {
                    var layerId = Jigger.GetLayerID(db.LayerTableId, trans);
                    // The drawn size is the frame's measurement times scale, e.g. 420 x 297 at
                    // scale 10 gives 4200 x 2970.
                    Jigger.AppendMyFrame(bt, record, layerId, blockRef, bounds, frame, frame.Measurement.Width * scale, frame.Measurement.Height * scale, rotation, scale, trans, out Rectangle framebounds);
                    return DwgDatabase.GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, framebounds, trans);
                }
            }
        }

        /// <summary>
        /// Returns the insertion corner of the bounds for the given rotation, as Jigger places the
        /// marker: a 90 turn uses the bottom-right corner, 180 the top-right, 270 the top-left,
        /// and 0 and any other value the bottom-left.
        /// </summary>
        private Point3D GetPosition(Rectangle bounds, Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotation0:
                    return bounds.LeftBottom;
                case Rotation.Rotation90:
                    return new Point3D(bounds.RightTop.X, bounds.LeftBottom.Y, 0);
                case Rotation.Rotation180:
                    return bounds.RightTop;
                case Rotation.Rotation270:
                    return new Point3D(bounds.LeftBottom.X, bounds.RightTop.Y, 0);
                default:
                    return bounds.LeftBottom;
            }
        }
    }
}
