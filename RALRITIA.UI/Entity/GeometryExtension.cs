/*
 * Converts between world coordinates and fractions of a rectangle, mapping LeftBottom to (0, 0)
 * and RightTop to (1, 1), and always sets Z to 0.
 */
using System;

using DormeLix.Presenter.Geometry;

namespace RALRITIA.UI.Entity
{
    internal static class GeometryExtension
    {
        /// <summary>
        /// (250, 100) in a rectangle from (100, 0) to (400, 200) becomes (0.5, 0.5); a zero-width
        /// or zero-height rectangle yields infinity or NaN.
        /// </summary>
        public static Point3D WCSToRelative(this Point3D pt, Rectangle rect)
        {
            return new Point3D(
                (pt.X - rect.LeftBottom.X) / Math.Abs(rect.RightTop.X - rect.LeftBottom.X),
                (pt.Y - rect.LeftBottom.Y) / Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y),
                0);
        }

        public static Point3D RelativeToWCS(this Point3D pt, Rectangle rect)
        {
            return new Point3D(
                pt.X * Math.Abs(rect.RightTop.X - rect.LeftBottom.X) + rect.LeftBottom.X,
                pt.Y * Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y) + rect.LeftBottom.Y,
                0);
        }
    }
}
