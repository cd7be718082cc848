// Stand-in for Unity's math types (Unity can't be had here): Matrix4x4 (m<row><column>, column vectors).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 zero => new Matrix4x4();
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public float this[int row, int column]
        {
            get => ToArray()[row * 4 + column];
            set
            {
                float[] a = ToArray();
                a[row * 4 + column] = value;
                this = FromArray(a);
            }
        }

        // Row-major copy of the sixteen values.
        private float[] ToArray() => new[]
        {
            m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33
        };

        private static Matrix4x4 FromArray(float[] a) => new Matrix4x4
        {
            m00 = a[0], m01 = a[1], m02 = a[2], m03 = a[3],
            m10 = a[4], m11 = a[5], m12 = a[6], m13 = a[7],
            m20 = a[8], m21 = a[9], m22 = a[10], m23 = a[11],
            m30 = a[12], m31 = a[13], m32 = a[14], m33 = a[15]
        };

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * new Vector3(s.x, 0f, 0f);
            Vector3 c1 = q * new Vector3(0f, s.y, 0f);
            Vector3 c2 = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = c0.x, m10 = c0.y, m20 = c0.z,
                m01 = c1.x, m11 = c1.y, m21 = c1.z,
                m02 = c2.x, m12 = c2.y, m22 = c2.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
            };
        }

        // OpenGL-style projection, as Unity's.
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float cot = 1f / Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f);
            return new Matrix4x4
            {
                m00 = cot / aspect, m11 = cot,
                m22 = -(zFar + zNear) / (zFar - zNear), m23 = -2f * zFar * zNear / (zFar - zNear), m32 = -1f
            };
        }

        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar) =>
            new Matrix4x4
            {
                m00 = 2f / (right - left), m03 = -(right + left) / (right - left),
                m11 = 2f / (top - bottom), m13 = -(top + bottom) / (top - bottom),
                m22 = -2f / (zFar - zNear), m23 = -(zFar + zNear) / (zFar - zNear), m33 = 1f
            };

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            return MultiplyPoint3x4(p) / w;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            float[] a = lhs.ToArray();
            float[] b = rhs.ToArray();
            float[] c = new float[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        c[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
                    }
                }
            }
            return FromArray(c);
        }

        // Gauss-Jordan with partial pivoting; a singular matrix gives zero, as in Unity.
        public Matrix4x4 inverse
        {
            get
            {
                float[] a = ToArray();
                float[] inv = identity.ToArray();
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++)
                    {
                        if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c]))
                        {
                            p = r;
                        }
                    }
                    if (a[p * 4 + c] == 0f)
                    {
                        return zero;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        (a[c * 4 + k], a[p * 4 + k]) = (a[p * 4 + k], a[c * 4 + k]);
                        (inv[c * 4 + k], inv[p * 4 + k]) = (inv[p * 4 + k], inv[c * 4 + k]);
                    }
                    float d = a[c * 4 + c];
                    for (int k = 0; k < 4; k++)
                    {
                        a[c * 4 + k] /= d;
                        inv[c * 4 + k] /= d;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        float f = a[r * 4 + c];
                        if (r == c || f == 0f)
                        {
                            continue;
                        }
                        for (int k = 0; k < 4; k++)
                        {
                            a[r * 4 + k] -= f * a[c * 4 + k];
                            inv[r * 4 + k] -= f * inv[c * 4 + k];
                        }
                    }
                }
                return FromArray(inv);
            }
        }
    }
}
