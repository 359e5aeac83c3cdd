// Stand-in for AutoCAD (not Autodesk code): the geometry value types the plug-ins use, with real maths.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public bool Equals(Point2d other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Point2d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31);
        public override string ToString() => $"({X},{Y})";
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);

        public Point3d TransformBy(Matrix3d m) => m.Apply(this);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>
        /// Length, Normal and Cross are internal here, so plug-ins cannot call them; AutoCAD's
        /// Vector3d offers public Length, GetNormal and CrossProduct instead.
        /// </summary>
        internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        internal Vector3d Normal() { var l = Length; return l == 0 ? this : new Vector3d(X / l, Y / l, Z / l); }
        internal Vector3d Cross(Vector3d b) => new Vector3d(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);

        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Scale3d : IEquatable<Scale3d>
    {
        public Scale3d(double x, double y, double z) { hasValue = true; x_ = x; y_ = y; z_ = z; }
        // default(Scale3d) is the unit scale
        private readonly bool hasValue;
        private readonly double x_, y_, z_;
        public double X => hasValue ? x_ : 1;
        public double Y => hasValue ? y_ : 1;
        public double Z => hasValue ? z_ : 1;
        public bool Equals(Scale3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Scale3d s && Equals(s);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        public override string ToString() => $"({X},{Y},{Z})";
    }

    /// <summary>4x4 affine transformation (row-major, points as columns). default = identity.</summary>
    public struct Matrix3d : IEquatable<Matrix3d>
    {
        private readonly double[] m;
        private Matrix3d(double[] values) { m = values; }

        /// <summary>
        /// The element indexer is internal here, while AutoCAD's Matrix3d has a public [row,
        /// column] indexer that plug-ins can read.
        /// </summary>
        internal double this[int r, int c] => m == null ? (r == c ? 1.0 : 0.0) : m[r * 4 + c];

        /// <summary>
        /// Identity is internal here; in AutoCAD, Matrix3d.Identity is public.
        /// </summary>
        internal static Matrix3d Identity => new Matrix3d(null);

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        /// <summary>
        /// Internal and with three axis factors here; AutoCAD's public Matrix3d.Scaling takes one
        /// factor and a center point.
        /// </summary>
        internal static Matrix3d Scaling(double sx, double sy, double sz) =>
            new Matrix3d(new double[] { sx, 0, 0, 0, 0, sy, 0, 0, 0, 0, sz, 0, 0, 0, 0, 1 });

        /// <summary>Rotation by angle (radians, right hand) about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var a = axis.Normal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = a.X, y = a.Y, z = a.Z;
            var r = new Matrix3d(new double[]
            {
                t * x * x + c,     t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c,     t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c,     0,
                0, 0, 0, 1
            });
            var toOrigin = Displacement(Point3d.Origin - center);
            var back = Displacement(center - Point3d.Origin);
            return back * r * toOrigin;
        }

        /// <summary>Maps the XY plane onto the plane through the origin with the given normal (arbitrary axis rule).</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            var n = normal.Normal();
            Vector3d ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64
                ? new Vector3d(0, 1, 0).Cross(n).Normal()
                : new Vector3d(0, 0, 1).Cross(n).Normal();
            var ay = n.Cross(ax).Normal();
            return new Matrix3d(new double[]
            {
                ax.X, ay.X, n.X, 0,
                ax.Y, ay.Y, n.Y, 0,
                ax.Z, ay.Z, n.Z, 0,
                0, 0, 0, 1
            });
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i * 4 + j] = sum;
                }
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) { a[i, j] = this[i, j]; a[i, j + 4] = i == j ? 1 : 0; }
            for (int col = 0; col < 4; col++)
            {
                int piv = col;
                for (int r = col + 1; r < 4; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
                if (Math.Abs(a[piv, col]) < 1e-300) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
                for (int j = 0; j < 8; j++) { var tmp = a[col, j]; a[col, j] = a[piv, j]; a[piv, j] = tmp; }
                var d = a[col, col];
                for (int j = 0; j < 8; j++) a[col, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    var f = a[r, col];
                    if (f == 0) continue;
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[col, j];
                }
            }
            var res = new double[16];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) res[i * 4 + j] = a[i, j + 4];
            return new Matrix3d(res);
        }

        internal Point3d Apply(Point3d p) => new Point3d(
            this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3],
            this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3],
            this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3]);

        internal Vector3d Apply(Vector3d v) => new Vector3d(
            this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z,
            this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z,
            this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z);

        public bool Equals(Matrix3d other)
        {
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) if (this[i, j] != other[i, j]) return false;
            return true;
        }
        public override bool Equals(object obj) => obj is Matrix3d o && Equals(o);
        public override int GetHashCode() { double h = 0; for (int i = 0; i < 16; i++) h = h * 31 + this[i / 4, i % 4]; return h.GetHashCode(); }
    }
}
