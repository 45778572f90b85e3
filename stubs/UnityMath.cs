// Stand-in for Unity (UnityEngine's Vector3, Quaternion and Matrix4x4): the math is real and in
// Unity's conventions, handed on to System.Numerics where it does the work.
using System;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float this[int index] => index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new IndexOutOfRangeException();

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        // Unity gives the zero vector for a vector too small to normalize.
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);

        internal Numerics.Vector3 toNumerics() => new Numerics.Vector3(x, y, z);

        internal static Vector3 fromNumerics(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Degrees, applied as Unity does: around Z, then X, then Y.
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 unit = axis.normalized;
            if (unit.magnitude == 0)
            {
                return identity;
            }
            return fromNumerics(Numerics.Quaternion.CreateFromAxisAngle(unit.toNumerics(), angle * (float)Math.PI / 180));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => fromNumerics(a.toNumerics() * b.toNumerics());

        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.fromNumerics(Numerics.Vector3.Transform(v.toNumerics(), q.toNumerics()));

        internal Numerics.Quaternion toNumerics() => new Numerics.Quaternion(x, y, z, w);

        private static Quaternion fromNumerics(Numerics.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    }

    public struct Matrix4x4
    {
        private float[,] values;

        // Read as [row, column] of the matrix that rotates column vectors.
        public float this[int row, int column] => values[row, column];

        public static Matrix4x4 Rotate(Quaternion q)
        {
            // System.Numerics rotates row vectors: its matrix is the transpose of Unity's.
            Numerics.Matrix4x4 m = Numerics.Matrix4x4.CreateFromQuaternion(q.toNumerics());
            Matrix4x4 result = new Matrix4x4 { values = new float[4, 4] };
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    result.values[r, c] = m[c, r];
                }
            }
            return result;
        }
    }
}
