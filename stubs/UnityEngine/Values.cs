// Stand-in for the Unity engine's value types and helpers: vectors, rectangles, colours, maths, random numbers and the log.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static int Min(params int[] values) => values.Min();
        public static int Max(params int[] values) => values.Max();
        public static int Abs(int value) => Math.Abs(value);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        private static readonly System.Random random = new();

        /// <summary>The maximum is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        /// <summary>
        /// Never reaches 1 in this stub, since NextDouble excludes it, while Unity's Random.value
        /// can return 1.
        /// </summary>
        public static float value => (float)random.NextDouble();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }
}
