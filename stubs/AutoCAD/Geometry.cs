// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry: points, scale, and the transforms a block
// reference and a rotation need.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public Point3d TransformBy(Matrix3d m)
        {
            double[,] a = m.m;
            return new Point3d(a[0, 0] * X + a[0, 1] * Y + a[0, 2] * Z + a[0, 3],
                               a[1, 0] * X + a[1, 1] * Y + a[1, 2] * Z + a[1, 3],
                               a[2, 0] * X + a[2, 1] * Y + a[2, 2] * Z + a[2, 3]);
        }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }

        public Scale3d(double x, double y, double z) : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    public struct CoordinateSystem3d
    {
        public Vector3d Zaxis { get; internal set; }
    }

    /// <summary>An affine transform (row-major 4x4).</summary>
    public struct Matrix3d
    {
        internal double[,] m;

        public static Matrix3d Identity
        {
            get { return Translate(0, 0, 0); }
        }

        public CoordinateSystem3d CoordinateSystem3d
        {
            // Only the Z axis is filled in here; AutoCAD's CoordinateSystem3d also gives the
            // origin and the X and Y axes.
            get { return new CoordinateSystem3d { Zaxis = new Vector3d(m[0, 2], m[1, 2], m[2, 2]) }; }
        }

        /// <summary>Rotation by angle (radians) about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            double len = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double x = axis.X / len, y = axis.Y / len, z = axis.Z / len;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Matrix3d r = new Matrix3d
            {
                m = new double[,] {
                    { t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0 },
                    { t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0 },
                    { t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0 },
                    { 0, 0, 0, 1 } }
            };
            return Translate(center.X, center.Y, center.Z) * r * Translate(-center.X, -center.Y, -center.Z);
        }

        internal static Matrix3d Translate(double x, double y, double z)
        {
            return new Matrix3d { m = new double[,] { { 1, 0, 0, x }, { 0, 1, 0, y }, { 0, 0, 1, z }, { 0, 0, 0, 1 } } };
        }

        internal static Matrix3d Scaling(Scale3d s)
        {
            return new Matrix3d { m = new double[,] { { s.X, 0, 0, 0 }, { 0, s.Y, 0, 0 }, { 0, 0, s.Z, 0 }, { 0, 0, 0, 1 } } };
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[,] r = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += a.m[i, k] * b.m[k, j];
            return new Matrix3d { m = r };
        }
    }
}
