// Stand-in for the Unity engine: the screen (its size from the setting GAME_SCREEN, "1280x720" by default) and the device.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Screen
    {
        private const int DefaultWidth = 1280;
        private const int DefaultHeight = 720;

        /// <summary>The width in pixels.</summary>
        public static int width
        {
            get { return Size().Item1; }
        }

        /// <summary>The height in pixels.</summary>
        public static int height
        {
            get { return Size().Item2; }
        }

        // Reads GAME_SCREEN as WIDTHxHEIGHT; anything else gives the default size.
        private static Tuple<int, int> Size()
        {
            string setting = Environment.GetEnvironmentVariable("GAME_SCREEN");
            if (!string.IsNullOrEmpty(setting))
            {
                string[] parts = setting.Trim().ToLowerInvariant().Split('x');
                if (parts.Length == 2
                    && int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int w)
                    && int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int h)
                    && w > 0 && h > 0)
                    return Tuple.Create(w, h);
            }
            return Tuple.Create(DefaultWidth, DefaultHeight);
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "Stand-in device"; }
        }
    }
}
