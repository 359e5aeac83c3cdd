/*
 * Drawing helpers tied to the active document: whether the current space is model space, whether
 * that space's background is near black, a frame colour chosen to contrast with it, and closed
 * rectangular polylines. Rectangles are built from a left-bottom corner and two lengths in UCS
 * terms, then moved into world coordinates with the current UCS matrix. Background detection reads
 * display preferences through COM interop; any failure is logged and treated as not near-black.
 */
using AcadPreferences = Autodesk.AutoCAD.Interop.AcadPreferences;
using System;
using System.Drawing;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using NB.Common;
using RALRITIA.UI;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace DormeLix.Operation
{
    static class DwgHelper
    {
        public const string FRAME_LAYER_NAME = "nb-plugin";

        /// <summary>
        /// Re-reads the preferences on every get, so the colour follows the current space and
        /// background: white on a near-black background, black otherwise.
        /// </summary>
        public static System.Drawing.Color FrameColor
        {
            get
            {
                if (DwgHelper.IsBackgroundNearBlack())
                {
                    return System.Drawing.Color.FromArgb(255, 255, 255);
                }

                return System.Drawing.Color.FromArgb(0, 0, 0);
            }
        }

        public static bool InModelSpace()
        {
            // TileMode is true while the model tab is current, so layouts report false.
            return Application.DocumentManager.MdiActiveDocument.Database.TileMode;
        }

        public static bool IsBackgroundNearBlack()
        {
            try
            {
                AcadPreferences preferences = (AcadPreferences)Application.Preferences;
                uint backgroundColor = 0;
                if (InModelSpace())
                {
                    backgroundColor = preferences.Display.GraphicsWinModelBackgrndColor;
                }
                else
                {
                    backgroundColor = preferences.Display.GraphicsWinLayoutBackgrndColor;
                }
                // The low byte is taken as red, the next as green and the third as blue; e.g.
                // 0x204080 gives blue 32, green 64, red 128.
                uint lBlue = backgroundColor / 256 / 256;
                uint lGreen = (backgroundColor - lBlue * 256 * 256) / 256;
                uint lRed = (backgroundColor - lBlue * 256 * 256) - lGreen * 256;

                // Every channel must be strictly below 128, so the example above is not near-black
                // because its red value is exactly 128.
                uint lThreshold = 128;
                return lRed < lThreshold && lGreen < lThreshold && lBlue < lThreshold;
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
            }

            return false;
        }

        public static Polyline GenerateRectangle(Point3d leftBottom, double xLength, double yLength, System.Drawing.Color color)
        {
            // Four placeholder vertices are added so the overload below can address indices 0 to 3
            // with SetPointAt.
            var lRet = new Polyline(4);
            lRet.AddVertexAt(0, new Autodesk.AutoCAD.Geometry.Point2d(), 0, 0, 0);
            lRet.AddVertexAt(1, new Autodesk.AutoCAD.Geometry.Point2d(), 0, 0, 0);
            lRet.AddVertexAt(2, new Autodesk.AutoCAD.Geometry.Point2d(), 0, 0, 0);
            lRet.AddVertexAt(3, new Autodesk.AutoCAD.Geometry.Point2d(), 0, 0, 0);

            lRet.Color = Autodesk.AutoCAD.Colors.Color.FromColor(color);

            GenerateRectangle(leftBottom, xLength, yLength, lRet);

            return lRet;
        }

        /// <summary>
        /// Needs a polyline with at least four vertices; writes them counterclockwise from the
        /// left-bottom corner, then closes it and applies the current UCS transform.
        /// </summary>
        public static void GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Polyline polyline)
        {
            // Negative lengths are not rejected; they just place the opposite corner left of or
            // below the start point.
            var lLeftUp = new Autodesk.AutoCAD.Geometry.Point2d(leftBottom.X, leftBottom.Y + yLength);
            var lRightBottom = new Autodesk.AutoCAD.Geometry.Point2d(leftBottom.X + xLength, leftBottom.Y);
            var lRightUp = new Autodesk.AutoCAD.Geometry.Point2d(leftBottom.X + xLength, leftBottom.Y + yLength);

            polyline.SetPointAt(0, new Autodesk.AutoCAD.Geometry.Point2d(leftBottom.X, leftBottom.Y));
            polyline.SetPointAt(1, lRightBottom);
            polyline.SetPointAt(2, lRightUp);
            polyline.SetPointAt(3, lLeftUp);

            polyline.Closed = true;

            // The corner coordinates are treated as UCS values; this transform maps them into
            // world coordinates.
            polyline.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
        }
    }
}
