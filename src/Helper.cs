using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Small shared helpers: time stamps, parsing, the synchronised random numbers of a match, cloning and pools of
/// UI items, placing GUI over the world, readable times and logging.
/// </summary>
public static class Helper
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static System.Random _syncRandom = new System.Random();

    private static DateTime _clockStart;

    private static float _clockLast = float.MaxValue;

    /// <summary>
    /// Seconds since 1970 (UTC).
    /// </summary>
    public static long TimeStamp
    {
        get { return (long)(Now - Epoch).TotalSeconds; }
    }

    /// <summary>
    /// Milliseconds since 1970 (UTC).
    /// </summary>
    public static long TimeStampMs
    {
        get { return (long)(Now - Epoch).TotalMilliseconds; }
    }

    /// <summary>
    /// The time now on the engine's real-time clock (Time.realtimeSinceStartup) from the wall clock read when that
    /// clock started, so game timers run with the frames; read again when the clock starts over.
    /// </summary>
    private static DateTime Now
    {
        get
        {
            float t = Time.realtimeSinceStartup;
            if (t < _clockLast)
            {
                _clockStart = DateTime.UtcNow.AddSeconds(-t);
            }
            _clockLast = t;
            return _clockStart.AddSeconds(t);
        }
    }

    /// <summary>
    /// Seeds the random numbers that both sides of a match draw in the same order.
    /// </summary>
    public static void SetRandomize(int seed)
    {
        _syncRandom = new System.Random(seed);
    }

    /// <summary>
    /// A synchronised random number from min up to max, max excluded.
    /// </summary>
    public static int SyncRand(int min, int max)
    {
        return max <= min ? min : _syncRandom.Next(min, max);
    }

    /// <summary>
    /// A synchronised random number from min up to max.
    /// </summary>
    public static float SyncRand(float min, float max)
    {
        return min + (float)_syncRandom.NextDouble() * (max - min);
    }

    /// <summary>
    /// The number a string is, or that ends it ("btn_seed3" gives 3); def when there is none.
    /// </summary>
    public static int Parse(this string value, int def)
    {
        int res;
        if (value == null)
            return def;
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out res))
            return res;
        int start = value.Length;
        while (start > 0 && char.IsDigit(value[start - 1]))
            start--;
        return start < value.Length && int.TryParse(value.Substring(start), NumberStyles.Integer, CultureInfo.InvariantCulture, out res) ? res : def;
    }

    /// <summary>
    /// The number that ends a name, e.g. 12 for "gs12"; -1 when the name does not end with digits.
    /// </summary>
    public static int ParseRev(string value)
    {
        return Parse(value, -1);
    }

    public static int ParseHex(string value, int def)
    {
        int res;
        if (value == null)
            return def;
        value = value.TrimStart('#');
        if (value.StartsWith("0x") || value.StartsWith("0X"))
            value = value.Substring(2);
        return int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out res) ? res : def;
    }

    /// <summary>
    /// A colour from 0xRRGGBB.
    /// </summary>
    public static Color ColorFromInt(int rgb)
    {
        return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
    }

    /// <summary>
    /// A colour from 0xAARRGGBB.
    /// </summary>
    public static Color ColorFromInt64(long argb)
    {
        Color color = ColorFromInt((int)(argb & 0xFFFFFF));
        color.a = ((argb >> 24) & 0xFF) / 255f;
        return color;
    }

    public static bool IsEqual(this float a, float b, float epsilon = 1e-5f)
    {
        return Math.Abs(a - b) <= epsilon;
    }

    /// <summary>
    /// A copy of the object under the given parent (the original's parent when none is given), keeping its name.
    /// </summary>
    public static GameObject Clone(this GameObject original, Transform parent = null)
    {
        GameObject copy = UnityEngine.Object.Instantiate(original, parent != null ? parent : original.transform.parent, false);
        copy.name = original.name;
        return copy;
    }

    public static T Clone<T>(this GameObject original, Transform parent = null) where T : Component
    {
        return Clone(original, parent).GetComponent<T>();
    }

    /// <summary>
    /// The first component T among the object's children (inactive ones too) whose object has the given name.
    /// </summary>
    public static T GetChild<T>(GameObject go, string childName) where T : Component
    {
        foreach (T child in go.GetComponentsInChildren<T>(true))
            if (child.name == childName)
                return child;
        return null;
    }

    /// <summary>
    /// Makes the pool hold at least count copies of the hidden sample: new copies go beside the sample and are
    /// handed to onCreate; the first count are shown, the rest hidden.
    /// </summary>
    public static void ResizePool<T>(List<T> pool, T sample, int count, UnityAction<T> onCreate = null) where T : Component
    {
        sample.gameObject.SetActive(false);
        while (pool.Count < count)
        {
            T item = Clone<T>(sample.gameObject, sample.transform.parent);
            pool.Add(item);
            if (onCreate != null)
                onCreate(item);
        }
        for (int i = 0; i < pool.Count; i++)
            pool[i].gameObject.SetActive(i < count);
    }

    public static void ResizePool(List<GameObject> pool, GameObject sample, int count, UnityAction<GameObject> onCreate = null)
    {
        sample.SetActive(false);
        while (pool.Count < count)
        {
            GameObject item = Clone(sample, sample.transform.parent);
            pool.Add(item);
            if (onCreate != null)
                onCreate(item);
        }
        for (int i = 0; i < pool.Count; i++)
            pool[i].SetActive(i < count);
    }

    /// <summary>
    /// Puts a GUI element over a point of the world; false when that point is off the screen.
    /// </summary>
    public static bool MoveGuiToWorld(RectTransform gui, Vector3 worldPos)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(worldPos);
        gui.position = new Vector3(screen.x, screen.y, gui.position.z);
        return screen.x >= 0 && screen.x <= Screen.width && screen.y >= 0 && screen.y <= Screen.height;
    }

    public static void MoveGuiToMouse(RectTransform gui)
    {
        Vector3 mouse = Input.mousePosition;
        gui.position = new Vector3(mouse.x, mouse.y, gui.position.z);
    }

    /// <summary>
    /// A time span in seconds as its largest parts, e.g. "1d 2h" or "5m 30s", with at most maxParts parts.
    /// </summary>
    public static string GetReadableDeltaTime(this long seconds, int maxParts = 2)
    {
        if (seconds < 0)
            seconds = 0;
        long[] values = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
        string[] units = { "d", "h", "m", "s" };
        List<string> parts = new List<string>();
        for (int i = 0; i < values.Length && parts.Count < maxParts; i++)
            if (values[i] > 0 || parts.Count > 0 || i == values.Length - 1)
                parts.Add(values[i] + units[i]);
        return string.Join(" ", parts.ToArray());
    }

    public static string GetReadableDeltaTime(this int seconds, int maxParts = 2)
    {
        return GetReadableDeltaTime((long)seconds, maxParts);
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }
}
