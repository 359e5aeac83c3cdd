/*
 * Converts between AutoCAD geometry and the presenter's point, line and text types, and translates
 * points between world and local coordinates. Points are mapped component by component. Lines and
 * texts are converted by converting their points and copying their strings. ToLocal also divides
 * by a per-axis scale, while the presenter-side pair only translates by an origin.
 */
using AcPoint3d = Autodesk.AutoCAD.Geometry.Point3d;
using NBPoint3D = DormeLix.Presenter.Geometry.Point3D;
using RALRITIA.UI.Entity;
using AcScale3d = Autodesk.AutoCAD.Geometry.Scale3d;
using DBText = Autodesk.AutoCAD.DatabaseServices.DBText;
using MText = Autodesk.AutoCAD.DatabaseServices.MText;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using NBLine3D = DormeLix.Presenter.Geometry.Line3D;

namespace DormeLix.Operation
{
    static class GeometryConverter
    {
        public static NBPoint3D ToNBPoint(this AcPoint3d acPt)
        {
            return new NBPoint3D(acPt.X, acPt.Y, acPt.Z);
        }

        public static AcPoint3d ToACPoint(this NBPoint3D nbPt)
        {
            return new AcPoint3d(nbPt.X, nbPt.Y, nbPt.Z);
        }

        public static AcPoint3d ToLocal(this AcPoint3d pt, AcPoint3d origin, AcScale3d scaleFactor)
        {
            // Example: pt (12,8,0), origin (2,2,0), scale (2,2,1) gives (5,3,0); a zero scale
            // component yields infinity or NaN rather than an exception.
            return new AcPoint3d((pt.X - origin.X) / scaleFactor.X, (pt.Y - origin.Y) / scaleFactor.Y, (pt.Z - origin.Z) / scaleFactor.Z);
        }

        public static NBPoint3D LocalToWCS(this NBPoint3D local, NBPoint3D origin)
        {
            // Inverse of WCSToLocal for the same origin: origin (2,2,0) and local (5,3,0) give
            // (7,5,0).
            return new NBPoint3D(origin.X + local.X, origin.Y + local.Y, origin.Z + local.Z);
        }

        public static NBPoint3D WCSToLocal(this NBPoint3D pt, NBPoint3D origin)
        {
            return new NBPoint3D(pt.X - origin.X, pt.Y - origin.Y, pt.Z - origin.Z);

        }

        public static NBLine3D ToNBLine(this Line line)
        {
            return new NBLine3D { Start = line.StartPoint.ToNBPoint(), End = line.EndPoint.ToNBPoint()};
        }

        public static TextData ToNBText(this DBText text)
        {
            // Uses Position as the anchor, so alignment settings play no part in the converted
            // point.
            return new TextData { Text = text.TextString, Position = text.Position.ToNBPoint() };
        }

        public static TextData ToNBText(this MText text)
        {
            // GetText returns the MText content without its formatting codes, so the text carries
            // plain characters only.
            return new TextData { Text = text.GetText(), Position = text.Location.ToNBPoint() };
        }
    }
}
