// Stand-in for Unity's Time, Texture2D, Sprite, Font, Material, Camera, Canvas and small enums (no rendering).
using System;

namespace UnityEngine;

public static class Time
{
    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static int frameCount { get; private set; }

    /// <summary>
    /// Unlike in Unity, where the engine moves these values every frame, nothing here advances them
    /// but Advance.
    /// </summary>
    internal static void Advance(float dt)
    {
        deltaTime = unscaledDeltaTime = dt;
        time += dt;
        unscaledTime += dt;
        frameCount++;
    }
}

public enum KeyCode { None = 0 }
public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, MiddleCenter = 4 }
public enum HorizontalWrapMode { Wrap }
public enum VerticalWrapMode { Truncate, Overflow }
public enum FilterMode { Bilinear = 1 }
public enum TextureFormat { RGBA32 = 4 }

public class Texture2D : Object
{
    Color[] _pixels;
    bool _readable = true;

    /// <summary>
    /// Format and mipChain are ignored, unlike in Unity.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Reinitialize(width, height);

    public int width { get; private set; }
    public int height { get; private set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

    public bool Reinitialize(int width, int height)
    {
        this.width = width;
        this.height = height;
        _pixels = new Color[width * height];
        _readable = true;
        return true;
    }

    /// <summary>
    /// Out-of-range writes are dropped here, whereas Unity clamps or repeats the coordinates by the
    /// texture's wrap mode.
    /// </summary>
    public void SetPixel(int x, int y, Color color)
    {
        CheckReadable();
        if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color;
    }

    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) => _readable &= !makeNoLongerReadable;

    void CheckReadable()
    {
        if (!_readable) throw new InvalidOperationException($"Texture '{name}' is not readable.");
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
        new Sprite { texture = texture, rect = rect, name = texture.name };
}

public class Font : Object
{
    public Font(string name) { this.name = name; }
}

public class Material : Object { }

public class Camera : Behaviour { }

public class Canvas : Behaviour
{
    // Layout is computed on demand in this stand-in (Text sizes, RectTransform.rect), so there is nothing to flush.
    public static void ForceUpdateCanvases() { }
}
