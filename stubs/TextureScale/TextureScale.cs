// Stand-in for the TextureScale helper: bilinear resize of a Texture2D's pixels.
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int w = tex.width, h = tex.height;
        Color32[] src = tex.GetPixels32();
        Color32[] dst = new Color32[newWidth * newHeight];
        // Corner-to-corner mapping: first/last new pixel sit on first/last old pixel.
        float sx = newWidth > 1 ? (w - 1f) / (newWidth - 1) : 0f;
        // The library's Bilinear scales by (w - 1) / newWidth instead, so its last new pixel stops
        // short of the last old one.
        float sy = newHeight > 1 ? (h - 1f) / (newHeight - 1) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * sy;
            int y0 = (int)fy, y1 = y0 + 1 < h ? y0 + 1 : y0;
            float ty = fy - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * sx;
                int x0 = (int)fx, x1 = x0 + 1 < w ? x0 + 1 : x0;
                float tx = fx - x0;
                Color32 a = src[y0 * w + x0], b = src[y0 * w + x1];
                Color32 c = src[y1 * w + x0], d = src[y1 * w + x1];
                dst[y * newWidth + x] = new Color32(
                    Mix(a.r, b.r, c.r, d.r, tx, ty), Mix(a.g, b.g, c.g, d.g, tx, ty),
                    Mix(a.b, b.b, c.b, d.b, tx, ty), Mix(a.a, b.a, c.a, d.a, tx, ty));
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels32(dst);
        tex.Apply();
    }

    static byte Mix(byte a, byte b, byte c, byte d, float tx, float ty)
    {
        float top = a + (b - a) * tx, bottom = c + (d - c) * tx;
        return (byte)(top + (bottom - top) * ty + 0.5f);
    }
}
