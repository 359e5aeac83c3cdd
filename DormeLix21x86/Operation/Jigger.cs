/*
 * Lets the user drag a frame rectangle in AutoCAD and, once it is accepted, builds a frame block
 * from it. The frame block is a new uniquely named block definition holding a closed polyline and
 * a title text, inserted as a rotated block reference on a non-plotting layer, with the frame ID
 * and scale stored in the reference's extension dictionary. DragRectangle runs a RectJigger, whose
 * fixed-size rectangle follows the cursor, then opens the block table, target space and layer in
 * one transaction and hands off to AppendMyFrame. SelectWindow instead takes a start point and
 * runs a WindowJigger, whose rectangle stretches from that point to the cursor, and only reports
 * the bounds. Both report an axis-aligned rectangle taken from polyline corners 0 and 2, or from
 * the preview's extents when it is not a polyline.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

using RALRITIA.Common;
using DormeLix.Presenter.Geometry;
using RALRITIA.UI.Entity;

namespace DormeLix.Operation
{
	public class Jigger : RALRITIA.UI.Interface.IJigger
	{
		/// <summary>
		/// Block references go on this layer; GetLayerID creates it as non-plottable only when it
		/// does not exist yet.
		/// </summary>
		private const string LAYER_NAME = "nb-plugin";
		/// <summary>
		/// Keys of the two Xrecords that AddFrameMarker writes into the block reference's extension
		/// dictionary.
		/// </summary>
		private const string FRAME_MARKER = "NB_FRAME";
		private const string FRAME_SCALE_MARKER = "NB_FRAME_SCALE";

		/// <summary>
		/// Static and shared by all instances: each construction re-reads it, so a newly created
		/// layer gets the colour read at the latest construction.
		/// </summary>
		private static System.Drawing.Color _frameColor = DwgHelper.FrameColor;

		public Jigger()
		{
			_frameColor = DwgHelper.FrameColor;
		}

		/// <summary>
		/// 绘三键矩形框
		/// </summary>
		/// <param name="startPt">起始点</param>
		/// <param name="width">宽(x)</param>
		/// <param name="height">高(y)</param>
		/// <param name="rotation">旋转</param>
		/// <param name="scale">图幅比例</param>
		/// <param name="frame">图幅信息</param>
		/// <param name="rect">实际区域</param>
		public RALRITIA.UI.Interface.JiggerStatus DragRectangle(Point3D startPt, double width, double height, RALRITIA.UI.Entity.Rotation rotation, double scale, Frame frame, out Presenter.Geometry.Rectangle rect)
		{
			// The out value must be set on every path; it stays null on cancel or error.
			rect = null;

			Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor edt = doc.Editor;
			Database db = HostApplicationServices.WorkingDatabase;

			Point3d start = new Point3d(startPt.X, startPt.Y, startPt.Z);
			double w = width;
			double h = height;

			//旋转
			if (rotation == RALRITIA.UI.Entity.Rotation.Rotation90 || rotation == RALRITIA.UI.Entity.Rotation.Rotation270)
			{
				// For quarter-turn rotations the preview footprint is swapped, e.g. width 420 and
				// height 297 at a 90° rotation preview as 297 wide by 420 high; AppendMyFrame
				// still receives the unswapped size because the block reference applies the
				// rotation.
				w = height;
				h = width;
			} 

			RectJigger rectJigger = new RectJigger(start, w, h);
			// Drag blocks until the user accepts or cancels the jig.
			PromptResult ret = edt.Drag(rectJigger);
			try
			{
				// Check the prompt result status
				if (ret.Status == PromptStatus.OK)
				{
				    string recordName = DwgHelper.InModelSpace() ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace;

				    using (Transaction tr = db.TransactionManager.StartTransaction())
					{
						// Opened for write because AppendMyFrame adds a new block definition to
						// this table.
						using (BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite))//块表
						{
							using (BlockTableRecord record = (BlockTableRecord)tr.GetObject(bt[recordName], OpenMode.ForWrite))//块表记录
							{
                                ObjectId layerID = GetLayerID(db.LayerTableId, tr);
                                using (LayerTableRecord layerRecord = tr.GetObject(layerID, OpenMode.ForWrite) as LayerTableRecord)
								{
                                    layerRecord.IsFrozen = false; //避免创建rect后图层被关闭

                                    // Extents are read before the preview entity is disposed; they
                                    // serve as fallback bounds when the preview is not a Polyline.
                                    Extents3d extent = (Extents3d)rectJigger.Rect.TryGetExtent(tr);

									//绘外框和三键
									AppendMyFrame(bt, record, layerID,
                                        rectJigger.Rect,
										new Presenter.Geometry.Rectangle()
										{
											LeftBottom = extent.MinPoint.ToNBPoint(),
											RightTop = extent.MaxPoint.ToNBPoint(),
										},
										frame,
										width,
										height,
										rotation,
										scale,
										tr,
										out rect);

                                    rectJigger.Rect?.Dispose();

									tr.Commit();
								}
							}
						}
					}

					return RALRITIA.UI.Interface.JiggerStatus.Finish;
				}
				else if (ret.Status == PromptStatus.Cancel)
				{
					return RALRITIA.UI.Interface.JiggerStatus.Cancel;
				}

				// Any status other than OK or Cancel is logged and reported as Error.
				Logger.Default.ErrorFormat("Jigger status: {0}", ret.Status);
				return RALRITIA.UI.Interface.JiggerStatus.Error;
			}
			finally
			{
                // Runs on every path, so the preview entity is also released after cancel or
                // error.
                rectJigger.Rect?.Dispose();

				// Update the display to erase the last temporary polyline
				edt.UpdateScreen();
			}
		}

        /// <summary>
        /// Returns true with rect set only when a start point is picked and the drag is accepted;
        /// otherwise rect stays null.
        /// </summary>
        public bool SelectWindow(out Presenter.Geometry.Rectangle rect)
        {
			rect = null;

			Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor edt = doc.Editor;
			Database db = HostApplicationServices.WorkingDatabase;
            
			//获取起始点
			var res = edt.GetPoint("\n起始点");
            if (res.Status != PromptStatus.OK)
            {
                return false;
            }

            // GetPoint returns UCS coordinates; transforming to WCS keeps the jig and the returned
            // bounds in world coordinates.
            Point3d start = res.Value.TransformBy(edt.CurrentUserCoordinateSystem);
            // Starts at zero size; WindowJigger.Update recomputes the size from the cursor on each
            // sample.
            WindowJigger windowJigger = new WindowJigger(new Point3d(start.X, start.Y, start.Z), 0, 0);
            PromptResult ret = edt.Drag(windowJigger);

            if (ret.Status == PromptStatus.OK)
			{
                // The transaction is never committed; it is only used to read extents and nothing
                // is written.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Extents3d extent = (Extents3d)windowJigger.Rect.TryGetExtent(tr);

                    rect = ToNBRect(tr, windowJigger.Rect, new Presenter.Geometry.Rectangle()
                    {
                        LeftBottom = extent.MinPoint.ToNBPoint(),
                        RightTop = extent.MaxPoint.ToNBPoint(),
                    });

                    windowJigger.Rect?.Dispose();
                }

                return true;
            }
            else
            {
                windowJigger.Rect?.Dispose();

                return false;
            }
        }

        /// <summary>
        /// 绘图幅
        /// </summary>
        public static void AppendMyFrame(BlockTable blockTable, BlockTableRecord btr, ObjectId layerID, Entity rectEntity, Presenter.Geometry.Rectangle bounds, Frame frame, double width, double height, RALRITIA.UI.Entity.Rotation rotation, double scale, Transaction tr, out Presenter.Geometry.Rectangle rect)
		{
			//创建块定义对象
			BlockTableRecord newBlock = new BlockTableRecord();
			// The fresh Guid makes each name distinct, so repeated calls with the same frame and
			// scale never collide in blockTable.Add; e.g. 420, 297 and scale 100 give
			// "nb-420-297-1-100-" followed by a new Guid.
			String blockName = string.Format("nb-{0}-{1}-1-{2}-{3}",
				frame.Measurement.Width,
				frame.Measurement.Height,
				scale,
				Guid.NewGuid());
			newBlock.Name = blockName;

			//将块添加到块表中
			ObjectId btrID = blockTable.Add(newBlock);
			tr.AddNewlyCreatedDBObject(newBlock, true);

			//创建块参照
            BlockReference blockRef = new BlockReference(ComputeBlockPosition(tr, rectEntity, bounds, rotation), btrID);
            blockRef.LayerId = layerID;
			// The enum's integer value counts quarter turns, e.g. a value of 1 gives π/2 radians.
			blockRef.Rotation = (int)rotation * Math.PI / 2d;

            btr.AppendEntity(blockRef);
            tr.AddNewlyCreatedDBObject(blockRef, true);

			//绘多段线
			Polyline frameRect = new Polyline();
			frameRect.Closed = true;
			// Drawn in block-local coordinates from the origin with the unrotated width and
			// height; vertex 1, the top-left corner, anchors the title text.
			frameRect.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
			frameRect.AddVertexAt(1, new Point2d(0, height), 0, 0, 0);
			frameRect.AddVertexAt(2, new Point2d(width, height), 0, 0, 0);
			frameRect.AddVertexAt(3, new Point2d(width, 0), 0, 0, 0);
			frameRect.Color = Color.FromColor(DwgHelper.FrameColor);

			newBlock.AppendEntity(frameRect);
			tr.AddNewlyCreatedDBObject(frameRect, true);

            //添加名称和比例
            DBText frameText = CreateFrameText(frameRect, frame, scale);
            newBlock.AppendEntity(frameText);
            tr.AddNewlyCreatedDBObject(frameText, true);

			//写入图幅参数
            AddFrameMarker(frame.ID, scale, blockRef, tr);

            // The returned bounds come from the preview in world coordinates, not from the block's
            // contents.
            rect = ToNBRect(tr, rectEntity, bounds);
        }

        private static Point3d ComputeBlockPosition(Transaction tr, Entity rectEntity, Presenter.Geometry.Rectangle bounds, RALRITIA.UI.Entity.Rotation rotation)
        {
            //优先使用Polyline，否则从设置中猜
            Polyline polyline = rectEntity as Polyline;
            if (polyline != null)
            {
                // Takes the preview vertex whose index equals the rotation's integer value, so the
                // block origin lands on that corner.
                return polyline.GetPoint3dAt((int)rotation);
            }

            switch (rotation)
            {
                case RALRITIA.UI.Entity.Rotation.Rotation0:
                    //左下角
                    return bounds.LeftBottom.ToACPoint();
                case RALRITIA.UI.Entity.Rotation.Rotation90:
                    //右下角
                    return new Point3d(bounds.RightTop.X, bounds.LeftBottom.Y, 0);
                case RALRITIA.UI.Entity.Rotation.Rotation180:
                    //右上角
                    return bounds.RightTop.ToACPoint();
                case RALRITIA.UI.Entity.Rotation.Rotation270:
                    //左上角
                    return new Point3d(bounds.LeftBottom.X, bounds.RightTop.Y, 0);
                default:
                    // Unknown rotation values fall back to the unrotated left-bottom corner.
                    return bounds.LeftBottom.ToACPoint();
            }
        }

        public static ObjectId GetLayerID(ObjectId layerTableID, Transaction tr)
		{
			// Opened for write up front so a missing layer can be added without upgrading the open
			// mode.
			using (LayerTable layerTable = tr.GetObject(layerTableID, OpenMode.ForWrite) as LayerTable)
			{
				//图层存在
				if (layerTable.Has(LAYER_NAME))
				{
					// An existing layer is returned as is; its colour and plot setting are not
					// changed.
					return layerTable[LAYER_NAME];
				}

				//添加新图层
				LayerTableRecord layerTableRecord = new LayerTableRecord();
				layerTableRecord.Name = LAYER_NAME;
                layerTableRecord.Color = Color.FromColor(_frameColor);
                layerTableRecord.IsPlottable = false;
				layerTable.Add(layerTableRecord);
				tr.AddNewlyCreatedDBObject(layerTableRecord, true);

				return layerTableRecord.Id;
			}
		}

        private static DBText CreateFrameText(Autodesk.AutoCAD.DatabaseServices.Polyline framePoly, Frame frame, double scale)
        {
            DBText txt = new DBText();
            // E.g. display name "A3" with scale 100 gives "A3 1:100".
            txt.TextString = String.Format("{0} 1:{1}", frame.DisplayName, scale);
            // Text height grows with the drawing scale: 30 units at 1:1, 3000 at 1:100.
            txt.Height = 30 * scale;
            txt.Color = framePoly.Color;

            try
            {
                // If no style can be obtained, a message is shown and the error logged, but the
                // text is still returned with its default style.
                txt.TextStyleId = GetTextStyle(txt.Height, scale);
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage("设置字体样式失败，图幅名称可能不会显示，请手动设置字体样式后再插入图幅");

                Logger.Default.ErrorFormat("set textstyle error:{0}", ex);
                new RALRITIA.UI.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }

            var point = framePoly.GetPoint3dAt(1);
            // Placed 20 × scale above the top-left frame corner, e.g. 2000 units above it at scale
            // 100.
            txt.Position = new Point3d(point.X, point.Y + 20 * scale, point.Z);

            return txt;
        }

        /// <summary>
        /// 获取字体样式
        /// </summary>
        /// <param name="height">高度</param>
        private static ObjectId GetTextStyle(double height, double xscale)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            // The fallback search below runs only when the database has no current text style.
            ObjectId styleId = db.Textstyle;

            if (styleId == ObjectId.Null)
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    TextStyleTable ztbl = (TextStyleTable)trans.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                    // Styles are tried by name in this order, then the first non-erased record,
                    // and a new style is created only as a last resort.
                    styleId = GetIdFromSymbolTable(trans, ztbl, "宋体");
                    if (styleId == ObjectId.Null)
                        styleId = GetIdFromSymbolTable(trans, ztbl, "黑体");
                    if (styleId == ObjectId.Null)
                        styleId = GetIdFromSymbolTable(trans, ztbl, "ROMAND");
                    if (styleId == ObjectId.Null)
                        styleId = GetIdFromSymbolTable(trans, ztbl, "_ROMAND");
                    if (styleId == ObjectId.Null)
                    {
                        foreach (ObjectId id in ztbl)
                        {
                            if (id != ObjectId.Null && !id.IsErased)
                            {
                                styleId = id;  //字体样式表中的第一个
                                break;
                            }
                        }
                    }
                    if (styleId == ObjectId.Null)
                    {
                        TextStyleTableRecord ztrecord = new TextStyleTableRecord();
                        ztrecord.Name = "Romand";
                        ztrecord.FileName = "c:\\windows\\font\\roman.fon";
                        ztrecord.BigFontFileName = "c:\\windows\\font\\roman.fon";
                        // The height and scale arguments are used only when a new style record is
                        // created here.
                        ztrecord.TextSize = height;
                        ztrecord.XScale = xscale;
                        // The table was opened for read, so it is upgraded before the record is
                        // added.
                        ztbl.UpgradeOpen();
                        ztbl.Add(ztrecord);
                        trans.AddNewlyCreatedDBObject(ztrecord, true);
                        styleId = ztrecord.ObjectId;
                    }
                    // The commit is needed for a newly created style to be kept; on a plain lookup
                    // it changes nothing.
                    trans.Commit();
                }
            }
            return styleId;
        }

        private static ObjectId GetIdFromSymbolTable(Transaction trans, SymbolTable st, string key)
        {
            // When Has is false no scan happens and Null is returned.
            if (st.Has(key))
            {
                ObjectId objId = st[key];
                // If the indexed record is erased, the loop looks for a live record with the same
                // name, compared case-insensitively.
                if (!objId.IsErased)
                    return objId;
                //key 已被删除: 遍历查找同名记录
                foreach (ObjectId id in st)
                {
                    if (!id.IsErased)
                    {
                        SymbolTableRecord str = trans.GetObject(id, OpenMode.ForRead) as SymbolTableRecord;
                        if (str.Name != null)
                        {
                            if (str.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                            {
                                return id;
                            }
                        }
                    }
                }
            }
            return ObjectId.Null;
        }

		/// <summary>
		/// 添加图幅参数: 只写入ID和比例尺
		/// </summary>
		private static void AddFrameMarker(string frameID, double scale, Entity entity, Transaction tr)
		{
			entity.CreateExtensionDictionary();
			using(DBDictionary extensionDictionary = tr.GetObject(entity.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
			{
				Xrecord record = new Xrecord();
				ResultBuffer data = new ResultBuffer();
				// Both values are stored as DxfCode.Text strings, so a reader must parse the scale
				// back into a number.
				data.Add(new TypedValue((int)DxfCode.Text, frameID.ToString()));
				record.Data = data;

				// Assigning by key replaces any existing entry under the same key.
				extensionDictionary[FRAME_MARKER] = record;
				tr.AddNewlyCreatedDBObject(record, true);

				record = new Xrecord();
				data = new ResultBuffer();
				data.Add(new TypedValue((int)DxfCode.Text, scale.ToString()));
				record.Data = data;

				extensionDictionary[FRAME_SCALE_MARKER] = record;
				tr.AddNewlyCreatedDBObject(record, true);
			}
		}

        private static Presenter.Geometry.Rectangle ToNBRect(Transaction tr, Entity rect, Presenter.Geometry.Rectangle bounds)
        {
            Polyline polyline = rect as Polyline;
            if (polyline != null)
            {
                // Vertices 0 and 2 are opposite corners; min and max normalise them, e.g.
                // (100,200) and (40,50) give LeftBottom (40,50) and RightTop (100,200), always
                // with Z = 0.
                Point3d leftb = polyline.GetPoint3dAt(0);
                Point3d rightt = polyline.GetPoint3dAt(2);

                return new DormeLix.Presenter.Geometry.Rectangle()
                {
                    LeftBottom = new Presenter.Geometry.Point3D(Math.Min(leftb.X, rightt.X), Math.Min(leftb.Y, rightt.Y), 0),
                    RightTop = new Presenter.Geometry.Point3D(Math.Max(leftb.X, rightt.X), Math.Max(leftb.Y, rightt.Y), 0),
                };
            }

            // A non-polyline entity returns the caller's extents-based bounds unchanged.
            return bounds;
        }
	}

    /// <summary>
    /// Previews a polyline of fixed width and height whose anchor corner follows the cursor; the
    /// jig's Entity is the preview returned through Rect.
    /// </summary>
    class RectJigger : EntityJig
    {
        /// <summary>
        /// The last sampled cursor point, starting at the origin.
        /// </summary>
        protected Point3d _mousePos = new Point3d();
        public Autodesk.AutoCAD.DatabaseServices.Entity Rect
        {
            get { return Entity; }
        }

        /// <summary>
        /// RectJigger itself never reads _initPos; WindowJigger uses it as the fixed corner.
        /// </summary>
        protected Point3d _initPos;
        protected double _width;
        protected double _height;

        public RectJigger(Point3d leftBottom, double width, double height)
            : base(DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            _initPos = leftBottom;
            _width = width;
            _height = height;
        }

        protected override bool Update()
        {
            DwgHelper.GenerateRectangle(_mousePos, _width, _height, Entity as Polyline);

            return true;
        }

        // 采样函数,用于用户交互
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jo = new JigPromptPointOptions("\n");
            // Using vertex 0 as the base point draws a rubber band from the rectangle's current
            // anchor.
            jo.BasePoint = (Entity as Polyline).GetPoint3dAt(0);
            jo.UseBasePoint = true;
            jo.UserInputControls = UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.GovernedByUCSDetect
                | UserInputControls.AnyBlankTerminatesInput | UserInputControls.InitialBlankTerminatesInput | UserInputControls.InitialValueAccepted;

            PromptPointResult result = prompts.AcquirePoint(jo);
			// Only Cancel stops the jig here; other statuses fall through to the position check.
			if (result.Status == PromptStatus.Cancel)
			{
				return SamplerStatus.Cancel;
			}

            // Returning NoChange skips Update and the redraw while the cursor has not moved.
            if (result.Value.Equals(_mousePos))
            {
                return SamplerStatus.NoChange;
            }

            _mousePos = result.Value;

            return SamplerStatus.OK;
        }
    }

    /// <summary>
    /// Keeps the start corner fixed and sizes the rectangle from the cursor instead of moving it.
    /// </summary>
    class WindowJigger : RectJigger
    {
        public WindowJigger(Point3d leftBottom, double width, double height)
            : base(leftBottom, width, height)
        {

        }

        protected override bool Update()
        {
            // The size may be negative, e.g. start (10,10) and cursor (4,30) give width -6 and
            // height 20; ToNBRect normalises the corners afterwards.
            _width = _mousePos.X - _initPos.X;
            _height = _mousePos.Y - _initPos.Y;
            DwgHelper.GenerateRectangle(_initPos, _width, _height, Entity as Polyline);

            return true;
        }
    }
}
