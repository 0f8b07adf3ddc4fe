// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        /// <summary>Approximate, as Unity's: equal when closer than 1e-5.</summary>
        public static bool operator ==(Vector2 a, Vector2 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y;
            return dx * dx + dy * dy < 1e-10f;
        }
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object other) => other is Vector2 v && v.x == x && v.y == y;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    /// <summary>A rotation, kept so that what a turned layer holds can be read back.</summary>
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        /// <summary>Degrees about Z, then X, then Y, the order in which Unity turns them.</summary>
        public static Quaternion Euler(Vector3 e) => about(0f, 1f, 0f, e.y) * about(1f, 0f, 0f, e.x) * about(0f, 0f, 1f, e.z);
        static Quaternion about(float ax, float ay, float az, float degrees)
        {
            double h = degrees * Math.PI / 360, s = Math.Sin(h);
            return new Quaternion((float)(ax * s), (float)(ay * s), (float)(az * s), (float)Math.Cos(h));
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        /// <summary>The point turned: v + 2w(u x v) + 2u x (u x v), u being the vector part.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float cx = q.y * v.z - q.z * v.y, cy = q.z * v.x - q.x * v.z, cz = q.x * v.y - q.y * v.x;
            return new Vector3(v.x + 2 * (q.w * cx + q.y * cz - q.z * cy), v.y + 2 * (q.w * cy + q.z * cx - q.x * cz), v.z + 2 * (q.w * cz + q.x * cy - q.y * cx));
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
        static byte Byte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// A seed gives System.Random's sequence, not the numbers Unity's own generator gives for
        /// that seed, so seeded runs differ from Unity's.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>minInclusive .. maxExclusive; min when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }

    /// <summary>Log writes a line to Console.Out, LogError a line to Console.Error.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");
        public static void LogError(object message) => Console.Error.WriteLine(message?.ToString() ?? "Null");
    }

    public static class Time
    {
        /// <summary>Set by StandInPlayer.Frame.</summary>
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 with the whole screen as safe area; Unity reports the real screen
        /// or window and may give a smaller safe area.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }

    public enum KeyCode { Tab = 9, LeftShift = 304 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>The driver sets the state; key-down and the scroll wheel last until the end of the frame.</summary>
    public static class Input
    {
        const string Wheel = "Mouse ScrollWheel";
        static readonly HashSet<int> buttons = new HashSet<int>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) => buttons.Contains(button);
        public static void SetMouseButton(int button, bool pressed) { if (pressed) buttons.Add(button); else buttons.Remove(button); }
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static void SetKey(KeyCode key, bool pressed) { if (!pressed) keys.Remove(key); else if (keys.Add(key)) down.Add(key); }
        /// <summary>
        /// An axis never set reads 0 here, whereas Unity throws an ArgumentException for an axis
        /// not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        /// <summary>
        /// No touches are ever reported, unlike Unity on a touch device.
        /// </summary>
        public static int touchCount => 0;
        public static Touch[] touches => Array.Empty<Touch>();

        internal static void EndFrame() { down.Clear(); axes.Remove(Wheel); }
        internal static void Reset() { buttons.Clear(); keys.Clear(); down.Clear(); axes.Clear(); mousePosition = default; }
    }

    /// <summary>Orthographic (size 5), centred on the origin; its pixel size is the Screen's.</summary>
    public class Camera : Component
    {
        const float orthographicSize = 5f;
        /// <summary>
        /// One fixed camera with no GameObject, always present; Unity's Camera.main instead finds
        /// the enabled camera tagged MainCamera and gives null when there is none.
        /// </summary>
        public static Camera main { get; } = new Camera();
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float k = 2f * orthographicSize / Screen.height;
            return new Vector3((position.x - Screen.width / 2f) * k, (position.y - Screen.height / 2f) * k, position.z);
        }
    }
}
