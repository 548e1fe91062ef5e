// Stand-in for the Unity engine: vectors, quaternions, matrices, colours, bounds, bone weights and Random.
using System;
using System.Collections.Generic;
using System.Globalization;
using Numerics = System.Numerics;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new(0f, 0f, 0f);

    public static Vector3 one => new(1f, 1f, 1f);

    public static Vector3 up => new(0f, 1f, 0f);

    public static Vector3 forward => new(0f, 0f, 1f);

    public static Vector3 right => new(1f, 0f, 0f);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);

    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public static Vector3 operator *(float d, Vector3 a) => a * d;

    /// <summary>
    /// Approximate, like Unity's.
    /// </summary>
    public static bool operator ==(Vector3 lhs, Vector3 rhs) => Dot(lhs - rhs, lhs - rhs) < 9.99999944E-11f;

    public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

    public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;

    public static Vector3 Cross(Vector3 lhs, Vector3 rhs) =>
        new(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);

    public override bool Equals(object other) => other is Vector3 vector && x.Equals(vector.x) && y.Equals(vector.y) && z.Equals(vector.z);

    public override int GetHashCode() => HashCode.Combine(x, y, z);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Quaternion
{
    public float x, y, z, w;

    private Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion Inverse(Quaternion rotation)
    {
        float norm = rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w;
        return new Quaternion(-rotation.x / norm, -rotation.y / norm, -rotation.z / norm, rotation.w / norm);
    }

    public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new(
        lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
        lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
        lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
        lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);

    public static Vector3 operator *(Quaternion rotation, Vector3 point)
    {
        var axis = new Vector3(rotation.x, rotation.y, rotation.z);
        Vector3 twice = 2f * Vector3.Cross(axis, point);
        return point + rotation.w * twice + Vector3.Cross(axis, twice);
    }

    private static Quaternion AngleAxis(float degrees, Vector3 axis)
    {
        float half = degrees * MathF.PI / 360f;
        Vector3 part = axis * MathF.Sin(half);
        return new Quaternion(part.x, part.y, part.z, MathF.Cos(half));
    }
}

/// <summary>
/// Unity's column-vector matrix, kept as its transpose in System.Numerics' row-vector form.
/// </summary>
public struct Matrix4x4
{
    private readonly Numerics.Matrix4x4 _matrix;

    private Matrix4x4(Numerics.Matrix4x4 matrix)
    {
        _matrix = matrix;
    }

    public Matrix4x4 inverse => new(Numerics.Matrix4x4.Invert(_matrix, out Numerics.Matrix4x4 result) ? result : default);

    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new(Numerics.Matrix4x4.CreateScale(To(s)) *
        Numerics.Matrix4x4.CreateFromQuaternion(new Numerics.Quaternion(q.x, q.y, q.z, q.w)) * Numerics.Matrix4x4.CreateTranslation(To(pos)));

    private static Numerics.Vector3 To(Vector3 vector) => new(vector.x, vector.y, vector.z);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b) : this(r, g, b, 1f)
    {
    }

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}

public static class ColorUtility
{
    /// <summary>
    /// Only these nine names are known here; Unity's TryParseHtmlString also accepts others, such
    /// as orange, lime and purple.
    /// </summary>
    private static readonly Dictionary<string, string> NamedColors = new(StringComparer.OrdinalIgnoreCase)
    {
        ["red"] = "#FF0000", ["green"] = "#008000", ["blue"] = "#0000FF", ["white"] = "#FFFFFF", ["black"] = "#000000",
        ["yellow"] = "#FFFF00", ["cyan"] = "#00FFFF", ["magenta"] = "#FF00FF", ["grey"] = "#808080"
    };

    public static bool TryParseHtmlString(string htmlString, out Color color)
    {
        color = default;
        string text = NamedColors.TryGetValue(htmlString, out string hex) ? hex : htmlString;
        if (!text.StartsWith('#'))
            return false;

        string digits = text.Substring(1);
        if (digits.Length is 3 or 4)
            digits = string.Concat(Array.ConvertAll(digits.ToCharArray(), digit => new string(digit, 2)));

        if (digits.Length is not (6 or 8) || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            return false;

        if (digits.Length == 6)
            value = value << 8 | 0xFF;

        color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
        return true;
    }

    public static string ToHtmlStringRGB(Color color) => $"{ToByte(color.r):X2}{ToByte(color.g):X2}{ToByte(color.b):X2}";

    private static int ToByte(float channel) => (int)MathF.Round(Math.Clamp(channel, 0f, 1f) * 255f);
}

public struct Bounds
{
    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        extents = size * 0.5f;
    }

    public Vector3 center { get; set; }

    public Vector3 extents { get; set; }

    public Vector3 size
    {
        get => extents * 2f;
        set => extents = value * 0.5f;
    }

    public override string ToString() => $"Center: {center}, Extents: {extents}";
}

public struct BoneWeight
{
    public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    public float weight0, weight1, weight2, weight3;
}

public static class Random
{
    private static System.Random _random = new();

    public static float value => (float)_random.NextDouble();

    /// <summary>
    /// A seed gives System.Random's sequence, not the one Unity's generator gives for the same
    /// seed.
    /// </summary>
    public static void InitState(int seed) => _random = new System.Random(seed);

    /// <summary>
    /// A min above maxExclusive makes System.Random.Next throw ArgumentOutOfRangeException here,
    /// where Unity's Range does not throw.
    /// </summary>
    public static int Range(int min, int maxExclusive) => _random.Next(min, maxExclusive);

    public static float Range(float min, float max) => min + (max - min) * value;
}
