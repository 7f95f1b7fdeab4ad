// Stands in for the Unity engine's assets and services (UnityEngine): textures, fonts, sprites, audio,
// physics against flat ground. Nothing is rendered or played: pixels and samples are
// kept, and each one-shot sound is recorded for a caller to read back.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, RGBAFloat = 20 }
public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

public class Texture : Object
{
    public int width { get; protected set; }
    public int height { get; protected set; }
    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
}

public sealed class Texture2D : Texture
{
    readonly Color[] _pixels;   // row by row from the bottom, as Unity stores them
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width;
        this.height = height;
        format = textureFormat;
        _pixels = new Color[width * height];
    }
    public TextureFormat format { get; }
    public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
    public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
    public void SetPixels(Color[] colors)
    {
        if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must be at least width*height");
        colors.CopyTo(_pixels, 0);
    }
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}

public sealed class Font : Object
{
    public Font() { }
    public Font(string name) => this.name = name;
    public int fontSize { get; private set; }
    // The stand-in reaches no OS fonts, so the list is empty (callers keep the default font).
    public static string[] GetOSInstalledFontNames() => Array.Empty<string>();
    public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new(fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size };
}

public sealed class Sprite : Object
{
    Sprite() { }
    public Texture2D texture { get; private set; }
    public Rect textureRect { get; private set; }
    public Rect rect => textureRect;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, textureRect = rect };
}

public sealed class AudioClip : Object
{
    float[] _data;
    AudioClip() { }
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length => frequency > 0 ? (float)samples / frequency : 0f;
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
    // Offsets count samples per channel; data is interleaved.
    public bool SetData(float[] data, int offsetSamples) => Copy(data, 0, _data, offsetSamples * channels, data.Length);
    public bool GetData(float[] data, int offsetSamples) => Copy(_data, offsetSamples * channels, data, 0, data.Length);
    static bool Copy(float[] from, int fromAt, float[] to, int toAt, int n)
    {
        n = Math.Min(n, Math.Min(from.Length - fromAt, to.Length - toAt));
        if (n < 0 || fromAt < 0 || toAt < 0) return false;
        Array.Copy(from, fromAt, to, toAt, n);
        return true;
    }
}

public sealed class AudioSource : Behaviour
{
    public float volume { get; set; } = 1f;
    public bool playOnAwake { get; set; } = true;
    public float spatialBlend { get; set; }
    // No sound device here: each shot is kept as (clip, volumeScale) for a caller to read back.
    public readonly List<(AudioClip Clip, float Volume)> Shots = new();
    public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip && isActiveAndEnabled) Shots.Add((clip, volumeScale)); }
}

public struct Ray
{
    Vector3 _direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
    public Vector3 origin { get; set; }
    public Vector3 direction { get => _direction; set => _direction = value.normalized; }
}

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
}

public static class Physics
{
    // The stand-in world is flat ground, the plane y = 0: a ray hits it going down from above.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
    {
        hitInfo = default;
        Vector3 d = direction.normalized;
        if (origin.y < 0f || d.y >= 0f) return false;
        float t = origin.y / -d.y;
        if (t > maxDistance) return false;
        hitInfo = new RaycastHit { point = new Vector3(origin.x + d.x * t, 0f, origin.z + d.z * t), normal = Vector3.up, distance = t };
        return true;
    }
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1) =>
        Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
}
