using System;
using System.Globalization;

namespace utils
{
    /// <summary>
    /// Reads numbers, flags and enum members out of data text, shared by the JSON and XML readers.
    /// Text is read with the invariant culture, so "1.5" is one and a half whatever the device
    /// language is.
    /// </summary>
    internal static class TextValue
    {
        /// <summary>
        /// Reads a whole number; a fractional number such as "2.7" is cut toward zero (2).
        /// Fails on empty text, on words and on numbers outside the long range.
        /// </summary>
        public static bool TryParseLong(string text, out long value)
        {
            if (string.IsNullOrEmpty(text))
            {
                value = 0;
                return false;
            }

            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return true;

            double real;
            if (TryParseDouble(text, out real) && real >= long.MinValue && real <= long.MaxValue)
            {
                value = (long)Math.Truncate(real);
                return true;
            }

            value = 0;
            return false;
        }

        public static bool TryParseInt(string text, out int value)
        {
            long wide;
            if (TryParseLong(text, out wide) && wide >= int.MinValue && wide <= int.MaxValue)
            {
                value = (int)wide;
                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Reads a decimal number such as "1.5", "-3" or "2e3"; NaN and infinities are refused.
        /// </summary>
        public static bool TryParseDouble(string text, out double value)
        {
            if (!string.IsNullOrEmpty(text)
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && !double.IsNaN(value) && !double.IsInfinity(value))
            {
                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Reads "true" or "false" in any letter case, or a number, where anything but zero is
        /// true ("1", "-1", "0.5").
        /// </summary>
        public static bool TryParseBool(string text, out bool value)
        {
            if (string.IsNullOrEmpty(text))
            {
                value = false;
                return false;
            }

            if (bool.TryParse(text.Trim(), out value))
                return true;

            double number;
            if (TryParseDouble(text, out number))
            {
                value = number != 0;
                return true;
            }

            value = false;
            return false;
        }

        /// <summary>
        /// Reads an enum member by name, first in the exact letter case and then in any case, or
        /// by its number ("Sprite", "sprite" and "0" all give ModelType.Sprite when Sprite is 0).
        /// </summary>
        public static bool TryParseEnum<T>(string text, out T value) where T : struct, Enum
        {
            if (string.IsNullOrEmpty(text))
            {
                value = default(T);
                return false;
            }

            text = text.Trim();
            if (Enum.TryParse(text, false, out value) || Enum.TryParse(text, true, out value))
                return true;

            // Enum.TryParse also takes plain numbers, but not fractional ones such as "2.0".
            long number;
            if (TryParseLong(text, out number))
            {
                value = (T)Enum.ToObject(typeof(T), number);
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
