/*
 * Places frames and picks rectangular windows interactively. DragRectangle lets the user drag a
 * rectangle of given size through RectJigger. On OK it builds a new block definition in one
 * transaction, holding a closed width×height outline and a "name 1:scale" label, and inserts it
 * into the current space on the frame layer, rotated in quarter turns. The inserted reference is
 * tagged with an Xrecord holding the frame ID. SelectWindow takes a start point, drags a
 * WindowJigger and returns its normalised bounds. Both read the jig's rectangle polyline before
 * disposing it.
 */
using System;
using System.Linq;
using RALRITIA.UI.Interface;
using Autodesk.AutoCAD.ApplicationServices;
using DormeLix.Presenter.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using RALRITIA.UI.Entity;
using Autodesk.AutoCAD.Geometry;
using NB.Common;

namespace DormeLix.Operation
{
    public class Jigger : IJigger
    {
        /// <summary>
        /// Shared by the frame layer, the outline and the label so they all draw in the same
        /// colour.
        /// </summary>
        System.Drawing.Color _frameColor = DwgHelper.FrameColor;
        public JiggerStatus DragRectangle(Point3D startPt, double width, double height, Rotation rotation,  double scale, Frame frame, out Rectangle rect)
        {
            rect = null;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            Autodesk.AutoCAD.Geometry.Point3d location = new Autodesk.AutoCAD.Geometry.Point3d(startPt.X, startPt.Y, startPt.Z);
            double rectWidth = width;
            double rectHeight = height;
            // Example: width 420 and height 297 with Rotation90 drag a 297-wide by 420-tall
            // rectangle. The block geometry itself stays width×height, and the reference's
            // rotation turns it to match.
            if (rotation == Rotation.Rotation90 || rotation == Rotation.Rotation270)
            {
                rectWidth = height;
                rectHeight = width;
            }
            RectJigger rectJigger = new RectJigger(location, rectWidth, rectHeight);
            PromptResult res = ed.Drag(rectJigger);
            try
            {
                if (res.Status == PromptStatus.OK)
                {
                    string layoutName = DwgHelper.InModelSpace() ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace;
                    using (Transaction tran = db.TransactionManager.StartTransaction())
                    {
                        using (var blockTable = tran.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable)
                        {
                            using (var record = tran.GetObject(blockTable[layoutName], OpenMode.ForWrite) as BlockTableRecord)
                            {
                                var layerID = GetLayerID(db.LayerTableId, tran);
                                // Must run before the dispose on the next line, because
                                // ComputeBlockPosition and ToNBRect read rectJigger.Rect.
                                AppendMyFrame(blockTable, record, layerID, rectJigger.Rect, frame, width, height, rotation, scale, tran, out rect);
                                rectJigger.Rect?.Dispose();
                                // Without Commit, disposing the transaction discards the new
                                // definition, layer and reference.
                                tran.Commit();
                            }
                        }
                        return JiggerStatus.Finish;
                    }
                }
                else if(res.Status==PromptStatus.Cancel)
                {
                    return JiggerStatus.Cancel;
                }
                // Any drag status other than OK or Cancel is logged and reported as Error.
                Logger.Default.ErrorFormat("Jigger status: {0}", res.Status);
                return JiggerStatus.Error;
               
            }
            finally
            {
                // Runs on the cancel and error paths too, so the jig's rectangle is always
                // disposed and the screen redrawn.
                rectJigger.Rect?.Dispose();
                ed.UpdateScreen();
            }
        }

        public bool SelectWindow(out Rectangle rect)
        {
            rect = null;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            // Prompts for the start point; aborting leaves rect null and returns false.
            var res = ed.GetPoint("\n起始点");
            if(res.Status!=PromptStatus.OK)
            {
                return false;
            }
            Autodesk.AutoCAD.Geometry.Point3d pt = res.Value;
            // The window starts with zero width and height at the picked point and grows as the
            // user drags.
            WindowJigger winJigger = new WindowJigger(new Autodesk.AutoCAD.Geometry.Point3d(pt.X, pt.Y, pt.Z), 0, 0);
            PromptResult dragRes = ed.Drag(winJigger);
            if(dragRes.Status!=PromptStatus.OK)
            {
                winJigger.Rect?.Dispose();
                return false;
            }
            // Converted before disposing, because ToNBRect reads the jig's polyline vertices.
            rect= ToNBRect(winJigger.Rect);
            winJigger.Rect?.Dispose();
            return true;
        }

        /// <summary>
        /// The definition is added to the block table and the transaction before the reference
        /// points at it. The reference is appended to the space before AddFrameMarker, since an
        /// extension dictionary needs a database-resident owner. The outline vertices are
        /// (0,0),(0,h),(w,h),(w,0) in block coordinates, so vertex 1 is the top-left corner that
        /// CreateFrameText uses.
        /// </summary>
        void AppendMyFrame(BlockTable blockTable, BlockTableRecord btr, ObjectId layerID, Entity rectEntity, Frame frame, double width, double height, Rotation rotation, double scale, Transaction tr, out Rectangle rect)
        {
            BlockTableRecord recFrame = new BlockTableRecord();
            ObjectId idFrame = blockTable.Add(recFrame);
            tr.AddNewlyCreatedDBObject(recFrame, true);
            Autodesk.AutoCAD.Geometry.Point3d position = ComputeBlockPosition(rectEntity, rotation);
            BlockReference brFrameRef = new BlockReference(position, idFrame);
            brFrameRef.LayerId = layerID;
            // The enum's integer value counts quarter turns; value 1 gives π/2 radians.
            brFrameRef.Rotation = (int)rotation * Math.PI / 2;
            btr.AppendEntity(brFrameRef);
            tr.AddNewlyCreatedDBObject(brFrameRef, true);
            Polyline poly = new Polyline();
            poly.Closed = true;
            poly.AddVertexAt(0, new Autodesk.AutoCAD.Geometry.Point2d(0, 0), 0, 0, 0);
            poly.AddVertexAt(1, new Autodesk.AutoCAD.Geometry.Point2d(0, height), 0, 0, 0);
            poly.AddVertexAt(2, new Autodesk.AutoCAD.Geometry.Point2d(width, height), 0, 0, 0);
            poly.AddVertexAt(3, new Autodesk.AutoCAD.Geometry.Point2d(width, 0), 0, 0, 0);
            poly.Color = Autodesk.AutoCAD.Colors.Color.FromColor(_frameColor);
            recFrame.AppendEntity(poly);
            tr.AddNewlyCreatedDBObject(poly, true);
            // The marker is attached to the inserted reference, not to the block definition.
            AddFrameMarker(frame.ID, brFrameRef, tr);
            DBText frameText = CreateFrameText(poly, frame,scale);
            recFrame.AppendEntity(frameText);
            tr.AddNewlyCreatedDBObject(frameText, true);
            rect = ToNBRect(rectEntity);
        }

        /// <summary>
        /// The rotation's integer value is used as a vertex index of the jig polyline, so each
        /// rotation anchors the block at a different corner; which corner depends on the vertex
        /// order RectJigger builds.
        /// </summary>
        Autodesk.AutoCAD.Geometry.Point3d ComputeBlockPosition(Entity rectEntity, Rotation rotation)
        {
            return (rectEntity as Polyline).GetPoint3dAt((int)rotation);
        }

        ObjectId GetLayerID(ObjectId layerTableID,Transaction tr)
        {
            // Opened for write so the layer can be added; an existing frame layer is returned
            // unchanged.
            using (var layTable = tr.GetObject(layerTableID, OpenMode.ForWrite) as LayerTable)
            {
                if (layTable.Has(DwgHelper.FRAME_LAYER_NAME))
                {
                    return layTable[DwgHelper.FRAME_LAYER_NAME];
                }
                else
                {
                    // A newly created frame layer uses the frame colour and is set non-plottable.
                    LayerTableRecord layRec = new LayerTableRecord();
                    layRec.Name = DwgHelper.FRAME_LAYER_NAME;
                    layRec.Color = Autodesk.AutoCAD.Colors.Color.FromColor(this._frameColor);
                    layRec.IsPlottable = false;
                    layTable.Add(layRec);
                    tr.AddNewlyCreatedDBObject(layRec, true);
                    return layRec.Id;
                }
            }
        }

        /// <summary>
        /// Example: frame name "A1" and scale 100 give "A1 1:100" with height 3000, placed 2000
        /// above the outline's top-left vertex in block coordinates.
        /// </summary>
        private DBText CreateFrameText(Polyline framePoly, Frame frame, double scale)
        {
            DBText text = new DBText()
            {
                TextString = string.Format("{0} 1:{1}", frame.Name,scale),
                Height = 30*scale,
            };
            text.Color = Autodesk.AutoCAD.Colors.Color.FromColor(_frameColor);
            Autodesk.AutoCAD.Geometry.Point3d leftTop = framePoly.GetPoint3dAt(1);
            text.Position = new Autodesk.AutoCAD.Geometry.Point3d(leftTop.X, leftTop.Y + 20*scale, leftTop.Z);
            return text;
        }

        /// <summary>
        /// Stores the frame ID as a single text value in an Xrecord under
        /// CommonParameters.FRAME_MARKER; assigning by key replaces any earlier entry with that
        /// key.
        /// </summary>
        void AddFrameMarker(string frameID, Entity entity, Transaction tr)
        {
            entity.CreateExtensionDictionary();
            using (var dict = tr.GetObject(entity.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
            {
                Xrecord xrec = new Xrecord();
                ResultBuffer rb = new ResultBuffer();
                rb.Add(new TypedValue((int)DxfCode.Text, frameID));
                xrec.Data = rb;
                dict[CommonParameters.FRAME_MARKER] = xrec;
                tr.AddNewlyCreatedDBObject(xrec, true);
            }
        }

        /// <summary>
        /// Vertices 0 and 2 are treated as opposite corners, and min/max normalises them whatever
        /// the drag direction. Z is set to 0. Example: (10,50) and (-20,5) give LeftBottom (-20,5)
        /// and RightTop (10,50).
        /// </summary>
        Rectangle ToNBRect(Entity rect)
        {
            Polyline polyLine = rect as Polyline;
            Autodesk.AutoCAD.Geometry.Point3d leftBottom = polyLine.GetPoint3dAt(0);
            Autodesk.AutoCAD.Geometry.Point3d rightTop = polyLine.GetPoint3dAt(2);
            return new Rectangle()
            {
                LeftBottom = new Point3D(Math.Min(leftBottom.X,rightTop.X), Math.Min(leftBottom.Y, rightTop.Y), 0),
                RightTop = new Point3D(Math.Max(leftBottom.X, rightTop.X), Math.Max(leftBottom.Y, rightTop.Y), 0)
            };
        }
    }
}
