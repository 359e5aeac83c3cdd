/*
 * Converts points, lines and text between AutoCAD geometry types and the plugin's Point3D, Line3D
 * and TextData types. It also moves points between block-local and world coordinates. ToLocal
 * handles offset and scale, while LocalToWCS handles offset and quarter-turn rotation; no single
 * call does both.
 */
using System;
using PresenterGeo = DormeLix.Presenter.Geometry;
using AcGeo = Autodesk.AutoCAD.Geometry;
using RALRITIA.UI.Entity;

namespace DormeLix.Operation
{
    internal static class GeometryConverter
    {
        public static PresenterGeo.Point3D ToNBPoint(this AcGeo.Point3d acPt)
        {
            return new PresenterGeo.Point3D(acPt.X, acPt.Y, acPt.Z);
        }

        public static AcGeo.Point3d ToACPoint(this PresenterGeo.Point3D nbPt)
        {
            return new AcGeo.Point3d(nbPt.X, nbPt.Y, nbPt.Z);
        }

        public static AcGeo.Point3d ToLocal(this AcGeo.Point3d pt, AcGeo.Point3d origin, AcGeo.Scale3d scaleFactor)
        {
            // Undoes only the offset and scale; no rotation is reversed. A zero scale component
            // divides by zero and yields an infinite or NaN coordinate.
            return new AcGeo.Point3d(
                (pt.X - origin.X) / scaleFactor.X,
                (pt.Y - origin.Y) / scaleFactor.Y,
                (pt.Z - origin.Z) / scaleFactor.Z);
        }

        /// <summary>
        /// 本地坐标转全局坐标
        /// </summary>
        /// <param name="local"></param>
        /// <param name="origin"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static PresenterGeo.Point3D LocalToWCS(this PresenterGeo.Point3D local, PresenterGeo.Point3D origin, Rotation rotation)
        {
            // No scaling is applied here, and Z is always offset by origin. Example: local (10,5)
            // at origin (100,100) with Rotation90 gives (95,110).
            switch (rotation)
            {
                case Rotation.Rotation0:
                    return new PresenterGeo.Point3D(
                        origin.X + local.X,
                        origin.Y + local.Y,
                        origin.Z + local.Z);
                case Rotation.Rotation90:
                    return new PresenterGeo.Point3D(
                        origin.X - local.Y,
                        origin.Y + local.X,
                        origin.Z + local.Z);
                case Rotation.Rotation180:
                    return new PresenterGeo.Point3D(
                        origin.X - local.X,
                        origin.Y - local.Y,
                        origin.Z + local.Z);
                case Rotation.Rotation270:
                    return new PresenterGeo.Point3D(
                        origin.X + local.Y,
                        origin.Y - local.X,
                        origin.Z + local.Z);
                default:
                    // Any value outside the four quarter turns throws rather than falling back to
                    // a transform.
                    throw new ArgumentOutOfRangeException("Invalid rotation.");
            }
        }

        /// <summary>
        /// 全局坐标转本地坐标
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public static PresenterGeo.Point3D WCSToLocal(this PresenterGeo.Point3D pt, PresenterGeo.Point3D origin)
        {
            // Only the translation is undone. Rotation is not reversed, so this inverts LocalToWCS
            // only for Rotation.Rotation0.
            return new PresenterGeo.Point3D(
                pt.X - origin.X,
                pt.Y - origin.Y,
                pt.Z - origin.Z);
        }

        public static PresenterGeo.Line3D ToNBLine(this Autodesk.AutoCAD.DatabaseServices.Line line)
        {
            var ret = new PresenterGeo.Line3D();
            // Endpoints are copied as they are, with no block transform applied.
            ret.Start = line.StartPoint.ToNBPoint();
            ret.End = line.EndPoint.ToNBPoint();
            return ret;
        }

        public static TextData ToNBText(this Autodesk.AutoCAD.DatabaseServices.DBText text)
        {
            var ret = new TextData();
            // For single-line text, the raw TextString and its Position are taken.
            ret.Text = text.TextString;
            ret.Position = text.Position.ToNBPoint();
            return ret;
        }

        public static TextData ToNBText(this Autodesk.AutoCAD.DatabaseServices.MText text)
        {
            var ret = new TextData();
            // For MText, the text comes from Extension.GetText and the anchor is Location rather
            // than Position.
            ret.Text = Extension.GetText(text);
            ret.Position = text.Location.ToNBPoint();
            return ret;
        }
    }
}
