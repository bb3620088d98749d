using UnityEngine;

public static class TextureScaler
{
    /// <summary>
    /// Resizes tex in place by resampling its pixels: bilinear, or nearest for FilterMode.Point.
    /// The two flags are not used by this scaler.
    /// </summary>
    public static void scale(Texture2D tex, int width, int height, bool mipmap, bool linear, FilterMode mode)
    {
        Color[] src = tex.GetPixels();
        int srcWidth = tex.width;
        int srcHeight = tex.height;
        var dst = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // The centre of the new pixel, in the old pixel grid.
                float sx = (x + 0.5f) * srcWidth / width - 0.5f;
                float sy = (y + 0.5f) * srcHeight / height - 0.5f;
                if (mode == FilterMode.Point)
                {
                    dst[x + y * width] = src[(int)(sx + 0.5f) + (int)(sy + 0.5f) * srcWidth];
                    continue;
                }
                sx = Mathf.Clamp(sx, 0, srcWidth - 1);
                sy = Mathf.Clamp(sy, 0, srcHeight - 1);
                int x0 = (int)sx;
                int y0 = (int)sy;
                int x1 = Mathf.Min(x0 + 1, srcWidth - 1);
                int y1 = Mathf.Min(y0 + 1, srcHeight - 1);
                Color bottom = Lerp(src[x0 + y0 * srcWidth], src[x1 + y0 * srcWidth], sx - x0);
                Color top = Lerp(src[x0 + y1 * srcWidth], src[x1 + y1 * srcWidth], sx - x0);
                dst[x + y * width] = Lerp(bottom, top, sy - y0);
            }
        }
        tex.Resize(width, height);
        tex.SetPixels(dst);
        tex.Apply();
    }

    static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
