// Stand-in for Unity's ImageConversion module: decodes 8-bit, non-interlaced PNG (grey, RGB, grey+alpha, RGBA).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine;

public static class ImageConversion
{
    static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    /// <summary>
    /// Unity's LoadImage is a Texture2D extension method with an optional markNonReadable flag, and
    /// it also reads JPG and palette, 16-bit or interlaced PNG. This stub has neither the extension
    /// form nor the flag, and it returns false for those formats before the texture is touched.
    /// </summary>
    public static bool LoadImage(Texture2D tex, byte[] data)
    {
        try { return Decode(tex, data); }
        catch (Exception) { return false; } // malformed data
    }

    static bool Decode(Texture2D tex, byte[] data)
    {
        if (tex == null || data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
        int width = 0, height = 0, channels = 0, pos = 8;
        var idat = new MemoryStream();
        while (pos + 8 <= data.Length)
        {
            int len = BE(data, pos);
            string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
            int body = pos + 8;
            if (len < 0 || body + len > data.Length) return false;
            if (type == "IHDR")
            {
                width = BE(data, body);
                height = BE(data, body + 4);
                channels = data[body + 9] switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
                if (data[body + 8] != 8 || channels == 0 || data[body + 12] != 0 || width <= 0 || height <= 0) return false;
            }
            else if (type == "IDAT") idat.Write(data, body, len);
            else if (type == "IEND") break;
            pos = body + len + 4;
        }
        if (channels == 0) return false;

        int stride = width * channels;
        var raw = new byte[(stride + 1) * height];
        idat.Position = 0;
        using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.ReadExactly(raw);

        var prev = new byte[stride];
        var line = new byte[stride];
        tex.Reinitialize(width, height);
        for (int row = 0; row < height; row++)
        {
            int filter = raw[row * (stride + 1)];
            for (int i = 0; i < stride; i++)
            {
                int x = raw[row * (stride + 1) + 1 + i];
                int a = i >= channels ? line[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                line[i] = (byte)(filter switch
                {
                    0 => x,
                    1 => x + a,
                    2 => x + b,
                    3 => x + (a + b) / 2,
                    4 => x + Paeth(a, b, c),
                    _ => throw new InvalidDataException("Unknown PNG filter"),
                });
            }
            for (int px = 0; px < width; px++)
            {
                int o = px * channels;
                float F(int k) => line[o + k] / 255f;
                var color = channels switch
                {
                    1 => new Color(F(0), F(0), F(0)),
                    2 => new Color(F(0), F(0), F(0), F(1)),
                    3 => new Color(F(0), F(1), F(2)),
                    _ => new Color(F(0), F(1), F(2), F(3)),
                };
                tex.SetPixel(px, height - 1 - row, color); // PNG rows run top-down, texture rows bottom-up
            }
            (prev, line) = (line, prev);
        }
        tex.Apply();
        return true;
    }

    static int BE(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

    static int Paeth(int a, int b, int c)
    {
        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
    }
}
