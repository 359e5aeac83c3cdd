/*
 * Adapts the active AutoCAD document to the IDatabase interface of the RALRITIA UI. It reads text
 * inside world rectangles, finds block references tagged as drawing frames, and reads or writes
 * per-frame text values kept in extension dictionaries. Frame extraction either scans every INSERT
 * in the drawing or walks an id array given at construction. It checks each block with
 * IsFrameBlock, then builds a FrameBlock whose item, title and number come from selecting text
 * inside sub-rectangles of the frame. Frames are later addressed by their handle value as a long,
 * which FocusOnObject, SetFrameExData and GetFrameExData turn back into object ids. Every method
 * works on Application.DocumentManager.MdiActiveDocument, so results follow whichever document is
 * active at the call.
 */
namespace DormeLix.Operation
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.EditorInput;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AC = Autodesk.AutoCAD.DatabaseServices;
    using Geo = Presenter.Geometry;
    using NBEntity = RALRITIA.UI.Entity;
    using US=RALRITIA.UI.Analytics;

    /// <summary>
    /// Each instance holds only its extraction mode; the device name list is static, shared by all
    /// instances and filled once in the static constructor.
    /// </summary>
    internal class DwgDatabase:RALRITIA.UI.Interface.IDatabase
    {
        /// <summary>
        /// Object ids to scan for frames. Only the id-array constructor sets them, and
        /// InternalExtractSelectionsFrameBlocks reads them and takes their length as the progress
        /// total.
        /// </summary>
        private AC.ObjectId[] _analyzerObjectIds;
        /// <summary>
        /// Stays true for the parameterless constructor; together with the null id array it sends
        /// extraction to the whole-drawing scan.
        /// </summary>
        private bool _analyzerAll= true;
        /// <summary>
        /// Plot device base names that GetPlotDevices lets through; the static constructor fills
        /// the list before any instance exists.
        /// </summary>
        private static List<string> _availableDevices;

        /// <summary>
        /// Recomputed from the active document's database on every read, so it follows document
        /// switches and annotation scale changes without any caching here.
        /// </summary>
        public string ScaleText
        {
            get {
                return Extension.GetCannoscaleText(Application.DocumentManager.MdiActiveDocument.Database);
            }
        }

        /// <summary>
        /// Whole-drawing mode: _analyzerAll stays true and _analyzerObjectIds stays null, the exact
        /// pair that InternalExtractFrameBlocks tests.
        /// </summary>
        public DwgDatabase()
        {

        }

        public DwgDatabase(AC.ObjectId[] objectIds)
        {
            // Turning _analyzerAll off makes InternalExtractFrameBlocks use the given ids even
            // when the array is empty; an empty array gives one progress report with total 0 and
            // no frames.
            _analyzerAll = false;
            _analyzerObjectIds = objectIds;
        }

        public Geo.Point3D ScreenToWCS(System.Drawing.Point pt)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // PointToWorld maps a pixel position in the current viewport to world coordinates, and
            // the result is copied into the UI's own point type so callers need no AutoCAD types.
            var wcsPt = ed.PointToWorld(pt);
            return new Geo.Point3D(wcsPt.X, wcsPt.Y, wcsPt.Z);
        }

        /// <summary>
        /// Crossing-selects text-bearing entities in the window and keeps each one whose extents
        /// overlap the window, or whose position lies in it when it has no extents. Block
        /// references are opened through the private SelectTexts, so the texts and attributes
        /// inside them come back in world coordinates. The list is empty when the selection fails
        /// or finds nothing.
        /// </summary>
        public IEnumerable<NBEntity.TextData> SelectTextsInView(Geo.Point3D leftBottom, Geo.Point3D rightTop)
        {
            List<NBEntity.TextData> ret = new List<NBEntity.TextData>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // The <or ... or> pair forms one OR group, so an entity passes when its DXF type is
            // any of the listed names. INSERT brings in block references, whose contents are
            // searched below.
            SelectionFilter filter = new SelectionFilter(new AC.TypedValue[]
                {
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "<or"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "INSERT"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "MTEXT"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "TEXT"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "TCH_MTEXT"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "TCH_MTEXTNEW"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "TCH_TEXT"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "TCH_TEXTNEW"),
                        new AC.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "or>"),
                });
            // Entities returned by the crossing selection are still tested below against the
            // window with their own extents or position before they are added to the result.
            var result = ed.SelectCrossingWindow(
                    leftBottom.ToACPoint(), 
                    rightTop.ToACPoint(), 
                    filter);

            // Any status other than OK, including an empty window, ends with an empty list and a
            // warning in the log.
            if (result.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                // One read-only transaction covers all selected entities and is also handed to
                // SelectTexts for block contents. Nothing is modified, so disposing it without
                // Commit leaves the drawing unchanged.
                using (var tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    foreach (var item in result.Value)
                    {
                        using (var ent = tr.GetObject(item.ObjectId, AC.OpenMode.ForRead))
                        {
                            // These start as no extents, the origin and empty text; a branch that
                            // finds nothing visible leaves textStr empty, and the entity is
                            // skipped at the check below.
                            Autodesk.AutoCAD.DatabaseServices.Extents3d? extents = null;
                            Autodesk.AutoCAD.Geometry.Point3d position = new Autodesk.AutoCAD.Geometry.Point3d();
                            string textStr = string.Empty;

                            // The type tests run from specific types down to Entity. DBText, MText
                            // and BlockReference all derive from Entity and would otherwise fall
                            // into the last branch.
                            if (ent is AC.DBText)
                            {
                                // DBText  
                                var text = ent as AC.DBText;
                                if (text.Visible)
                                {
                                    extents = text.TryGetExtent(tr);
                                    position = text.Position;
                                    textStr = text.TextString;
                                }
                            }
                            else if (ent is AC.MText)
                            {
                                // MText 
                                var mtext = ent as AC.MText;
                                if (mtext.Visible)
                                {
                                    extents = mtext.TryGetExtent(tr);
                                    position = mtext.Location;
                                    textStr = mtext.GetText();
                                }
                            }
                            else if (ent is AC.BlockReference)
                            {
                                // Block Reference 
                                var br = ent as AC.BlockReference;
                                if (br.Visible)
                                {
                                    // A visible block contributes its inner texts through
                                    // SelectTexts, and continue skips the generic handling below
                                    // because the block itself has no text string. An invisible
                                    // block falls through with empty text and is dropped.
                                    ret.AddRange(this.SelectTexts(leftBottom, rightTop, br, tr));
                                    continue;
                                }
                            }
                            else if (ent is AC.Entity)
                            {
                                // TCH
                                var entity = ent as AC.Entity;
                                if (entity.Visible)
                                {
                                    // Other entity types are tried through TCHHelper. When it
                                    // finds text, the minimum corner it reports becomes the
                                    // position, while the extents still come from the entity
                                    // itself.
                                    if (TCHHelper.TryGetText(entity, out string tchText, out Autodesk.AutoCAD.Geometry.Point3d tchMin, out Autodesk.AutoCAD.Geometry.Point3d tchMax))
                                    {
                                        extents = entity.TryGetExtent(tr);
                                        position = tchMin;
                                        textStr = tchText;
                                    }
                                }
                            }

                            // Empty text covers invisible entities, types no branch handles and
                            // entities whose string is empty.
                            if (string.IsNullOrEmpty(textStr))
                            {
                                continue;
                            }

                            if (extents.HasValue)  // 元素有范围
                            {
                                // Height and width are the absolute spans of the extents; extents
                                // (100,200)-(160,205) give width 60 and height 5.
                                var textHeight = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                                var textWidth = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                                // The extents only need to overlap the window, not lie inside it,
                                // so a text that sticks out of the window is still kept.
                                if (!InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0)) 
                                    continue;
                                {
                                    ret.Add(new NBEntity.TextData()
                                    {
                                        Text = textStr,
                                        Position = position.ToNBPoint(),
                                        Height = textHeight,
                                        Width = textWidth,
                                    });
                                }
                            }
                            else
                            {
                                // 没有范围的元素
                                if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                                {
                                    // With no extents, only the insertion point is tested against
                                    // the window, within a tolerance of 1.0. The entry then gets
                                    // no Height or Width, so those properties keep their default
                                    // values.
                                    ret.Add(new NBEntity.TextData()
                                    {
                                        Text = textStr,
                                        Position = position.ToNBPoint(),
                                    });
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Only this log entry marks the failed selection; callers get the same empty list
                // as for an empty window.
                NB.Common.Logger.Default.WarnFormat("Select no objects.");
            }

            return ret;
        }

        /// <summary>
        /// Public alias with the same window rules; it differs from the private four-argument
        /// SelectTexts, which reads the contents of one block.
        /// </summary>
        public IEnumerable<NBEntity.TextData> SelectTexts(Geo.Point3D leftBottom, Geo.Point3D rightTop) => SelectTextsInView(leftBottom, rightTop);

        /// <summary>
        /// Returns the plot style tables that match the drawing's style mode: .ctb names when
        /// PSTYLEMODE is 1, .stb names when it is 0, and none for any other value.
        /// </summary>
        public IEnumerable<string> GetStyleSheets()
        {
            List<string> results = new List<string>();

            // 1= CTB, 0=STB
            short iPStyle = 0;
            try
            {
                // Convert.ToInt16 throws on a value it cannot convert. The catch leaves iPStyle at
                // 0, so a failed read lists the .stb tables.
                iPStyle = Convert.ToInt16(Application.GetSystemVariable("PSTYLEMODE"));
            }
            catch (Exception ex)
            {
                NB.Common.Logger.Default.Warn("读取系统变量PSTYLEMODE失败", ex);

                // 上传异常统计 
                new US.ExceptionAnalyticsItem(ex, "读取系统变量PSTYLEMODE", false).UploadAsync();
            }
         
            // The extension test lower-cases each name, so a file ending in .CTB counts as .ctb.
            var items = AC.PlotSettingsValidator.Current.GetPlotStyleSheetList();
            foreach (string item in items)
            {
                if (iPStyle == 1 && System.IO.Path.GetExtension(item).ToLower() == ".ctb")
                {
                    results.Add(item);
                }
                else if (iPStyle == 0 && System.IO.Path.GetExtension(item).ToLower() == ".stb")
                {
                    results.Add(item);
                }
            }

            return results;
        }

        /// <summary>
        /// Keeps only devices whose file name without extension equals one of the three names in
        /// _availableDevices; every other plot device is left out of the result.
        /// </summary>
        public IEnumerable<string> GetPlotDevices()
        {
            List<string> results = new List<string>();

            // 设备
            var items = AC.PlotSettingsValidator.Current.GetPlotDeviceList();

            foreach (string item in items)
            {
                // GetFileNameWithoutExtension strips folder and extension, so dir\A.pc3 is
                // compared as A. List.Contains then uses ordinal, case-sensitive string equality.
                if (_availableDevices.Contains(System.IO.Path.GetFileNameWithoutExtension(item)))
                {
                    results.Add(item);
                }
            }
            return results;
        }

        /// <summary>
        /// Runs once before the first use of the class; nothing in this class changes the list
        /// afterwards.
        /// </summary>
        static DwgDatabase()
        {
            _availableDevices = new List<string>();
            _availableDevices.Add("输出DWF");
            _availableDevices.Add("输出PDF");
            _availableDevices.Add("输出PLT");
        }

        /// <summary>
        /// Runs the extraction through ACadHelper.Invoke when NeedInvoke asks for it, and directly
        /// otherwise. res is read only after Invoke returns, so it holds the result only if the
        /// delegate has run by then; otherwise null is returned.
        /// </summary>
        public IEnumerable<NBEntity.FrameBlock> ExtractFrameBlocks(NBEntity.FrameCollection frameCollection, NBEntity.FrameReadProgress frameReadProgress)
        {
            IEnumerable<NBEntity.FrameBlock> res = null;
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
                {
                    res = this.InternalExtractFrameBlocks(frameCollection, frameReadProgress);
                });
            }
            else
            {
                res = this.InternalExtractFrameBlocks(frameCollection, frameReadProgress);
            }

            return res;
        }

        /// <summary>
        /// Passing null for the callback is allowed, because both extraction loops test
        /// frameReadProgress before calling it.
        /// </summary>
        public IEnumerable<NBEntity.FrameBlock> ExtractFrameBlocks(NBEntity.FrameCollection frameCollection) => ExtractFrameBlocks(frameCollection, null);

        /// <summary>
        /// A block counts as a frame only if its extension dictionary has an NB_FRAME entry naming a
        /// frame of the collection and its extents can be computed. NB_FRAME_SCALE is optional; the
        /// out scale stays 1.0 when it is missing.
        /// </summary>
        public static bool IsFrameBlock(AC.BlockReference blockRef, NBEntity.FrameCollection frameCollection,AC.Transaction tx,
            out NBEntity.Frame frame, out double scale, out Geo.Point3D position, out NBEntity.Rotation rotation, out Geo.Rectangle frameRect)
        {
            // All outputs are reset first. On a false return callers still must not rely on them:
            // frame, position and rotation are already set when the extent computation fails.
            frame = null;
            scale = 1.0;
            position = null;
            rotation = NBEntity.Rotation.Rotation0;
            frameRect = null;

            // A block with no extension dictionary cannot carry the frame markers, so it is
            // rejected before any dictionary is opened.
            if(blockRef.ExtensionDictionary.IsNull)
            {
                return false;
            }

            using (AC.DBDictionary dict = tx.GetObject(blockRef.ExtensionDictionary, AC.OpenMode.ForRead) as AC.DBDictionary)
            {
                // scale
                AC.ObjectId scaleID = AC.ObjectId.Null;
                try
                {
                    // DBDictionary.GetAt throws when the key is absent; the catch turns that into
                    // ObjectId.Null, the value tested next.
                    scaleID = dict.GetAt(CommonParameters.FRAME_SCALE_MARKER);
                }
                catch
                {
                    scaleID = AC.ObjectId.Null;
                }

                if (scaleID != AC.ObjectId.Null)
                {
                    using (AC.Xrecord xRecord = tx.GetObject(scaleID, AC.OpenMode.ForRead) as AC.Xrecord)
                    {
                        if (xRecord != null && xRecord.Data != null)
                        {
                            AC.ResultBufferEnumerator iter = xRecord.Data.GetEnumerator();
                            while (iter.MoveNext())
                            {
                                AC.TypedValue value = iter.Current;
                                if (value.TypeCode == (int)AC.DxfCode.Text)
                                {
                                    // Only the first text value counts, and break stops the scan.
                                    // double.Parse uses the current culture. A string it cannot
                                    // read throws out of this method, and the extraction loops log
                                    // that and go on with the next object.
                                    scale = double.Parse((string)value.Value);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Frame
                AC.ObjectId markerID = AC.ObjectId.Null;
                try
                {
                    // Same lookup pattern as for the scale. A missing frame marker skips the block
                    // below and ends in the final return false.
                    markerID = dict.GetAt(CommonParameters.FRAME_MARKER);
                }
                catch
                {
                    markerID = AC.ObjectId.Null;
                }

                if (markerID != AC.ObjectId.Null)
                {
                    // A stored id that matches no entry in frameCollection is no known frame.
                    frame = FindFrame(markerID, frameCollection, tx);
                    if (frame == null)
                    {
                        return false;
                    }

                    position = blockRef.Position.ToNBPoint();
                    rotation = blockRef.GetNBRotation();

                    // A null extent from DwgHelper.ComputeExtent rejects the block even though its
                    // marker named a known frame.
                    var extent = DwgHelper.ComputeExtent(blockRef,tx);
                    if (!extent.HasValue)
                    {
                        return false;
                    }

                    // frameRect is built from the minimum and maximum points of the block's
                    // extents, so for a rotated frame it is an axis-aligned box rather than the
                    // frame's own corners.
                    frameRect = new Geo.Rectangle()
                    {
                        LeftBottom = extent.Value.MinPoint.ToNBPoint(),
                        RightTop = extent.Value.MaxPoint.ToNBPoint(),
                    };
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Zooms the current view onto the object whose handle value is id, the same long that
        /// GenerateFrameBlock stores. Nothing happens for a null or erased id, for an object that
        /// is not an Entity, or for one without extents.
        /// </summary>
        public void FocusOnObject(long id)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            AC.Database db = doc.Database;

            var handle = new AC.Handle(id);
            // Passing false means no id is created for a handle the database does not know.
            var objectId = db.GetObjectId(false, handle, 0);
            if (objectId == AC.ObjectId.Null || objectId.IsErased)
            {
                return;
            }

            using (AC.Transaction tx = doc.TransactionManager.StartTransaction())
            {
                using (AC.Entity ent = tx.GetObject(objectId, AC.OpenMode.ForRead) as AC.Entity)
                {
                    if (ent != null)
                    { 
                        using (AC.ViewTableRecord view = doc.Editor.GetCurrentView())
                        {
                            var extents = ent.TryGetExtent(tx);
                            if(!extents.HasValue)
                            {
                                return;
                            }

                            var maxPt = extents.Value.MaxPoint;
                            var minPt = extents.Value.MinPoint;
                            // The view centre is the midpoint of the extents, and its width and
                            // height are their spans: extents (0,0)-(100,50) give centre (50,25),
                            // width 100 and height 50.
                            view.CenterPoint = new Autodesk.AutoCAD.Geometry.Point2d(
                                (minPt.X + maxPt.X) / 2.0, (minPt.Y + maxPt.Y) / 2.0);

                            view.Width = maxPt.X - minPt.X;
                            view.Height = maxPt.Y - minPt.Y;

                            // The view is applied through the Editor, not the transaction, so the
                            // Commit below only ends the read-only access to the entity.
                            doc.Editor.SetCurrentView(view);
                        }

                        tx.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Stores dataVal as a single text value in an Xrecord under dataKey in the block's
        /// extension dictionary. The id must be the handle value of a block reference; otherwise
        /// ArgumentException is thrown.
        /// </summary>
        public void SetFrameExData(long frameObjID, string dataKey, string dataVal)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            AC.Database db = doc.Database;

            var handle = new AC.Handle(frameObjID);
            var objectId = db.GetObjectId(false, handle, 0);
            if(objectId.IsNull)
            {
                throw new ArgumentException("Invalid frame object id.");
            }

            using (AC.Transaction tx = doc.TransactionManager.StartTransaction())
            {
                using (var ent = tx.GetObject(objectId, AC.OpenMode.ForRead) as AC.BlockReference)
                {
                    if (ent == null)
                    {
                        throw new ArgumentException("The object is not BlockReference.");
                    }

                    if(ent.ExtensionDictionary.IsNull)
                    {
                        // The extension dictionary is created on first use, so later writes and
                        // GetFrameExData find it under ExtensionDictionary.
                        ent.CreateExtensionDictionary();
                    }

                    using (AC.DBDictionary dict = tx.GetObject(ent.ExtensionDictionary, AC.OpenMode.ForWrite) as AC.DBDictionary)
                    {
                        AC.Xrecord xRecord = new AC.Xrecord();
                        AC.ResultBuffer data = new AC.ResultBuffer();
                        data.Add(new AC.TypedValue((int)AC.DxfCode.Text, dataVal));
                        xRecord.Data = data;
                        // Assigning by key inserts the new Xrecord, or replaces an existing entry
                        // of that name. AddNewlyCreatedDBObject then hands the new object to the
                        // transaction so that Commit keeps it.
                        dict[dataKey] = xRecord;
                        tx.AddNewlyCreatedDBObject(xRecord, true);

                        // Commit sits inside the dictionary's using block, so the new Xrecord and
                        // its dictionary entry are saved together.
                        tx.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Reads back what SetFrameExData stored: the first text value of the Xrecord under
        /// dataKey. A missing dictionary, a missing key, a null entry id or an entry that is not an
        /// Xrecord all give an empty string. A null id or a non-block object throws
        /// ArgumentException, as in the setter.
        /// </summary>
        public string GetFrameExData(long frameObjID, string dataKey)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            AC.Database db = doc.Database;

            var handle = new AC.Handle(frameObjID);
            var objectId = db.GetObjectId(false, handle, 0);
            if (objectId.IsNull)
            {
                throw new ArgumentException("Invalid frame object id.");
            }

            using (AC.Transaction tx = doc.TransactionManager.StartTransaction())
            {
                using (var ent = tx.GetObject(objectId, AC.OpenMode.ForRead) as AC.BlockReference)
                {
                    if (ent == null)
                    {
                        throw new ArgumentException("The object is not BlockReference.");
                    }

                    if (ent.ExtensionDictionary.IsNull)
                    {
                        return string.Empty;
                    }

                    using (AC.DBDictionary dict = tx.GetObject(ent.ExtensionDictionary, AC.OpenMode.ForWrite) as AC.DBDictionary)
                    {
                        if(!dict.Contains(dataKey))
                        {
                            return string.Empty;
                        }

                        // The indexer returns the entry's id typed as object, hence the cast
                        // before the null test.
                        var xRecordID = (AC.ObjectId)dict[dataKey];
                        if (xRecordID.IsNull)
                        {
                            return string.Empty;
                        }

                        using (var xRecord = tx.GetObject(xRecordID, AC.OpenMode.ForWrite) as AC.Xrecord)
                        { 
                            if(xRecord==null)
                            {
                                return string.Empty;
                            }

                            AC.ResultBuffer data = xRecord.Data;
                            var iter = data.GetEnumerator();
                            while(iter.MoveNext())
                            { 
                                var cur = iter.Current;
                                if(cur.TypeCode == (int)AC.DxfCode.Text)
                                {
                                    // The first text value wins and other value types are skipped.
                                    // A record with no text value falls through to the final empty
                                    // string.
                                    return (string)cur.Value;
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same window test and TextData construction as the inline code in SelectTextsInView, in
        /// try-pattern form: result is null whenever false is returned.
        /// </summary>
        private bool TryGetTextData(AC.Extents3d? extents,
            Autodesk.AutoCAD.Geometry.Point3d position, string textStr,
            Geo.Point3D leftBottom, Geo.Point3D rightTop, out NBEntity.TextData result)
        {
            if(extents.HasValue)
            {
                // With extents, overlap with the window is enough, and height and width are their
                // absolute spans.
                if (InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                {
                    var textHeight = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                    var textWidth = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                    
                    result = new NBEntity.TextData()
                    {
                        Text = textStr,
                        Position = position.ToNBPoint(),
                        Height = textHeight,
                        Width = textWidth,
                    };

                    return true;
                }
            }
            else
            {
                // 没有范围的元素
                if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                {
                    // Without extents only the position decides, within a tolerance of 1.0, and
                    // the entry gets no size.
                    result = new NBEntity.TextData()
                    {
                        Text = textStr,
                        Position = position.ToNBPoint(),
                    };

                    return true;
                }
            }

            result = null;
            return false;
        }

        private IEnumerable<NBEntity.FrameBlock> InternalExtractFrameBlocks(
            NBEntity.FrameCollection frameCollection, 
            NBEntity.FrameReadProgress frameReadProgress)
        {
            // The whole-drawing scan runs only for the parameterless constructor. An instance
            // built from an id array uses that array, even an empty one.
            if (this._analyzerAll && this._analyzerObjectIds == null)
                return InternalExtractAllFrameBlocks(frameCollection, frameReadProgress);
            return InternalExtractSelectionsFrameBlocks(frameCollection, frameReadProgress);
        }

        /// <summary>
        /// Scans every block reference in the drawing and reports progress as total, examined and
        /// found counts. A failure on one object is logged and uploaded, and the scan goes on with
        /// the next object.
        /// </summary>
        private IEnumerable<NBEntity.FrameBlock> InternalExtractAllFrameBlocks(
            NBEntity.FrameCollection frameCollection,
            NBEntity.FrameReadProgress frameReadProgress)
        {
            NB.Common.Logger.Default.Debug("Begin to extract all frame blocks.");

            List<NBEntity.FrameBlock> ret = new List<NBEntity.FrameBlock>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            AC.Database db = doc.Database;
            Editor ed = doc.Editor;

            // The OR group holds only INSERT, so the filter selects block references alone.
            AC.TypedValue[] types = new AC.TypedValue[]
                {
                new AC.TypedValue((int)AC.DxfCode.Operator,"<or"),
                new AC.TypedValue((int)AC.DxfCode.Start,"INSERT"),
                new AC.TypedValue((int)AC.DxfCode.Operator,"or>"),
                };

            // 分别记录找到和分析出来的框图数量
            var resolvedCount = 0;
            // resolvedCount counts every selected object examined, and foundCount counts frames
            // recognised. Both feed the progress callback.
            var foundCount = 0;

            SelectionFilter sf = new SelectionFilter(types);
            // SelectAll covers the whole drawing; a crossing selection would be limited to what
            // the current view shows.
            var ppr = ed.SelectAll(sf);

            if (ppr.Status == PromptStatus.OK)
            {
                using (AC.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // 反馈信息
                    var totalCount = ppr.Value.Count;
                    // The first report carries 0 examined and 0 found, so a progress display can
                    // start at zero with the real total.
                    if (frameReadProgress != null)
                    {
                        frameReadProgress(
                            new NBEntity.FrameReadProgressEventArgs(totalCount, resolvedCount, foundCount));
                    }

                    foreach (var item in ppr.Value)
                    {
                        // The count rises before the try, so an object that throws still counts as
                        // examined.
                        resolvedCount++;
                        try
                        {
                            using (AC.DBObject obj = tr.GetObject(item.ObjectId, AC.OpenMode.ForRead))
                            {
                                if (obj is AC.BlockReference)
                                {
                                    AC.BlockReference brf = obj as AC.BlockReference;

                                    // continue leaves this iteration before the progress report
                                    // and the periodic DoEvents below. An invisible block is
                                    // counted but first shows up in the next object's report.
                                    if (!brf.Visible)
                                        continue;

                                    if (IsFrameBlock(brf, frameCollection, tr,
                                         out NBEntity.Frame frame, out double scale, out Geo.Point3D position, out NBEntity.Rotation rotation, out Geo.Rectangle frameRect)
                                        )
                                    {
                                        // DoEvents processes pending Windows Forms messages before
                                        // GenerateFrameBlockInternal runs its text selections for
                                        // this frame.
                                        System.Windows.Forms.Application.DoEvents();

                                        // frameRect is passed both as bounds and as frameRect, so
                                        // the default width and height in GenerateFrameBlock come
                                        // from the block's world extents.
                                        var frameBlock = this.GenerateFrameBlockInternal(brf, position, frameRect, frame, scale, rotation, frameRect, tr);
                                        ret.Add(frameBlock);

                                        foundCount++;
                                        NB.Common.Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} ",
                                            frameBlock.Name, frameBlock.Number);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // The error is logged and sent to analytics without being rethrown;
                            // the object being read is simply left out of the result.
                            NB.Common.Logger.Default.Error("InternalExtractFrameBlocks", ex);

                            // 上传异常统计 
                            new US.ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks", false).UploadAsync();
                        }

                        // 反馈信息
                        if (frameReadProgress != null)
                        {
                            frameReadProgress(
                                new NBEntity.FrameReadProgressEventArgs(totalCount, resolvedCount, foundCount));
                        }

                        // Every tenth examined object also yields to the message loop: with 25
                        // objects, DoEvents runs after the 10th and the 20th, plus once per frame
                        // found.
                        if (resolvedCount % 10 == 0)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
            }

            NB.Common.Logger.Default.Debug("End to extract all frame blocks.");

            return ret;
        }

        /// <summary>
        /// Same loop as InternalExtractAllFrameBlocks but over the constructor's ids, with no
        /// selection step. An id that cannot be opened throws inside the try and is logged like any
        /// other failure.
        /// </summary>
        private IEnumerable<NBEntity.FrameBlock> InternalExtractSelectionsFrameBlocks(
            NBEntity.FrameCollection frameCollection, 
            NBEntity.FrameReadProgress frameReadProgress)
        {
            NB.Common.Logger.Default.Debug("Begin to extract selections frame blocks.");

            List<NBEntity.FrameBlock> ret = new List<NBEntity.FrameBlock>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            AC.Database db = doc.Database;
            Editor ed = doc.Editor;

            // 分别记录找到和分析出来的框图数量
            var resolvedCount = 0;
            var foundCount = 0;

            using (AC.Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 反馈信息
                var totalCount = _analyzerObjectIds.Length;
                if (frameReadProgress != null)
                {
                    frameReadProgress(
                        new NBEntity.FrameReadProgressEventArgs(totalCount, resolvedCount, foundCount));
                }

                foreach (var item in this._analyzerObjectIds)
                {
                    resolvedCount++;
                    try
                    {
                        using (AC.DBObject obj = tr.GetObject(item, AC.OpenMode.ForRead))
                        {
                            if (obj is AC.BlockReference)
                            {
                                AC.BlockReference brf = obj as AC.BlockReference;

                                if (!brf.Visible)
                                    continue;

                                if (brf != null && IsFrameBlock(brf, frameCollection, tr,
                                     out NBEntity.Frame frame, out double scale, out Geo.Point3D position, out NBEntity.Rotation rotation, out Geo.Rectangle frameRect)
                                    )
                                {
                                    System.Windows.Forms.Application.DoEvents();

                                    // As in the whole-drawing scan, the frame's extents serve as
                                    // both bounds and frameRect.
                                    var frameBlock = this.GenerateFrameBlockInternal(brf, position, frameRect, frame, scale, rotation, frameRect, tr);
                                    ret.Add(frameBlock);

                                    foundCount++;
                                    NB.Common.Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} ",
                                        frameBlock.Name, frameBlock.Number);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        NB.Common.Logger.Default.Error("InternalExtractFrameBlocks", ex);

                        // 上传异常统计 
                        new US.ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks", false).UploadAsync();
                    }

                    // 反馈信息
                    if (frameReadProgress != null)
                    {
                        frameReadProgress(
                            new NBEntity.FrameReadProgressEventArgs(totalCount, resolvedCount, foundCount));
                    }

                    if (resolvedCount % 10 == 0)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }

            NB.Common.Logger.Default.Debug("End to extract selections frame blocks.");

            return ret;
        }

        /// <summary>
        /// Collects block references that sit directly in model space. The entries are read inside
        /// a transaction that is committed into the caller's running one, so the objects stay open
        /// until the caller's transaction ends.
        /// </summary>
        public IEnumerable<AC.BlockReference> FindAllBlockReference()
        {
            List<AC.BlockReference> ret = new List<AC.BlockReference>();
            AC.Database db = Application.DocumentManager.MdiActiveDocument.Database;

            using (AC.Transaction tr = db.TransactionManager.StartTransaction())
            {
                //loop throgh the layouts;
                var layoutDic = tr.GetObject(db.LayoutDictionaryId, AC.OpenMode.ForRead) as AC.DBDictionary;
                tr.GetObject(db.LayoutDictionaryId, AC.OpenMode.ForRead);

                foreach (AC.DBDictionaryEntry entry in layoutDic)
                {
                    var layout = tr.GetObject(entry.Value, AC.OpenMode.ForRead) as AC.Layout;
                    // Only model-type layouts are searched; paper-space layouts and blocks nested
                    // inside other blocks are not visited.
                    if (layout.ModelType)
                    {
                        var bt = tr.GetObject(layout.BlockTableRecordId, AC.OpenMode.ForRead) as AC.BlockTableRecord;
                        foreach (AC.ObjectId entityID in bt)
                        {
                            // The as cast gives null for every entity that is not a block
                            // reference, and those are passed over.
                            AC.BlockReference brf = tr.GetObject(entityID, AC.OpenMode.ForRead) as AC.BlockReference;
                            if (brf != null)
                            {
                                ret.Add(brf);
                            }
                        }
                    }
                }

                tr.Commit();
            }

            return ret;
        }

        /// <summary>
        /// Finds the attribute reference whose Tag equals the definition's Tag, using ordinal
        /// case-sensitive equality, and returns its text and extents; the first match wins. With no
        /// match, text is empty, bounds is null and the result is false.
        /// </summary>
        public bool FindAttributeText(AC.AttributeDefinition attDef,
            AC.AttributeCollection attrList,
            AC.Transaction tr,
            out string text,
            out AC.Extents3d? bounds)
        {
            // attrs
            foreach (AC.ObjectId objID in attrList)
            {
                // An entry that does not open as an AttributeReference gives null and is passed
                // over.
                using (AC.AttributeReference attRef = tr.GetObject(objID, AC.OpenMode.ForRead) as AC.AttributeReference)
                {
                    if (attRef != null && attRef.Tag == attDef.Tag)
                    {
                        text = attRef.TextString;
                        bounds = attRef.TryGetExtent(tr);
                        return true;
                    }
                }
            }

            bounds = null;
            text = string.Empty;
            return false;
        }

        public RALRITIA.UI.Interface.IUserInteraction CreateUserInteraction(System.Windows.Forms.Control control)
        {
            // The interaction is started on the editor of the document that is active at the call,
            // and the UserInteraction wrapper is returned to the caller.
            return new UserInteraction(Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(control));
        }

        /// <summary>
        /// Asks for a point and inserts into model space a four-column table: a heading row, then
        /// one row per frame with a running number, Number, Name and SizeName. A null or empty
        /// array, or a cancelled point prompt, inserts nothing.
        /// </summary>
        public void InsertFrameTable(NBEntity.FrameBlock[] frameBlocks)
        {
            if(frameBlocks==null||frameBlocks.Length<1)
            {
                return;
            }

            // All sizes come from the first frame only. A stored scale of 1.0 or less is replaced
            // by that frame's height divided by its template height; for example, Height 59400
            // over Measurement.Height 594 gives 100.
            double scale = frameBlocks[0].Scale;
            if(scale<=1.0)
            {
                scale = frameBlocks[0].Height / frameBlocks[0].Frame.Measurement.Height;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            AC.Database db = doc.Database;
            // Any status other than OK, such as the user pressing Escape, skips the whole table.
            var ptr=doc.Editor.GetPoint("\n请选择目录表格插入位置：");
            if(ptr.Status == PromptStatus.OK)
            {
                Autodesk.AutoCAD.DatabaseServices.Table tb = new Autodesk.AutoCAD.DatabaseServices.Table();
                tb.TableStyle = db.Tablestyle;
                // There is one more row than frames because row 0 holds the heading; the 4 columns
                // match the four names set below.
                tb.SetSize(frameBlocks.Length+1, 4);

                // 表格宽度调整为格式的像素大小
                tb.Columns[0].Name = "序号";
                tb.Columns[1].Name = "图号";
                tb.Columns[2].Name = "图名";
                tb.Columns[3].Name = "打印状态";

                // Widths scale linearly and are truncated to whole units. With scale 100 they are
                // 15000, 36000, 96000 and 36000; with scale 2.5, column 0 gets 375.
                tb.Columns[0].Width = (int)(150*scale);
                tb.Columns[1].Width= (int)(360 * scale);
                tb.Columns[2].Width = (int)(960 * scale);
                tb.Columns[3].Width = (int)(360 * scale);

                // 边距
                tb.HorizontalCellMargin = (int)(30 * scale);

                // 设置列标题
                tb.Cells[0,0].TextHeight = (int)(30 * scale);
                // In row 0 only cell (0,0) is given text, alignment and height.
                tb.Cells[0,0].Alignment= Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleCenter;
                tb.Cells[0, 0].TextString = "目录";

                // 行高
                tb.SetRowHeight((int)(90 * scale));

                // 插入位置
                tb.Position = ptr.Value;

                var rowIndex = 0;
                for (var i = 0; i < frameBlocks.Length; i++)
                {
                    // Data rows start at 1, below the heading, and column 0 shows that 1-based
                    // index.
                    rowIndex = i + 1;

                    tb.Cells[rowIndex, 0].TextHeight = (int)(30 * scale);
                    tb.Cells[rowIndex, 0].Alignment = Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleLeft;
                    tb.Cells[rowIndex, 0].TextString = rowIndex.ToString();

                    tb.Cells[rowIndex, 1].TextHeight = (int)(30 * scale);
                    tb.Cells[rowIndex, 1].Alignment = Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleLeft;
                    // Null values become empty strings, so each cell is always given a string.
                    tb.Cells[rowIndex, 1].TextString = frameBlocks[i].Number == null? string.Empty : frameBlocks[i].Number;

                    tb.Cells[rowIndex, 2].TextHeight = (int)(30 * scale);
                    tb.Cells[rowIndex, 2].Alignment = Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleLeft;
                    tb.Cells[rowIndex, 2].TextString = frameBlocks[i].Name == null ? string.Empty : frameBlocks[i].Name;

                    tb.Cells[rowIndex, 3].TextHeight = (int)(30 * scale);
                    tb.Cells[rowIndex, 3].Alignment = Autodesk.AutoCAD.DatabaseServices.CellAlignment.MiddleLeft;
                    tb.Cells[rowIndex, 3].TextString = frameBlocks[i].SizeName== null ? string.Empty : frameBlocks[i].SizeName;
                }
                
                // GenerateLayout runs before the table is added, so its rows and columns are laid
                // out with the sizes set above.
                tb.GenerateLayout();

                using (AC.Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    // The table always goes into model space, opened for write through the block
                    // table.
                    AC.BlockTable bt = (AC.BlockTable)tr.GetObject(
                        doc.Database.BlockTableId, AC.OpenMode.ForRead);
                    AC.BlockTableRecord btr = (AC.BlockTableRecord)tr.GetObject(
                        bt[AC.BlockTableRecord.ModelSpace],
                        AC.OpenMode.ForWrite);

                    btr.AppendEntity(tb);
                    // AddNewlyCreatedDBObject hands the new table to the transaction, so Commit
                    // keeps it in the drawing.
                    tr.AddNewlyCreatedDBObject(tb, true);

                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Builds the FrameBlock, then fills Item, Name and Number with text selected inside areas
        /// the frame template defines, each only when its relative rectangle is set. Each area goes
        /// through SelectTextsInView, which starts its own selection and transaction while the
        /// caller's transaction is still open. ConvertToOneString receives the texts found together
        /// with the frame's rotation.
        /// </summary>
        private NBEntity.FrameBlock GenerateFrameBlockInternal(AC.BlockReference blockRef, Geo.Point3D position, Geo.Rectangle bounds, NBEntity.Frame frame, double scale, NBEntity.Rotation rotation,Geo.Rectangle frameRect, AC.Transaction trans)
        {
            var frameBlock = GenerateFrameBlock(blockRef, position, bounds, frame, scale,rotation, frameRect, trans);

            if (frame.RelItemRect != null)
            {
                var itemRect = frame.GetItemRect(frameRect, rotation);
                // The area is read through the crossing selection in SelectTextsInView, so the
                // text found depends on what that selection returns for the current view.
                var itemTextCollection = this.SelectTextsInView(itemRect.LeftBottom, itemRect.RightTop);
                frameBlock.Item = NBEntity.TextDataHelper.ConvertToOneString(itemTextCollection, rotation);
            }

            if (frame.RelTitleRect != null)
            {
                var titleRect = frame.GetTitleRect(frameRect, rotation);
                var titleTextCollection = this.SelectTextsInView(titleRect.LeftBottom, titleRect.RightTop);
                frameBlock.Name = NBEntity.TextDataHelper.ConvertToOneString(titleTextCollection, rotation);
            }

            if (frame.RelNumberRect != null)
            {
                var numberRect = frame.GetNumberRect(frameRect, rotation);
                var numberTextCollection = this.SelectTextsInView(numberRect.LeftBottom, numberRect.RightTop);
                frameBlock.Number = NBEntity.TextDataHelper.ConvertToOneString(numberTextCollection, rotation);
            }

            return frameBlock;
        }

        /// <summary>
        /// Width and height start as the absolute spans of bounds. They are replaced by the size of
        /// an outline polyline inside the block definition when one exists. The long side is passed
        /// as the first size and the short side as the second. The stored handle value is the long
        /// id that FocusOnObject, SetFrameExData and GetFrameExData take.
        /// </summary>
        public static NBEntity.FrameBlock GenerateFrameBlock(AC.BlockReference blockRef, Geo.Point3D position, Geo.Rectangle bounds, NBEntity.Frame frame, double scale, NBEntity.Rotation rotation, Geo.Rectangle frameRect, AC.Transaction trans)
        {
            double width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            double height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            
            using (AC.BlockTableRecord btr = trans.GetObject(blockRef.BlockTableRecord, AC.OpenMode.ForRead) as AC.BlockTableRecord)
            {
                // Each qualifying polyline overwrites the size, so with several outlines the last
                // one in the definition wins.
                foreach (AC.ObjectId objectID in btr)
                {
                    using (AC.DBObject obj = trans.GetObject(objectID, AC.OpenMode.ForRead))
                    {
                        AC.Polyline polyline = obj as AC.Polyline;
                        if (polyline != null)
                        {
                            if (!IsOutlineRect(polyline, trans))
                                continue;

                            // A polyline with fewer than three vertices makes GetPoint3dAt throw;
                            // the empty catch keeps the previous width and height.
                            try
                            {
                                // Vertices 0 and 2 are taken as opposite corners, measured in the
                                // block definition's own coordinates: (0,0) and (841,594) give
                                // width 841 and height 594.5 after the added 0.5.
                                var pt1 = polyline.GetPoint3dAt(0);
                                var pt2 = polyline.GetPoint3dAt(2);
                                width = Math.Abs(pt1.X - pt2.X);
                                height = Math.Abs(pt1.Y - pt2.Y) + 0.5;
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            
            // Math.Max and Math.Min fix the order of the two sizes: a 594 by 841 outline still
            // gives 841 first, then 594.
            return new NBEntity.FrameBlock(position, Math.Max(width, height), Math.Min(height, width), rotation, blockRef.ObjectId.Handle.Value)
            {
                Frame = frame,
                Scale = scale,
                Bounds = frameRect
            };
        }

        /// <summary>
        /// A polyline without an extension dictionary counts as the outline. One marked
        /// NB_TITLE_RECT or NB_NUMBER_RECT is excluded.
        /// </summary>
        private static bool IsOutlineRect(AC.Polyline polyline, AC.Transaction trans)
        {
            // Tested first, so a polyline with no extension dictionary never has a dictionary
            // opened.
            if (polyline.ExtensionDictionary.IsNull)
            {
                return true;
            }

            using (AC.DBDictionary dict = trans.GetObject(polyline.ExtensionDictionary, AC.OpenMode.ForRead) as AC.DBDictionary)
            {
                return !dict.Contains(CommonParameters.TITLE_RECT_MARKER) && !dict.Contains(CommonParameters.NUMBER_RECT_MARKER);
            }
        }

        /// <summary>
        /// Finds the frame whose ID equals the first text value of the marker.
        /// </summary>
        private static NBEntity.Frame FindFrame(AC.ObjectId frameMarker, RALRITIA.UI.Entity.FrameCollection frameCollection, AC.Transaction tr)
        {
            // Text values are compared with frame IDs in record order. The first value that names
            // a frame in the collection decides, values that name no frame are passed over, and
            // null means none matched.
            using (AC.Xrecord xRecord = tr.GetObject(frameMarker, AC.OpenMode.ForRead) as AC.Xrecord)
            {
                if (xRecord != null && xRecord.Data != null)
                {
                    AC.ResultBufferEnumerator iter = xRecord.Data.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        AC.TypedValue value = iter.Current;
                        if (value.TypeCode == (int)AC.DxfCode.Text)
                        {
                            // IDs are compared with ordinal, case-sensitive string equality.
                            var frame = frameCollection.FirstOrDefault((f) => { return f.ID == (string)value.Value; });
                            if (frame != null)
                                return frame;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the texts of one block definition that fall in the window, after mapping them
        /// into world coordinates with the reference's position, rotation and scale factors.
        /// Attribute definitions take their text and extents from the matching attribute reference
        /// on the block reference; definitions with no matching reference are skipped.
        /// </summary>
        private IEnumerable<NBEntity.TextData> SelectTexts(
            Geo.Point3D leftBottom, 
            Geo.Point3D rightTop, 
            AC.BlockReference blockRef, 
            AC.Transaction trans)
        { 
            List<NBEntity.TextData> ret = new List<NBEntity.TextData>();
            var position = blockRef.Position;
            var rotation = blockRef.GetNBRotation();

            using (AC.BlockTableRecord btr = (AC.BlockTableRecord)trans.GetObject(blockRef.BlockTableRecord, AC.OpenMode.ForRead))
            {
                foreach (AC.ObjectId id in btr)
                {
                    using (var ent = trans.GetObject(id, AC.OpenMode.ForRead))
                    {
                        Autodesk.AutoCAD.DatabaseServices.Extents3d? extents = null;

                        // Each branch either assigns textStr and txPosition or continues, so both
                        // are definitely assigned below.
                        string textStr;
                        Autodesk.AutoCAD.Geometry.Point3d txPosition;
                        if (ent is AC.AttributeDefinition)
                        {
                            var attDef = ent as AC.AttributeDefinition;
                            txPosition = attDef.Position;

                            // The definition's own TextString is never read; only a matching
                            // attribute reference supplies the string.
                            if(this.FindAttributeText(attDef,blockRef.AttributeCollection,trans,out string text,out extents))
                            {
                                textStr = text;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (ent is AC.DBText)
                        {
                            var dbText = ent as AC.DBText;
                            textStr = dbText.TextString;
                            // Plain texts and MText are measured by the private TryGetExtent,
                            // which gives extents in the definition's local coordinates.
                            extents = TryGetExtent(dbText);
                            txPosition = dbText.Position;
                        }
                        else if (ent is AC.MText)
                        {
                            var mtext = ent as AC.MText;
                            textStr = mtext.GetText();
                            extents = TryGetExtent(mtext);
                            txPosition = mtext.Location;
                        }
                        else if(ent is AC.Entity)
                        {
                            var entity = ent as AC.Entity;
                            // Any other entity counts only when it is visible and TCHHelper finds
                            // text in it; nested block references also land in this branch.
                            if(entity.Visible)
                            {
                                if (TCHHelper.TryGetText(entity, out string tchText, out Autodesk.AutoCAD.Geometry.Point3d tchMin, out Autodesk.AutoCAD.Geometry.Point3d tchMax))
                                {
                                    extents = entity.TryGetExtent(trans);
                                    txPosition = tchMin;
                                    textStr = tchText;
                                }
                                else continue;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }

                        if (extents.HasValue)
                        {
                            Autodesk.AutoCAD.Geometry.Point3d minPt, maxPt;
                            // Attribute extents come from the attribute reference, which already
                            // lies in world space. Only other entities are mapped from the
                            // definition's local space.
                            if (ent is AC.AttributeDefinition)
                            {
                                minPt = extents.Value.MinPoint;
                            }
                            else
                            {
                                minPt = DwgHelper.GetWCSFromLocal(extents.Value.MinPoint.ToNBPoint(), position.ToNBPoint(), rotation, blockRef.ScaleFactors).ToACPoint();
                            }
                            if (ent is AC.AttributeDefinition)
                            {
                                maxPt = extents.Value.MaxPoint;
                            }
                            else
                            {
                                maxPt = DwgHelper.GetWCSFromLocal(extents.Value.MaxPoint.ToNBPoint(), position.ToNBPoint(), rotation, blockRef.ScaleFactors).ToACPoint();
                            }

                            // The mapped corners are re-sorted because rotation can swap them. A
                            // half-turn about the insertion point takes local (0,0) and (10,5) to
                            // (0,0) and (-10,-5), which become min (-10,-5) and max (0,0); Z is
                            // set to 0.
                            var minX = Math.Min(minPt.X, maxPt.X);
                            var minY = Math.Min(minPt.Y, maxPt.Y);
                            var min = new Autodesk.AutoCAD.Geometry.Point3d(minX, minY, 0);
                            var maxX = Math.Max(minPt.X, maxPt.X);
                            var maxY = Math.Max(minPt.Y, maxPt.Y);

                            var max = new Autodesk.AutoCAD.Geometry.Point3d(maxX, maxY, 0);
                            Autodesk.AutoCAD.DatabaseServices.Extents3d newExtents = new Autodesk.AutoCAD.DatabaseServices.Extents3d(min, max);

                            // As in SelectTextsInView, overlap with the window is enough for the
                            // text to be kept.
                            if (InWindow(newExtents, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                            {
                                // Height and width come from the unmapped extents, so they are in
                                // the definition's units and are not changed by the block's scale
                                // or rotation.
                                var textHeight = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                                var textWidth = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                                ret.Add(new NBEntity.TextData()
                                {
                                    Text = textStr,
                                    Position = DwgHelper.GetWCSFromLocal(txPosition.ToNBPoint(), position.ToNBPoint(), rotation, blockRef.ScaleFactors),
                                    Width = textWidth,
                                    Height = textHeight,
                                });
                            }
                        }
                        else
                        {
                            // 没有范围的元素
                            var txPosWCS = DwgHelper.GetWCSFromLocal(txPosition.ToNBPoint(), position.ToNBPoint(), rotation, blockRef.ScaleFactors).ToACPoint();
                            // Without extents, the mapped insertion point must lie in the window
                            // within a tolerance of 1.0, and the entry gets no size.
                            if (InWindow(txPosWCS, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                            {
                                ret.Add(new NBEntity.TextData()
                                {
                                    Text = textStr,
                                    Position = DwgHelper.GetWCSFromLocal(txPosition.ToNBPoint(), position.ToNBPoint(), rotation, blockRef.ScaleFactors),
                                });
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null both when Bounds reports no value and when either property throws, so
        /// callers treat an entity they cannot measure like one without extents.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.Extents3d? TryGetExtent(AC.Entity entity)
        {
            Autodesk.AutoCAD.DatabaseServices.Extents3d? result;
            try
            {
                var bounds = entity.Bounds;
                if(!bounds.HasValue)
                {
                    result = null;
                }
                else
                {
                    result = entity.GeometricExtents;
                }
            }
            catch
            {
                result = null;
            }

            return result;
        }

        //  判断是否在选择窗口中，
        //  给出的最小和最大点主要目的是在切图情况下对文字的选择，此时不用去判断文字中心点，只要文字四边形包围盒和选择窗口相交就算
        private bool InWindow(Autodesk.AutoCAD.DatabaseServices.Extents3d extents,
            Autodesk.AutoCAD.Geometry.Point3d leftBottom, Autodesk.AutoCAD.Geometry.Point3d rightTop, double tolerance = 1.0)
        {
            // 以对角线坐标计算
            if (extents.MinPoint.X > rightTop.X) return false;

            if (extents.MaxPoint.X < leftBottom.X) return false;

            if (extents.MinPoint.Y > rightTop.Y) return false;

            if (extents.MaxPoint.Y < leftBottom.Y) return false;

            // Reaching this point means none of the four tests separated the boxes, so touching an
            // edge counts as overlap. Extents (5,5)-(15,15) against the window (10,10)-(20,20)
            // pass, while (21,5)-(30,9) fail on the first test because 21 exceeds 20.
            return true;
        }

        private bool InWindow(Autodesk.AutoCAD.Geometry.Point3d pos,
            Autodesk.AutoCAD.Geometry.Point3d leftBottom, Autodesk.AutoCAD.Geometry.Point3d rightTop, double tolerance = 1.0)
        {
            // The point must lie within the window on both axes, with each of the four bounds
            // compared through UtilityHelper using the given tolerance.
            return
                NB.Common.UtilityHelper.DoubleLargerEqual(pos.X, leftBottom.X, tolerance) &&
                    NB.Common.UtilityHelper.DoubleLessEqual(pos.X, rightTop.X, tolerance) &&
                NB.Common.UtilityHelper.DoubleLargerEqual(pos.Y, leftBottom.Y, tolerance) &&
                    NB.Common.UtilityHelper.DoubleLessEqual(pos.Y, rightTop.Y, tolerance);
        }
    }
}
