/*
 * Rounds a point's coordinates, or both line endpoints, in place to two decimals by formatting as
 * "0.00" and parsing back, e.g. 3.14159 becomes 3.14.
 */
using DormeLix.Presenter.Geometry;

namespace DormeLix.Operation
{
    static class DoubleConvert
    {
        public static void TwoDigit(this Line3D line)
        {
            TwoDigit(line.Start);
            TwoDigit(line.End);
        }

        public static void TwoDigit(this Point3D pt)
        {
            pt.X = double.Parse(pt.X.ToString("0.00"));
            pt.Y = double.Parse(pt.Y.ToString("0.00"));
            pt.Z = double.Parse(pt.Z.ToString("0.00"));
        }
    }
}
