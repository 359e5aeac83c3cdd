/*
 * Mutable 3D point with component-wise addition, straight-line distance and an (x,y,z) text form.
 */
using System;

namespace DormeLix.Presenter.Geometry
{
    /// <summary>
    /// 三维点 (图形单位, 或图框内的相对位置 0..1). X/Y/Z 的名称保存在 frames.json 中并上传, 不可改名.
    /// </summary>
    public class Point3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3D()
        {
        }

        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// 逐分量相加, 返回新点, 两个操作数不变
        /// </summary>
        public static Point3D operator +(Point3D a, Point3D b)
        {
            return new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>
        /// 两点间的距离
        /// </summary>
        public double Distance(Point3D other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            // Euclidean distance over all three axes: (0,0,0) to (3,4,0) gives the square root of
            // 9 + 16, which is 5.
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString()
        {
            // Numbers follow the current culture, so under a comma-decimal culture the point
            // (1.5,2,0) prints as (1,5,2,0).
            return string.Format("({0},{1},{2})", X, Y, Z);
        }
    }
}
