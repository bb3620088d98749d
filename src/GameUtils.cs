using System;
using UnityEngine;

/// <summary>
/// Helpers shared by the game's scripts.
/// </summary>
public static class GameUtils
{
    /// <summary>
    /// Searches all descendants, inactive ones too, depth first. Returns null when none has the name.
    /// </summary>
    public static Transform FindDeepChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindDeepChild(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static GameObject FindDeepChild(GameObject parent, string name)
    {
        Transform found = FindDeepChild(parent.transform, name);
        return found == null ? null : found.gameObject;
    }

    /// <summary>
    /// A copy of the texture whose pixels can be read and written.
    /// </summary>
    public static Texture2D TextureToReadable(Texture texture)
    {
        var readable = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
        readable.SetPixels(((Texture2D)texture).GetPixels());
        readable.Apply();
        return readable;
    }

    /// <summary>
    /// The hue, 0..1.
    /// </summary>
    public static float GetColorHue(Color color)
    {
        float hue, saturation, value;
        Color.RGBToHSV(color, out hue, out saturation, out value);
        return hue;
    }

    public static DateTime GetPrefsDate(string key, DateTime defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        return DateTime.FromBinary(long.Parse(PlayerPrefs.GetString(key)));
    }

    public static void SetPrefsDate(string key, DateTime value)
    {
        PlayerPrefs.SetString(key, value.ToBinary().ToString());
    }
}
