/*
 * Provides AutoCAD helpers: a frame colour that contrasts with the current drawing background,
 * rectangle polyline construction, and detection of a rectangular frame inside a block reference.
 * ComputeExtent reads the block definition's entities through the caller's transaction. It maps
 * each local point to world coordinates with GetWCSFromLocal, using the reference's position,
 * quarter-turn rotation and scale. It then keeps the largest rectangle found, either as a polyline
 * or as four axis-aligned lines. The background test reads the model or layout colour depending on
 * the active document's TileMode, so its result depends on which space is current.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using Colors = Autodesk.AutoCAD.Colors;
using Drawing = System.Drawing;
using PresenterGeo = DormeLix.Presenter.Geometry;
using AcGeo = Autodesk.AutoCAD.Geometry;
using AcInterop = Autodesk.AutoCAD.Interop;

namespace DormeLix.Operation
{
    using NB.Common;
    using RALRITIA.UI.Analytics;

    using RALRITIA.UI.Entity;
    using DormeLix.Presenter.Geometry;

    /// <summary>
    /// General AutoCad functions.
    /// </summary>
    public static class DwgHelper
    {
        /// <summary>
        /// Frame layer name.
        /// </summary>
        public const string FRAME_LAYER_NAME = "nb-plugin";

        /// <summary>
        /// Frame color.
        /// </summary>
        public static Drawing.Color FrameColor
        {
            // White is returned on a dark background and black otherwise. If the background check
            // fails, it reports false and black is used.
            get
            {
                if (IsBackgroundNearBlack())
                {
                    return Drawing.Color.FromArgb(255, 255, 255);
                }
                else
                {
                    return Drawing.Color.FromArgb(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// 是否在模型空间
        /// true 在模型空间
        /// </summary>
        /// <returns></returns>
        public static bool InModelSpace()
        {
            // TileMode is true when the Model tab is current and false when a paper-space layout
            // is active.
            return AcadApp.DocumentManager.MdiActiveDocument.Database.TileMode;//if TileMode is true,so it in modelspace
        }

        /// <summary>
        /// Check if the AutoCAD background is near black.
        /// </summary>
        /// <returns></returns>
        public static bool IsBackgroundNearBlack()
        {
            try
            {
                // The preferences object comes from the COM interop API. Any failure while reading
                // it is logged and reported, and the method falls through to false.
                var acPref = (AcInterop.AcadPreferences)AcadApp.Preferences;
                uint color = 0;
                if (InModelSpace())
                {
                    color = acPref.Display.GraphicsWinModelBackgrndColor;
                }
                else
                {
                    color = acPref.Display.GraphicsWinLayoutBackgrndColor;
                }

                // The colour value is split into three base-256 digits, highest first. Example:
                // 0x204080 gives red 32, green 64 and blue 128. Blue is not below 128, so the
                // background is not near black.
                uint red = color / 256 / 256;
                uint green = (color - red * 256 * 256) / 256;
                uint blue = color - red * 256 * 256 - green * 256;
                const uint THRESHOLD = 128;
                // Every channel must be below 128; a single bright channel is enough to return
                // false.
                return (blue < THRESHOLD) && (green < THRESHOLD) && (red < THRESHOLD);
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }

            return false;
        }

        #region Generate

        public static AcDb.Polyline GenerateRectangle(AcGeo.Point3d leftBottom, double xLength, double yLength, System.Drawing.Color color)
        {
            // The four placeholder vertices exist only so that the overload below can move them
            // with SetPointAt, which needs indices 0 to 3 to already exist.
            var polyline = new AcDb.Polyline(4);
            polyline.AddVertexAt(0, new AcGeo.Point2d(), 0, 0, 0);
            polyline.AddVertexAt(1, new AcGeo.Point2d(), 0, 0, 0);
            polyline.AddVertexAt(2, new AcGeo.Point2d(), 0, 0, 0);
            polyline.AddVertexAt(3, new AcGeo.Point2d(), 0, 0, 0);

            polyline.Color = Colors.Color.FromColor(color);

            GenerateRectangle(leftBottom, xLength, yLength, polyline);

            return polyline;
        }

        /// <summary>
        /// Moves vertices 0 to 3 of an existing polyline, which must already have at least four
        /// vertices; the Z of leftBottom is dropped. For positive lengths the order runs
        /// anticlockwise from leftBottom. For (10,20) with lengths 5 and 3 the points are (10,20),
        /// (15,20), (15,23), (10,23).
        /// </summary>
        public static void GenerateRectangle(AcGeo.Point3d leftBottom, double xLength, double yLength, AcDb.Polyline polyline)
        {
            AcGeo.Point2d leftTop = new AcGeo.Point2d(leftBottom.X, leftBottom.Y + yLength);
            AcGeo.Point2d rightBottom = new AcGeo.Point2d(leftBottom.X + xLength, leftBottom.Y);
            AcGeo.Point2d rightTop = new AcGeo.Point2d(leftBottom.X + xLength, leftBottom.Y + yLength);

            // Point 0.
            polyline.SetPointAt(0, new AcGeo.Point2d(leftBottom.X, leftBottom.Y));
            // Point 1.
            polyline.SetPointAt(1, rightBottom);
            // Point 2.
            polyline.SetPointAt(2, rightTop);
            // Point 3.
            polyline.SetPointAt(3, leftTop);

            // Closing adds the segment from vertex 3 back to vertex 0, which completes the fourth
            // side.
            polyline.Closed = true;
        }
        /// <summary>
        /// Compute the envelope for the block ref
        /// </summary>
        /// <param name="blockRef">Input block ref.</param>
        /// <param name="tran">Input transaction.</param>
        /// <returns></returns>
        public static Extents3d? ComputeExtent(AcDb.BlockReference blockRef, Transaction tran)
        {
            // largestArea starts at zero, so a candidate needs a positive area to be accepted.
            // When two candidates have equal area, the first one found is kept.
            double largestArea = 0;
            Extents3d? extent = null;

            Extents3d rectExtents = new Extents3d();
            double xLength = 0;
            double yLength = 0;
            //最终长宽需要的4条线，避免图块内创建的矩形和线不透明或者线叠加导致误判
            Line3D[] line3Ds = new Line3D[4];

            // The definition record is opened through the caller's transaction and disposed at the
            // end of the using block. Its entities carry coordinates local to the block
            // definition.
            using (BlockTableRecord record = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                //图块点坐标
                PresenterGeo.Point3D origin = GeometryConverter.ToNBPoint(blockRef.Position);
                //图块角度
                Rotation rotation = Extension.GetNBRotation(blockRef);
                //图块比例因子
                var scaleFactor = blockRef.ScaleFactors;

                // Entities are read in block-definition order. A polyline that fails the rectangle
                // test is skipped, and the polylines and lines after it are still examined.
                foreach (ObjectId id in record)
                {
                    DBObject entity = tran.GetObject(id, OpenMode.ForRead);
                    if (entity is AcDb.Polyline)
                    {
                        var pl = entity as AcDb.Polyline;
                        // Four corners need at least four vertices, so shorter polylines are
                        // ignored.
                        if (pl.NumberOfVertices >= 4)
                        {
                            bool isValid = false;
                            int indexIn = 0;
                            // possiblePoints holds the corners collected so far, and indexIn is
                            // the slot of the most recent one. Slot 0 starts as the first vertex.
                            AcGeo.Point3d[] possiblePoints = new AcGeo.Point3d[] { AcGeo.Point3d.Origin, AcGeo.Point3d.Origin, AcGeo.Point3d.Origin, AcGeo.Point3d.Origin };
                            possiblePoints[0] = pl.GetPoint3dAt(0);

                            AcGeo.Point3d point = AcGeo.Point3d.Origin;
                            for (int i = 1; i < pl.NumberOfVertices; i++)
                            {
                                point = pl.GetPoint3dAt(i);
                                // Repeat.
                                if (Math.Abs(point.X - possiblePoints[indexIn].X) < 1 && Math.Abs(point.Y - possiblePoints[indexIn].Y) < 1)
                                {
                                    // A vertex within 1 unit of the last corner on both axes
                                    // counts as a duplicate and is skipped without using a slot.
                                    continue;
                                }

                                // Same line.
                                if (Math.Abs(point.X - possiblePoints[indexIn].X) < 1 || Math.Abs(point.Y - possiblePoints[indexIn].Y) < 1)
                                {
                                    // A vertex aligned with the last corner on X or Y, within 1
                                    // unit, becomes the next corner. The slot index wraps from 3
                                    // to 0, so a closing vertex back at the start overwrites slot
                                    // 0.
                                    indexIn++;
                                    if (indexIn == possiblePoints.Length)
                                    {
                                        indexIn = 0;
                                    }
                                    possiblePoints[indexIn] = point;
                                    if (indexIn == possiblePoints.Length - 1)
                                    {
                                        // The polyline becomes a candidate once the fourth corner
                                        // fills slot 3, and it stays one through a later wrap.
                                        // Example: (0,0), (100,0), (100,50), (0,50) fill slots 0
                                        // to 3 and set the flag.
                                        isValid = true;
                                    }
                                }
                                else
                                {
                                    // Any diagonal step rejects the whole polyline, even if four
                                    // corners were already found.
                                    isValid = false;
                                    break;
                                }
                            }

                            if (!isValid)
                            {
                                continue;
                            }

                            // Slots 0 and 2 hold opposite corners, so together they span the
                            // rectangle. In the example these are (0,0) and (100,50).
                            var min = possiblePoints[0];
                            var max = possiblePoints[2];
                            PresenterGeo.Point3D minPt = GeometryConverter.ToNBPoint(min);
                            PresenterGeo.Point3D maxPt = GeometryConverter.ToNBPoint(max);

                            //计算矩形框全局坐标系中的坐标
                            PresenterGeo.Point3D point1 = GetWCSFromLocal(minPt, origin, rotation, scaleFactor);
                            PresenterGeo.Point3D point2 = GetWCSFromLocal(maxPt, origin, rotation, scaleFactor);

                            // Min and max are recomputed after the transform because rotation or a
                            // negative scale can swap which corner is lower. Z is flattened to 0.
                            rectExtents = new Extents3d(
                                new AcGeo.Point3d(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), 0),
                                new AcGeo.Point3d(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y), 0));

                            double area = (rectExtents.MaxPoint.X - rectExtents.MinPoint.X) * (rectExtents.MaxPoint.Y - rectExtents.MinPoint.Y);
                            // Only a strictly larger area replaces the current best extent.
                            if (area > largestArea)
                            {
                                largestArea = area;
                                extent = rectExtents;
                            }
                        }
                    }
                    //线段情况
                    else if (entity is AcDb.Line)
                    {
                        var line = entity as AcDb.Line;

                        // Each line is mapped to world coordinates before it is classified, so
                        // vertical and horizontal refer to the transformed result.
                        PresenterGeo.Line3D wcsLine = new PresenterGeo.Line3D
                        {
                            Start = GetWCSFromLocal(GeometryConverter.ToNBPoint(line.StartPoint), origin, rotation, scaleFactor),
                            End = GetWCSFromLocal(GeometryConverter.ToNBPoint(line.EndPoint), origin, rotation, scaleFactor)
                        };

                        // Exact equality is required here, unlike the 1-unit tolerance used for
                        // polylines. A line that is neither vertical nor horizontal is ignored.
                        if (wcsLine.Start.X == wcsLine.End.X)
                        {
                            double len = Math.Abs(wcsLine.Start.Y - wcsLine.End.Y);
                            // yLength keeps the longest vertical line seen. Later it must be at
                            // least the height of any polyline rectangle already found.
                            yLength = yLength < len ? len : yLength;//长等于最长线段的长度
                            // The first vertical line seeds slot 0 (leftmost) and slot 2
                            // (rightmost) as separate objects, so updating one slot does not
                            // change the other.
                            if (line3Ds[0] == null)
                            {
                                line3Ds[0] = new Line3D { Start = wcsLine.Start, End = wcsLine.End };
                                line3Ds[2] = new Line3D { Start = wcsLine.Start, End = wcsLine.End };
                            }
                            else
                            {
                                double len0 = Math.Abs(line3Ds[0].Start.Y - line3Ds[0].End.Y);
                                double len2 = Math.Abs(line3Ds[2].Start.Y - line3Ds[2].End.Y);
                                // Slot 0 is replaced only by a line that is at least as long and
                                // at least as far left; slot 2 works the same way to the right. A
                                // shorter line further out replaces neither.
                                if (len >= len0 && wcsLine.Start.X <= line3Ds[0].Start.X)
                                {
                                    line3Ds[0].Start = wcsLine.Start;
                                    line3Ds[0].End = wcsLine.End;
                                }
                                if (len >= len2 && wcsLine.Start.X >= line3Ds[2].Start.X)
                                {
                                    line3Ds[2].Start = wcsLine.Start;
                                    line3Ds[2].End = wcsLine.End;
                                }
                            }
                        }
                        else if (wcsLine.Start.Y == wcsLine.End.Y)
                        {
                            double len = Math.Abs(wcsLine.Start.X - wcsLine.End.X);
                            xLength = xLength < len ? len : xLength;
                            // The first horizontal line seeds slots 1 and 3. After that, slot 1
                            // takes lines at least as long and at least as high, and slot 3 takes
                            // lines at least as long and at least as low.
                            if (line3Ds[1] == null)
                            {
                                line3Ds[1] = new Line3D { Start = wcsLine.Start, End = wcsLine.End };
                                line3Ds[3] = new Line3D { Start = wcsLine.Start, End = wcsLine.End };
                            }
                            else
                            {
                                double len1 = Math.Abs(line3Ds[1].Start.X - line3Ds[1].End.X);
                                double len3 = Math.Abs(line3Ds[3].Start.X - line3Ds[3].End.X);
                                if (len >= len1 && wcsLine.Start.Y >= line3Ds[1].Start.Y)
                                {
                                    line3Ds[1].Start = wcsLine.Start;
                                    line3Ds[1].End = wcsLine.End;
                                }
                                if (len >= len3 && wcsLine.Start.Y <= line3Ds[3].Start.Y)
                                {
                                    line3Ds[3].Start = wcsLine.Start;
                                    line3Ds[3].End = wcsLine.End;
                                }
                            }
                        }
                    }
                }
            }

            // The line frame is tried only when a vertical and a horizontal line of nonzero length
            // exist, which also guarantees all four slots are set. It must also be at least as
            // wide and as tall as any polyline rectangle already found.
            if (xLength > 0 && yLength > 0 && (!extent.HasValue || (xLength >= Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X) && yLength >= Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y))))
            {
                //0左竖，1下横，2右竖，3上横
                PresenterGeo.Point3D[] points = new Point3D[8] {
                    new Point3D(line3Ds[0].Start.X, Math.Min(line3Ds[0].Start.Y, line3Ds[0].End.Y), 0),
                    new Point3D(line3Ds[0].Start.X, Math.Max(line3Ds[0].Start.Y, line3Ds[0].End.Y), 0),
                    new Point3D(Math.Min(line3Ds[1].Start.X, line3Ds[1].End.X), line3Ds[1].Start.Y, 0),
                    new Point3D(Math.Max(line3Ds[1].Start.X, line3Ds[1].End.X), line3Ds[1].Start.Y, 0),
                    new Point3D(line3Ds[2].Start.X, Math.Max(line3Ds[2].Start.Y, line3Ds[2].End.Y), 0),
                    new Point3D(line3Ds[2].Start.X, Math.Min(line3Ds[2].Start.Y, line3Ds[2].End.Y), 0),
                    new Point3D(Math.Max(line3Ds[3].Start.X, line3Ds[3].End.X), line3Ds[3].Start.Y, 0),
                    new Point3D(Math.Min(line3Ds[3].Start.X, line3Ds[3].End.X), line3Ds[3].Start.Y, 0),
                };

                // Points 0 and 1 are the bottom and top of the left line, 2 and 3 the left and
                // right ends of the highest line, 4 and 5 the top and bottom of the right line,
                // and 6 and 7 the right and left ends of the lowest line. The test requires,
                // within 1 unit, that the lines meet at the corners. Example: verticals at x 0 and
                // 100 spanning y 0 to 50, with horizontals at y 50 and 0 spanning x 0 to 100,
                // pass.
                if (points[2].X <= points[1].X + 1 && points[1].Y >= points[2].Y - 1 &&
                    points[3].X >= points[4].X - 1 && points[4].Y >= points[3].Y - 1 &&
                    points[6].X >= points[5].X - 1 && points[5].Y <= points[6].Y + 1 &&
                    points[7].X <= points[0].X + 1 && points[0].Y <= points[7].Y + 1)//数据有效性检测
                {
                    //左上和右下构成矩形框
                    rectExtents = new Extents3d(
                        new AcGeo.Point3d(points[0].X, points[7].Y, 0),
                        new AcGeo.Point3d(points[4].X, points[3].Y, 0));

                    double area = (rectExtents.MaxPoint.X - rectExtents.MinPoint.X) * (rectExtents.MaxPoint.Y - rectExtents.MinPoint.Y);
                    // As with polylines, the line frame replaces the polyline result only when its
                    // area is strictly larger.
                    if (area > largestArea)
                    {
                        largestArea = area;
                        extent = rectExtents;
                    }
                }
            }

            // null means neither a rectangular polyline nor a valid line frame was found.
            return extent;
        }

        /// <summary>
        /// Compute the WCS point from local which is belong to a BlockReference.
        /// </summary>
        /// <param name="localPt">The local point.</param>
        /// <param name="blockPos">The position of block.</param>
        /// <param name="rotation">The rotation of block.</param>
        /// <param name="scaleFactor">The scale factors of block.</param>
        /// <returns></returns>
        public static Point3D GetWCSFromLocal(Point3D localPt, Point3D blockPos, Rotation rotation, AcGeo.Scale3d scaleFactor)
        {
            // Scaling is applied in local coordinates before the rotation and offset.
            PresenterGeo.Point3D scalePt = new PresenterGeo.Point3D(localPt.X * scaleFactor.X, localPt.Y * scaleFactor.Y, localPt.Z * scaleFactor.Z);
            Point3D ret = scalePt + blockPos;

            // Only quarter turns are handled; Rotation0 or any other value gets the plain offset.
            // Example: local (10,5), scale 2, position (100,100) and Rotation90 give scaled
            // (20,10) and world (90,120).
            if (rotation == Rotation.Rotation90)
            {
                // In the rotated cases Z is the scaled local Z, with no block Z offset added.
                ret = new Point3D(blockPos.X - scalePt.Y, blockPos.Y + scalePt.X, scalePt.Z);
            }
            else if (rotation == Rotation.Rotation270)
            {
                ret = new Point3D(blockPos.X + scalePt.Y, blockPos.Y - scalePt.X, scalePt.Z);
            }
            else if (rotation == Rotation.Rotation180)
            {
                ret = new Point3D(blockPos.X - scalePt.X, blockPos.Y - scalePt.Y, scalePt.Z);
            }

            return ret;
        }
        #endregion
    }
}
