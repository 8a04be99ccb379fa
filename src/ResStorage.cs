using System.Collections.Generic;
using UnityEngine;
using utils;

/// <summary>
/// Loads the game's resources by path: data files, prefabs, sounds and the sprites of the art atlases.
/// </summary>
public static class ResStorage
{
    private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

    public static string GetText(string path)
    {
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset == null)
        {
            Debug.LogError("resource not found: " + path);
            return null;
        }
        return asset.text;
    }

    public static JSONNode GetJson(string path)
    {
        string text = GetText(path);
        return text == null ? null : JSONNode.Parse(text);
    }

    public static GameObject GetPrefab(string path)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
            Debug.LogError("prefab not found: " + path);
        return prefab;
    }

    public static AudioClip GetSound(string path)
    {
        return Resources.Load<AudioClip>(path);
    }

    /// <summary>
    /// Makes the sprites of an atlas reachable by their names.
    /// </summary>
    public static void LoadAtlas(string path)
    {
        foreach (Sprite sprite in Resources.LoadAll<Sprite>(path))
            _sprites[sprite.name] = sprite;
    }

    public static Sprite GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        Sprite sprite;
        if (!_sprites.TryGetValue(name, out sprite))
        {
            sprite = Resources.Load<Sprite>(name);
            _sprites[name] = sprite;
        }
        return sprite;
    }
}
