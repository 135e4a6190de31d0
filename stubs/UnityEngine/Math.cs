// The Unity engine's plain stand-in (not Unity): vectors, rotations, colours and the math the
// scripts call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float sqrMagnitude => x * x + y * y + z * z;
        /// <summary>
        /// A zero vector gives NaN components here, whereas Unity returns the zero vector for any
        /// vector too short to normalise.
        /// </summary>
        public Vector3 normalized => this / MathF.Sqrt(sqrMagnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        // As in the engine, vectors closer than 1e-5 count as equal.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => $"({Show(x)}, {Show(y)}, {Show(z)})";
        static string Show(float v) => (MathF.Round(v, 3) + 0f).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A rotation; Euler angles apply z, then x, then y, all in degrees.</summary>
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        static Quaternion Axis(float deg, float ax, float ay, float az)
        {
            float h = deg * MathF.PI / 360, s = MathF.Sin(h);
            return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(h));
        }

        public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        /// <summary>The Euler angles of this rotation, each in 0..360.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float sx = Math.Clamp(2 * (w * x - y * z), -1, 1), ex, ey, ez = 0;
                ex = MathF.Asin(sx);
                if (MathF.Abs(sx) < 0.99999f)
                {
                    ey = MathF.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y));
                    ez = MathF.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z));
                }
                else
                    ey = MathF.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                const float d = 180 / MathF.PI;
                return new Vector3(Wrap(ex * d), Wrap(ey * d), Wrap(ez * d));
            }
        }

        internal static float Wrap(float a)
        {
            a %= 360;
            if (a < 0) a += 360;
            return a >= 360 ? 0 : a;
        }

        /// <summary>The rotation whose +z looks along forward, with +y as near world up as it can be.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            // A zero forward gives NaN components here, whereas Unity logs that the viewing vector
            // is zero and returns the identity rotation.
            var f = forward.normalized;
            var r = Vector3.Cross(new Vector3(0, 1, 0), f);
            if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(new Vector3(0, 0, 1), f);
            r = r.normalized;
            var u = Vector3.Cross(f, r);
            // Rotation matrix with columns r, u, f, turned into a quaternion.
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = MathF.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed gives the same sequence on every run, whereas Unity seeds its generator
        /// differently at each start.
        /// </summary>
        static readonly System.Random random = new System.Random(1);
        /// <summary>
        /// max itself is never returned here because NextDouble stays below 1, whereas Unity's
        /// float Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * (float)random.NextDouble();
        /// <summary>min included, max excluded.</summary>
        public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color green => new Color(0, 1, 0);
        public static Color operator *(Color p, Color q) => new Color(p.r * q.r, p.g * q.g, p.b * q.b, p.a * q.a);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }
}
