/*
 * Implements IDatabase over whatever AutoCAD document is active. It collects text inside a window,
 * lists plot style sheets and a fixed set of plot devices, finds drawing-frame blocks and reads
 * their title and number text, zooms to an object by handle, and stores or reads one string per
 * key in a block's extension dictionary. Frame extraction walks the layout block records and keeps
 * block references whose extension dictionary points to a known Frame. It derives each frame's
 * world rectangle from the outline polyline in the block definition, then runs a crossing-window
 * text search over the title and number areas the Frame computes from that rectangle. Each public
 * call opens its own transaction, and frame IDs passed in and out are handle values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using DormeLix.Presenter.Geometry;
using NB.Common;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Linq;
using Exception = System.Exception;

namespace DormeLix.Operation
{
    internal class DwgDatabase : IDatabase
    {
        #region public interface method(IDatabase)

        /// <summary>
        /// Reads the active document's current annotation scale text through GetCannoscaleText on
        /// its Database.
        /// </summary>
        public string ScaleText
        {
            get
            {
                return Application.DocumentManager.MdiActiveDocument.Database.GetCannoscaleText();
            }
        }

        /// <summary>
        /// Editor.PointToWorld maps a point in the active view's screen space to world coordinates;
        /// the result is copied into the program's own Point3D type.
        /// </summary>
        public Point3D ScreenToWCS(System.Drawing.Point pt)
        {
            var pt3d = Application.DocumentManager.MdiActiveDocument.Editor.PointToWorld(pt);
            return new Point3D(pt3d.X, pt3d.Y, pt3d.Z);
        }


        /// <summary>
        /// Collects TEXT, MTEXT and block-held texts of the whole drawing whose extents touch the
        /// window, or whose insertion point lies in it when extents can't be read. The corners are
        /// world coordinates and must be ordered left-bottom then right-top, because every test
        /// compares against them directly.
        /// </summary>
        public IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop)
        {
            var res = new List<TextData>();
            //使用过滤条件，获取的内容过于碎片化，使用全选，在代码进行过滤
            var filter = new SelectionFilter(
                new TypedValue[] { new TypedValue((int)DxfCode.Operator, "<or"),
                                         new TypedValue((int)DxfCode.Start, "INSERT"),
                                         new TypedValue((int)DxfCode.Start, "MTEXT"),
                                         new TypedValue((int)DxfCode.Start, "TEXT") ,
                                         new TypedValue((int)DxfCode.Operator, "or>")});

            // SelectAll does not depend on what the screen shows; the <or ... or> operator pair
            // lets any of the three DXF entity names through the filter.
            var ps = Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(filter);
            // A cancelled or empty selection yields an empty list and only a warning in the log.
            if (ps.Status == PromptStatus.OK)
            {
                using (var tx = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    foreach (var objID in ps.Value)
                    {
                        var dbobj = tx.GetObject(objID.ObjectId, OpenMode.ForRead);
                        // DBText and MText both go through TryGetTextData, so a text counts when
                        // its extents overlap the window at all, not only when it lies fully
                        // inside.
                        if (dbobj is DBText)
                        {
                            var text = dbobj as DBText;
                            var ext = TryGetExtent(text);
                            TextData td;
                            if (TryGetTextData(ext, text.Position, text.TextString, leftBottom, rightTop, out td))
                            {
                                res.Add(td);
                            }
                        }
                        else if (dbobj is MText)
                        {
                            var text = dbobj as MText;
                            var ext = TryGetExtent(text);
                            TextData td;
                            // MText.GetText returns the contents without formatting codes, so the
                            // stored text is plain.
                            if (TryGetTextData(ext, text.Location, text.GetText(), leftBottom, rightTop, out td))
                            {
                                res.Add(td);
                            }
                        }
                        else if (dbobj is BlockReference)
                        {
                            var blkExt = TryGetExtent(dbobj as BlockReference);

                            // A block is searched when its extents overlap the window or can't be
                            // read. Example: window (0,0)-(100,100) and block extents
                            // (150,0)-(200,50): MinPoint.X 150 > 100, so InWindow is false and the
                            // definition is never opened.
                            if (!blkExt.HasValue || blkExt.HasValue && InWindow(blkExt.Value, leftBottom.ToACPoint(), rightTop.ToACPoint()))
                            {
                                res.AddRange(SelectTexts(leftBottom, rightTop, dbobj as BlockReference, tx));
                            }
                        }
                    }

                    // Nothing was changed, so the transaction is aborted rather than committed.
                    tx.Abort();
                }
            }
            else
            {
                Logger.Default.WarnFormat("Select no objects.");
            }

            return res;
        }

        /// <summary>
        /// Works like SelectTexts, but candidates come from a crossing-window selection over the
        /// given corners, so only objects lying in or crossing the window are examined.
        /// GenerateFrameBlock uses it to read title and number areas.
        /// </summary>
        public IEnumerable<TextData> SelectTextsInView(Point3D leftBottom, Point3D rightTop)
        {
            var res = new List<TextData>();

            var editor = Application.DocumentManager.MdiActiveDocument.Editor;

            //使用过滤条件，获取的内容过于碎片化，使用窗口选择的方式，在代码进行过滤
            var filter = new SelectionFilter(
             new TypedValue[] { new TypedValue((int)DxfCode.Operator, "<or"),
                                         new TypedValue((int)DxfCode.Start, "INSERT"),
                                         new TypedValue((int)DxfCode.Start, "MTEXT"),
                                         new TypedValue((int)DxfCode.Start, "TEXT") ,
                                         new TypedValue((int)DxfCode.Operator, "or>")});

            var ps = editor.SelectCrossingWindow(leftBottom.ToACPoint(), rightTop.ToACPoint(), filter);
            if (ps.Status == PromptStatus.OK)
            {
                // The transaction is never committed; disposing it at the end of the using block
                // aborts it, which is enough for this read-only pass.
                using (var tx = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    foreach (var objID in ps.Value)
                    {
                        using (var dbobj = tx.GetObject(objID.ObjectId, OpenMode.ForRead))
                        {

                            // These start empty so each branch fills in only what it has; a text
                            // whose extents can't be read falls back to the insertion-point test
                            // below.
                            Extents3d? ext = null;
                            Point3d position = new Point3d();
                            var text = string.Empty;

                            if (dbobj is DBText)
                            {
                                var t = dbobj as DBText;
                                ext = t.TryGetExtent();
                                position = t.Position;
                                text = t.TextString;
                            }
                            else if (dbobj is MText)
                            {
                                var mtext = dbobj as MText;
                                ext = mtext.TryGetExtent();
                                position = mtext.Location;
                                text = mtext.GetText();
                            }
                            else if (dbobj is BlockReference)
                            {
                                // Block references add their inner texts here and nothing of
                                // their own.
                                res.AddRange(SelectTexts(leftBottom, rightTop, dbobj as BlockReference, tx));
                                continue;
                            }

                            // Same rule as TryGetTextData: with extents it is a rectangle overlap,
                            // without them the insertion point is checked against the window with
                            // a tolerance of 1.
                            if (ext.HasValue)
                            {
                                if (InWindow(ext.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                                {
                                    res.Add(new TextData()
                                    {
                                        Text = text,
                                        Position = position.ToNBPoint(),
                                    });
                                }
                            }
                            else
                            {
                                if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                {
                                    res.Add(new TextData()
                                    {
                                        Text = text,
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
                Logger.Default.WarnFormat("Select no objects.");
            }

            return res;
        }

        #region  选择打印机打印样式
        /// <summary>
        /// 获得系统的打印样式表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetStyleSheets()
        {
            var res = new List<string>();
            // PlotSettingsValidator.Current supplies the style sheet names known to the running
            // AutoCAD; each is copied into a new list.
            foreach (var style in PlotSettingsValidator.Current.GetPlotStyleSheetList())
            {
                res.Add(style);
            }
            return res;
        }

        /// <summary>
        /// Names, without extension, of the only plot devices GetPlotDevices lets through; filled
        /// once by the static constructor.
        /// </summary>
        static List<string> _availableDevices;

        /// <summary>
        /// Runs once before the type is first used, so the list is ready for every instance.
        /// </summary>
        static DwgDatabase()
        {
            _availableDevices = new List<string>();
            _availableDevices.Add("输出DWF");
            _availableDevices.Add("输出PDF");
            _availableDevices.Add("输出PLT");
        }

        /// <summary>
        /// 获得可用的打印机
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetPlotDevices()
        {
            var res = new List<string>();
            foreach (var device in PlotSettingsValidator.Current.GetPlotDeviceList())
            {
                // A device passes when its file name without extension equals one of the three
                // names exactly, with case counted. Example: a device listed as "输出PDF.pc3"
                // becomes "输出PDF" and is kept; every other device name is dropped.
                if (_availableDevices.Contains(System.IO.Path.GetFileNameWithoutExtension(device)))
                {
                    res.Add(device);
                }
            }
            return res;
        }

        #endregion  选择打印机打印样式

        /// <summary>
        /// 获得整图中的图幅
        /// </summary>
        /// <param name="frameCollection">图幅定义</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection)
        {
            IEnumerable<FrameBlock> res = null;
            // res is captured by the lambda and read back after Invoke returns, so the caller gets
            // whatever the delegate has set by then. On the direct path the extraction runs on the
            // calling thread.
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() => { res = InternalExtractFrameBlocks(frameCollection); });
            }
            else
            {
                res = InternalExtractFrameBlocks(frameCollection);
            }
            return res;
        }

        /// <summary>
        /// 判断块是不是一个图幅
        /// </summary>
        /// <param name="blockRef">被判断的块</param>
        /// <param name="frameCollection"></param>
        /// <param name="tx">事务</param>
        /// <param name="frame">在图幅定义中找到的图幅</param>
        /// <param name="position">图幅的插入点</param>
        /// <param name="rotation">图幅的旋转</param>
        /// <param name="frameRect">图幅的范围</param>
        /// <returns>true:是图幅;false:不是图幅</returns>
        /// <exception cref="Exception"></exception>
        public bool IsFrameBlock(BlockReference blockRef, FrameCollection frameCollection, Transaction tx, out Frame frame, out Point3D position, out Rotation rotation, out Rectangle frameRect)
        {
            // Every out value gets a default first, so callers see defined values even on a false
            // result.
            frame = null;
            position = null;
            rotation = Rotation.Rotation0;
            frameRect = null;

            // A block without an extension dictionary can't carry the frame marker and is rejected
            // at once.
            if (blockRef.ExtensionDictionary.IsNull)
                return false;

            using (var dbDict = tx.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
            {
                // A block counts as a frame only if its extension dictionary holds an NB_FRAME
                // entry whose ID names a frame of the collection.
                var frameMarker = dbDict.Contains(CommonParameters.FRAME_MARKER) ? dbDict.GetAt(CommonParameters.FRAME_MARKER) : ObjectId.Null;
                if (frameMarker != ObjectId.Null)
                {
                    // Position, rotation and rectangle are computed whenever the marker exists,
                    // even if FindFrame finds no matching frame. ComputeExtent may throw here, and
                    // InternalExtractFrameBlocks catches that per block.
                    frame = FindFrame(frameMarker, frameCollection, tx);

                    position = blockRef.Position.ToNBPoint();
                    rotation = ComputeRotation(blockRef);
                    frameRect = ComputeExtent(blockRef, tx, rotation);
                    // True only when the marker's text names a frame of frameCollection.
                    return frame != null;
                }
            }

            return false;
        }

        /// <summary>
        /// 将视图缩放到指定对象
        /// </summary>
        /// <param name="id">对象的句柄值</param>
        public void FocusOnObject(long id)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // The long is taken as a handle value, the same value GenerateFrameBlock stores from
            // ObjectId.Handle.Value, so frame blocks can be focused by their stored ID.
            var handle = new Handle(id);
            // The handle is resolved without creating it, so an unknown handle gives a null
            // ObjectId and the view stays as it is.
            var objId = db.GetObjectId(false, handle, 0);
            if (objId.IsNull)
            {
                return;
            }

            using (var tran = doc.TransactionManager.StartTransaction())
            using (var entity = tran.GetObject(objId, OpenMode.ForRead) as Entity)
            {
                if (entity == null)
                {
                    return;
                }

                using (var view = doc.Editor.GetCurrentView())
                {
                    var ext = entity.TryGetExtent();
                    // When the entity's extents can't be read, the view is left unchanged.
                    if (!ext.HasValue)
                    {
                        return;
                    }

                    var max = ext.Value.MaxPoint;
                    var min = ext.Value.MinPoint;

                    // The view is centred on the extents and sized to them exactly, with no
                    // margin. Example: extents (10,20)-(110,70) give centre (60,45), width 100 and
                    // height 50.
                    view.CenterPoint = new Point2d((min.X + max.X) / 2, (min.Y + max.Y) / 2);
                    view.Width = max.X - min.X;
                    view.Height = max.Y - min.Y;
                    doc.Editor.SetCurrentView(view);
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// 查找图中所有的块参照
        /// </summary>
        /// <returns></returns>
        public IEnumerable<BlockReference> FindAllBlockReference()
        {
            var res = new List<BlockReference>();
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var tx = db.TransactionManager.StartTransaction())
            {
                // Only the model layout's block record is walked, so references in paper-space
                // layouts are never returned, whichever space is current.
                var layoutDict = tx.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry layoutEntry in (layoutDict as DBDictionary))
                {
                    var layout = tx.GetObject(layoutEntry.Value, OpenMode.ForRead) as Layout;
                    if (layout.ModelType)
                    {
                        var blockTableRecord = tx.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                        foreach (var objectId in blockTableRecord)
                        {
                            // The as-cast keeps BlockReference and any type derived from it; other
                            // entities give null and are skipped.
                            var blockRef = tx.GetObject(objectId, OpenMode.ForRead) as BlockReference;
                            if (blockRef != null)
                            {
                                res.Add(blockRef);
                            }
                        }
                    }
                }
                // Committed, so the references stay open in the caller's transaction until it ends.
                tx.Commit();
            }
            return res;
        }

        /// <summary>
        /// 查找引用块的属性的值
        /// </summary>
        /// <param name="attDef">相应的属性定义</param>
        /// <param name="attrList">引用块的属性列表</param>
        /// <param name="tr"></param>
        /// <param name="text">输出属性值</param>
        /// <returns></returns>
        public bool FindAttributeText(AttributeDefinition attDef, AttributeCollection attrList, Transaction tr, out string text)
        {
            // Attribute references are matched to the definition by Tag using ordinal,
            // case-sensitive equality. The first match wins, and an empty collection or no match
            // gives false with an empty string.
            foreach (ObjectId attId in attrList)
            {
                using (var attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference)
                {
                    if (attRef != null && attRef.Tag == attDef.Tag)
                    {
                        text = attRef.TextString;
                        return true;
                    }
                }
            }
            text = string.Empty;
            return false;
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="frameObjID">图幅的对象ID</param>
        /// <param name="dataKey">要写入数据的Key</param>
        /// <param name="dataVal">要写入的数据</param>
        public void SetFrameExData(long frameObjID, string dataKey, string dataVal)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var handle = new Handle(frameObjID);
            // createIfNotFound is false, so an unknown handle gives a null id, which is reported
            // as ArgumentException.
            var id = db.GetObjectId(false, handle, 0);

            if (id.IsNull)
            {
                throw new ArgumentException("Invalid frame object id.");
            }

            using (var tran = doc.TransactionManager.StartTransaction())
            using (var blkRef = tran.GetObject(id, OpenMode.ForRead) as BlockReference)
            {
                // A non-block object is rejected; the transaction is disposed uncommitted, so
                // nothing is written.
                if (blkRef == null)
                {
                    throw new ArgumentException("The object is not BlockReference.");
                }

                // An extension dictionary is created on demand so the key can be stored; the block
                // is opened for write for that.
                if (blkRef.ExtensionDictionary.IsNull)
                {
                    blkRef.UpgradeOpen();
                    blkRef.CreateExtensionDictionary();
                }

                using (var dbDict = tran.GetObject(blkRef.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
                {
                    var xRec = new Xrecord();

                    var resBuf = new ResultBuffer();
                    // The value is stored as a single Text-typed entry in a new Xrecord, which
                    // GetFrameExData reads back by looking for the first Text value.
                    resBuf.Add(new TypedValue((int)DxfCode.Text, dataVal));

                    xRec.Data = resBuf;

                    // The indexer adds the key or replaces the entry already under it, so a second
                    // call with the same key overwrites the earlier value.
                    dbDict[dataKey] = xRec;
                    // The new Xrecord is registered with the transaction so that Commit writes it.
                    // Commit sits inside the dictionary's using block, so it runs before the
                    // opened objects are disposed.
                    tran.AddNewlyCreatedDBObject(xRec, true);
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// 获取图幅的扩展数据
        /// </summary>
        /// <param name="frameObjID">图幅的Object ID</param>
        /// <param name="dataKey">扩展数据键</param>
        /// <returns></returns>
        public string GetFrameExData(long frameObjID, string dataKey)
        {
            // Reads what SetFrameExData stored. An unknown handle or a non-block object throws
            // ArgumentException. A missing dictionary, key, record or Text value each give an
            // empty string, so an empty result can't be told from a stored empty value.
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var handle = new Handle(frameObjID);
            var id = db.GetObjectId(false, handle, 0);

            if (id.IsNull)
            {
                throw new ArgumentException("Invalid frame object id.");
            }
            Xrecord xRec = null;
            using (var tran = doc.TransactionManager.StartTransaction())
            using (var blkRef = tran.GetObject(id, OpenMode.ForRead) as BlockReference)
            {
                if (blkRef == null)
                {
                    throw new ArgumentException("The object is not BlockReference.");
                }

                var extDictID = blkRef.ExtensionDictionary;
                if (extDictID.IsNull)
                {
                    return string.Empty;
                }

                using (var dbDict = tran.GetObject(blkRef.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
                {
                    if (!dbDict.Contains(dataKey))
                    {
                        return string.Empty;
                    }

                    // The indexer yields an object that is cast to ObjectId; an entry whose id is
                    // null is treated as absent.
                    var xRecID = (ObjectId)dbDict[dataKey];
                    if (xRecID.IsNull)
                    {
                        return string.Empty;
                    }

                    using (xRec = tran.GetObject(xRecID, OpenMode.ForWrite) as Xrecord)
                    {
                        if (xRec == null)
                        {
                            return string.Empty;
                        }

                        // Only the first Text-typed value counts; values of other DXF types are
                        // passed over.
                        var prEnu = xRec.Data.GetEnumerator();
                        while (prEnu.MoveNext())
                        {
                            TypedValue value = prEnu.Current;
                            if (value.TypeCode == (int)DxfCode.Text)
                            {
                                return (string)value.Value;
                            }
                        }
                    }
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// 创建自定义的用户交互
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public IUserInteraction CreateUserInteraction(Control control)
        {
            // Editor.StartUserInteraction is given the control, and its result is wrapped in
            // UserInteraction for callers of IUserInteraction.
            return new UserInteraction(Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(control));
        }
        #endregion

        #region private method
        /// <summary>
        /// 根据文本的范围或位置，判断文本是否在窗口中
        /// </summary>
        /// <param name="extents"></param>
        /// <param name="position"></param>
        /// <param name="textStr"></param>
        /// <param name="leftBottom"></param>
        /// <param name="rightTop"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool TryGetTextData(Extents3d? extents, Point3d position, string textStr, Point3D leftBottom, Point3D rightTop, out TextData result)
        {
            // Uses the text's extents for an overlap test when they exist, otherwise the insertion
            // point with tolerance 1. In both cases the stored Position is the insertion point,
            // not the extents' centre.
            if (extents.HasValue)
            {
                if (InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                {
                    result = new TextData()
                    {
                        Text = textStr,
                        Position = position.ToNBPoint(),
                    };
                    return true;
                }
            }
            else if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
            {
                result = new TextData()
                {
                    Text = textStr,
                    Position = position.ToNBPoint(),
                };
                return true;
            }

            // result is null whenever false is returned.
            result = null;
            return false;
        }

        /// <summary>
        /// 查找所有块，并获得所有的图幅
        /// </summary>
        /// <param name="frameCollection"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private IEnumerable<FrameBlock> InternalExtractFrameBlocks(FrameCollection frameCollection)
        {
            Logger.Default.Debug("Begin to extract frame blocks.");

            var frameBlocks = new List<FrameBlock>();
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            // The transaction is never committed; disposing it aborts it, since the scan only
            // reads.
            using (var tx = db.TransactionManager.StartTransaction())
            {
                var layoutDict = tx.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);

                foreach (DBDictionaryEntry layoutEntry in (layoutDict as DBDictionary))
                {
                    var layout = tx.GetObject(layoutEntry.Value, OpenMode.ForRead) as Layout;
                    // && binds tighter than ||, so this reads (model layout and in model space) or
                    // (paper layout and not in model space). The layouts walked match the space
                    // DwgHelper.InModelSpace reports, and in paper space every paper layout is
                    // walked.
                    if (layout.ModelType && DwgHelper.InModelSpace() || !layout.ModelType && !DwgHelper.InModelSpace())
                    {
                        var blockTableRecord = tx.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                        foreach (var objectId in blockTableRecord)
                        {
                            // Each block is handled in its own try, so one that throws (for
                            // example when ComputeExtent finds no outline polyline) is logged and
                            // skipped while the rest go on.
                            try
                            {
                                var blockRef = tx.GetObject(objectId, OpenMode.ForRead) as BlockReference;
                                if (blockRef != null)
                                {
                                    Frame frame;
                                    Point3D position;
                                    Rotation rotation;
                                    Rectangle frameRect;

                                    if (IsFrameBlock(blockRef, frameCollection, tx, out frame, out position, out rotation, out frameRect))
                                    {
                                        // DoEvents pumps pending window messages before and after
                                        // each frame, so the UI keeps responding during a long
                                        // scan.
                                        System.Windows.Forms.Application.DoEvents();

                                        var frameBlock = GenerateFrameBlock(blockRef, position, frame, rotation, frameRect, tx);
                                        frameBlocks.Add(frameBlock);

                                        Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} ", frameBlock.Name, frameBlock.Number);

                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Default.Error(ex);
                                continue;
                            }
                        }
                    }
                }
            }
            Logger.Default.Debug("End to extract frame blocks.");
            return frameBlocks;
        }

        /// <summary>
        /// 计算块的旋转
        /// </summary>
        /// <param name="blockRef"></param>
        /// <returns></returns>
        private Rotation ComputeRotation(BlockReference blockRef)
        {
            // Block rotation in radians divided by π/2 gives quarter turns; Math.Round picks the
            // nearest, and % 4 folds a full turn back to zero. Example: 3π/2 gives 3, and 6.27 rad
            // gives 3.99, rounded to 4 and folded to 0. Math.Round rounds halves to even, so 0.5
            // gives 0 and 1.5 gives 2.
            return (Rotation)((int)Math.Round(blockRef.Rotation / Math.PI * 2) % 4);
        }

        /// <summary>
        /// 计算块的范围，使用图幅方框
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="tran"></param>
        /// <param name="rotation">旋转角度</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Rectangle ComputeExtent(BlockReference blockRef, Transaction tran, Rotation rotation)
        {
            // Takes the first polyline in the definition that IsOutlineRect accepts, treats its
            // vertices 0 and 2 as opposite corners, and maps both into world coordinates. Scale is
            // fixed at 1, so the reference's own scale factors don't enter the rectangle.
            using (var btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                //使用块定义的范围信息进行计算
                //使用方框的值称作局部坐标，因为使用的是块的定义坐标系，计算的是方框的局部范围，并非世界坐标系的范围
                var scaleFactor = new Scale3d(1, 1, 1);//不考虑单位的差别，使用图形的单位
                foreach (var objId in btr)
                {
                    using (var pl = tran.GetObject(objId, OpenMode.ForRead) as Polyline)
                    {
                        // The marked title and number outlines are passed over, so the frame's own
                        // polyline gives the rectangle.
                        if (pl != null && IsOutlineRect(pl, tran))
                        {
                            //获得方框局部坐标，包括块参照的坐标位置，旋转，缩放的影响
                            var p1 = pl.GetPoint3dAt(0);
                            // GetPoint3dAt(2) needs at least three vertices; a shorter polyline
                            // throws, and the caller's catch then skips that block.
                            var p2 = pl.GetPoint3dAt(2);

                            //坐标可能是左下，右上；也可能是左上，右下，根据原点位置
                            var blkPos = blockRef.Position.ToNBPoint();
                            var localP1 = p1.ToNBPoint();
                            var localP2 = p2.ToNBPoint();

                            //根据旋转角度，把局部坐标转换为世界坐标
                            var wcsP1 = GetWCSFromLocal(localP1, blkPos, rotation, scaleFactor);
                            var wcsP2 = GetWCSFromLocal(localP2, blkPos, rotation, scaleFactor);

                            // Min and max reorder the corners after rotation. Example: corners
                            // (0,0) and (420,297), block at (1000,500), rotation 90: the points
                            // map to (1000,500) and (703,920), giving LeftBottom (703,500) and
                            // RightTop (1000,920).
                            return new Rectangle()
                            {
                                LeftBottom = new Point3D(Math.Min(wcsP1.X, wcsP2.X), Math.Min(wcsP1.Y, wcsP2.Y), 0),
                                RightTop = new Point3D(Math.Max(wcsP1.X, wcsP2.X), Math.Max(wcsP1.Y, wcsP2.Y), 0),
                            };
                        }
                    }
                }
            }
            // This is reached when the block definition contains no unmarked Polyline.
            // InternalExtractFrameBlocks catches the exception and skips that block.
            throw new Exception("无法计算图幅的区域");
        }

        /// <summary>
        /// 把局部坐标转换为世界坐标
        /// </summary>
        /// <param name="localPt">局部坐标</param>
        /// <param name="blockPos">块的世界坐标的插入点</param>
        /// <param name="rotation">块的旋转状态</param>
        /// <param name="scaleFactor"></param>
        /// <returns></returns>
        private Point3D GetWCSFromLocal(Point3D localPt, Point3D blockPos, Rotation rotation, Scale3d scaleFactor)
        {
            // Scales each axis, then turns the point about the block position by whole quarter
            // turns, counter-clockwise: 90 maps (x,y) to (-y,x), 180 to (-x,-y) and 270 to (y,-x),
            // each added to blockPos. Example: 270, local (10,0), blockPos (100,100) gives
            // (100,90). Any other Rotation value uses plain translation.
            var scaled = new Point3D(localPt.X * scaleFactor.X, localPt.Y * scaleFactor.Y, localPt.Z * scaleFactor.Z);//已经完成了缩放
            var wcsPt = scaled + blockPos;
            if (rotation == Rotation.Rotation90)
            {
                wcsPt = new Point3D(blockPos.X - scaled.Y, blockPos.Y + scaled.X, scaled.Z);
            }
            else if (rotation == Rotation.Rotation270)
            {
                wcsPt = new Point3D(blockPos.X + scaled.Y, blockPos.Y - scaled.X, scaled.Z);
            }
            else if (rotation == Rotation.Rotation180)
            {
                wcsPt = new Point3D(blockPos.X - scaled.X, blockPos.Y - scaled.Y, scaled.Z);
            }
            return wcsPt;
        }

        /// <summary>
        /// 生成FrameBlock
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="position"></param>
        /// <param name="frame"></param>
        /// <param name="rotation"></param>
        /// <param name="frameRect"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        private FrameBlock GenerateFrameBlock(BlockReference blockRef, Point3D position, Frame frame, Rotation rotation, Rectangle frameRect, Transaction trans)
        {
            // Builds the FrameBlock. Its size comes from the block's extents unless an unmarked
            // polyline in the definition overrides it, its ID is the block's handle value, and its
            // name and number are read from the windows the Frame derives from frameRect.
            Extents3d ext;
            try
            {
                //GeometricExtents有一定概率会报错：System.Runtime.InteropServices.COMException (0x8001010A): (消息来自 HRESULT 的异常：0x8001010A (RPC_E_SERVERCALL_RETRYLATER))
                //原因是CAD的内部处理处于忙碌状态导致
                ext = blockRef.GeometricExtents;
            }
            catch
            {
                ext = blockRef.GeometryExtentsBestFit();
            }
            // Absolute differences keep width and height non-negative. These world-space extents
            // serve only when the definition holds no unmarked polyline.
            var width = Math.Abs(ext.MaxPoint.X - ext.MinPoint.X);
            var height = Math.Abs(ext.MaxPoint.Y - ext.MinPoint.Y);

            using (var btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                foreach (var objId in btr)
                {
                    using (var pl = trans.GetObject(objId, OpenMode.ForRead) as Polyline)
                    {
                        if (pl != null)
                        {
                            // Marked title and number outlines are skipped. Every other polyline
                            // overwrites width and height, so the last unmarked one in definition
                            // order decides the size.
                            if (!IsOutlineRect(pl, trans))
                            {
                                continue;
                            }

                            var min = pl.GetPoint3dAt(0);
                            var max = pl.GetPoint3dAt(2);

                            width = Math.Abs(min.X - max.X);
                            height = Math.Abs(min.Y - max.Y);
                        }
                    }
                }
            }

            // The larger side is passed first and the smaller second, whatever the orientation;
            // width 297 with height 420 passes as 420 and 297. The handle value is the long id
            // that FocusOnObject, SetFrameExData and GetFrameExData later take.
            var frameBlock = new FrameBlock(position, Math.Max(width, height), Math.Min(height, width), rotation, blockRef.ObjectId.Handle.Value)
            {
                Frame = frame
            };

            // Title and number are read only when the frame defines relative rectangles for them;
            // otherwise Name and Number keep their initial values. Each area is searched by
            // crossing window, and the texts found are joined top to bottom.
            if (frame.RelTitleRect != null)
            {
                var titleRect = frame.GetTitleRect(frameRect, rotation);
                var selectedTxts = SelectTextsInView(titleRect.LeftBottom, titleRect.RightTop);
                frameBlock.Name = JoinTextsTopDown(selectedTxts);
            }
            if (frame.RelNumberRect != null)
            {
                var numberRect = frame.GetNumberRect(frameRect, rotation);
                var selectedTxts = SelectTextsInView(numberRect.LeftBottom, numberRect.RightTop);
                frameBlock.Number = JoinTextsTopDown(selectedTxts);
            }
            return frameBlock;
        }

        /// <summary>
        /// A polyline counts as the frame outline unless its extension dictionary carries the title
        /// or number marker. A polyline with no extension dictionary, or with one lacking both
        /// markers, counts as outline.
        /// </summary>
        private bool IsOutlineRect(Polyline polyline, Transaction trans)
        {
            if (polyline.ExtensionDictionary.IsNull)
            {
                return true;
            }

            using (var dbDict = trans.GetObject(polyline.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
            {
                if (dbDict.Contains(CommonParameters.TITLE_RECT_MARKER) || dbDict.Contains(CommonParameters.NUMBER_RECT_MARKER))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// 如果选中多个文本，则从上到下返回文本
        /// </summary>
        /// <param name="texts"></param>
        /// <returns></returns>
        private string JoinTextsTopDown(IEnumerable<TextData> texts)
        {
            // Texts are concatenated by falling Y with no separator. Example: "B" at Y 10 and "A"
            // at Y 20 give "AB". OrderByDescending is stable, so texts on the same Y keep
            // selection order; an empty input gives an empty string.
            var text = string.Empty;
            foreach (var t in texts.OrderByDescending(t => t.Position.Y))
            {
                text += t.Text;
            }
            return text;
        }
        /// <summary>
        /// 从图幅块的扩展字典中，查找相应的图幅
        /// </summary>
        /// <param name="frameMarker"></param>
        /// <param name="frameCollection"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        private Frame FindFrame(ObjectId frameMarker, FrameCollection frameCollection, Transaction tr)
        {
            // frameMarker is the id stored under the frame marker key; if it is not an Xrecord or
            // has no data, null results. Each Text value is compared with every Frame ID by exact
            // string equality, and the first value that names a frame decides.
            using (var xRec = tr.GetObject(frameMarker, OpenMode.ForRead) as Xrecord)
            {
                if (xRec != null && xRec.Data != null)
                {
                    var prEnu = xRec.Data.GetEnumerator();
                    while (prEnu.MoveNext())
                    {
                        TypedValue value = prEnu.Current;
                        if (value.TypeCode == (int)DxfCode.Text)
                        {
                            //遍历查找图幅配置信息
                            var frame = frameCollection.FirstOrDefault(f => f.ID == (string)value.Value);
                            if (frame != null)
                            {
                                return frame;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 在块定义中，查找图幅内的文本
        /// </summary>
        /// <param name="leftBottom"></param>
        /// <param name="rightTop"></param>
        /// <param name="blockRef"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, Transaction trans)
        {
            // Looks one level deep into a block definition. Attribute definitions, DBText and
            // MText are mapped into world coordinates with the reference's position, quarter-turn
            // rotation and scale factors, then tested against the window; nested block references
            // and other entities are skipped.
            var res = new List<TextData>();
            //以块基点为原点
            var blkPos = blockRef.Position;
            var rotation = ComputeRotation(blockRef);
            using (var btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                foreach (var objId in btr)
                {
                    using (var dbobj = trans.GetObject(objId, OpenMode.ForRead))
                    {
                        Extents3d? ext = null;
                        var text = string.Empty;
                        Point3d position;

                        // AttributeDefinition derives from DBText, so it must be tested first;
                        // otherwise attribute definitions would be read as plain text with their
                        // default value instead of the reference's attribute value.
                        if (dbobj is AttributeDefinition)
                        {
                            position = (dbobj as AttributeDefinition).Position;
                            string attrStr;
                            // An attribute definition with no matching reference attribute is
                            // skipped. Attributes leave ext null, so only their definition
                            // position is tested.
                            if (FindAttributeText(dbobj as AttributeDefinition, blockRef.AttributeCollection, trans, out attrStr))
                            {
                                text = attrStr;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (dbobj is DBText)
                        {
                            text = (dbobj as DBText).TextString;
                            ext = (dbobj as DBText).TryGetExtent();
                            position = (dbobj as DBText).Position;
                        }
                        else if (dbobj is MText)
                        {
                            text = (dbobj as MText).GetText();
                            ext = (dbobj as MText).TryGetExtent();
                            position = (dbobj as MText).Location;
                        }
                        else
                        {
                            continue;
                        }

                        //转换到世界坐标，与窗口坐标进行比较
                        //使用attribute的坐标进行比较，范围比较大

                        if (ext.HasValue)
                        {
                            // Both extent corners are mapped separately. Example: rotation 180,
                            // scale 1, block at (100,100): local extents (2,3)-(10,5) map to
                            // (98,97) and (90,95), which are reordered into (90,95)-(98,97).
                            var p1 = GetWCSFromLocal(ext.Value.MinPoint.ToNBPoint(), blkPos.ToNBPoint(), rotation, blockRef.ScaleFactors).ToACPoint();
                            var p2 = GetWCSFromLocal(ext.Value.MaxPoint.ToNBPoint(), blkPos.ToNBPoint(), rotation, blockRef.ScaleFactors).ToACPoint();

                            //坐标可能是左下，右上；也可能是左上，右下，根据原点位置
                            var ext2 = new Extents3d(
                                new Point3d(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), 0),
                                new Point3d(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), 0));

                            if (InWindow(ext2, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1.0))
                            {
                                res.Add(new TextData()
                                {
                                    Text = text,
                                    Position = GeometryConverter.LocalToWCS(position.ToNBPoint(), blkPos.ToNBPoint()),
                                });
                            }
                        }
                        else
                        {
                            // Without extents, the local insertion point is mapped the same way
                            // and tested with tolerance 1.
                            var pos = GetWCSFromLocal(position.ToNBPoint(), blkPos.ToNBPoint(), rotation, blockRef.ScaleFactors).ToACPoint();
                            if (InWindow(pos, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                            {
                                res.Add(new TextData()
                                {
                                    Text = text,
                                    Position = GeometryConverter.LocalToWCS(position.ToNBPoint(), blkPos.ToNBPoint())
                                });
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// 把实体转换为扩展的范围
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private Extents3d? TryGetExtent(Entity entity)
        {
            // Any exception from GeometricExtents, which AutoCAD raises for entities whose extents
            // can't be computed, becomes null; callers then fall back to the insertion point.
            try
            {
                return entity.GeometricExtents;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 扩展范围是否在一个窗口坐标中
        /// </summary>
        /// <param name="extents"></param>
        /// <param name="leftBottom"></param>
        /// <param name="rightTop"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private bool InWindow(Extents3d extents, Point3d leftBottom, Point3d rightTop, double tolerance = 1)
        {
            // Tests overlap, not containment: the extents fail only when they lie wholly left of,
            // right of, below or above the window, and touching edges count. Example: X 5..15
            // against window X 10..20 passes, since 5 is not greater than 20 and 15 is not less
            // than 10.
            if (extents.MinPoint.X > rightTop.X) return false;
            if (extents.MaxPoint.X < leftBottom.X) return false;
            if (extents.MinPoint.Y > rightTop.Y) return false;
            if (extents.MaxPoint.Y < leftBottom.Y) return false;
            return true;
        }
        /// <summary>
        /// 点是否在在一个窗口坐标中
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="leftBottom"></param>
        /// <param name="rightTop"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private bool InWindow(Point3d pos, Point3d leftBottom, Point3d rightTop, double tolerance = 1)
        {
            // Each coordinate is compared with both window edges through UtilityHelper using the
            // given tolerance, so the corners must be ordered left-bottom then right-top.
            return UtilityHelper.DoubleLargerEqual(pos.X, leftBottom.X, tolerance)
                && UtilityHelper.DoubleLessEqual(pos.X, rightTop.X, tolerance)
                && UtilityHelper.DoubleLargerEqual(pos.Y, leftBottom.Y, tolerance)
                && UtilityHelper.DoubleLessEqual(pos.Y, rightTop.Y, tolerance);
        }
        #endregion
    }
}
