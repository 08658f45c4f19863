// Stand-in for the Unity engine: vectors and Mathf.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Abs(float f) => Math.Abs(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sin(float f) => MathF.Sin(f);

        // 2D gradient noise: a hashed unit gradient at each whole point, blended smoothly between the
        // four around (x, y). The blend stays within ±√½, so it is scaled into 0..1, 0.5 at whole points.
        public static float PerlinNoise(float x, float y)
        {
            int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
            float u = Fade(x - x0), v = Fade(y - y0);
            float bottom = Lerp(Gradient(x0, y0, x, y), Gradient(x0 + 1, y0, x, y), u);
            float top = Lerp(Gradient(x0, y0 + 1, x, y), Gradient(x0 + 1, y0 + 1, x, y), u);
            return Lerp(bottom, top, v) * 0.7f + 0.5f;
        }

        static float Gradient(int ix, int iy, float x, float y)
        {
            // The noise field is not Unity's: Mathf.PerlinNoise in Unity gives about 0.465 at
            // whole coordinates, where this one gives 0.5, and other values elsewhere.
            uint h = (uint)(ix * 73856093 ^ iy * 19349663);
            h = (h ^ (h >> 15)) * 2246822519u;
            float angle = (h >> 8) * (2 * MathF.PI / (1 << 24));
            return MathF.Cos(angle) * (x - ix) + MathF.Sin(angle) * (y - iy);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

        static float Lerp(float a, float b, float t) => a + (b - a) * t;
    }
}
