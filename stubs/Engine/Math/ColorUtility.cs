// Stand-in for the Unity engine: ColorUtility, parsing of HTML colour strings.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>
        /// Parses "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA" (alpha is 1 when left out). On failure
        /// returns false and the colour is left at its default value.
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#')
            {
                return false;
            }

            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                // Short forms double each digit: "#f80" is "#ff8800".
                var longHex = new System.Text.StringBuilder();
                foreach (char c in hex)
                {
                    longHex.Append(c).Append(c);
                }
                hex = longHex.ToString();
            }
            if (hex.Length == 6)
            {
                hex += "ff";
            }
            if (hex.Length != 8)
            {
                return false;
            }

            uint rgba;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
            {
                return false;
            }

            color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return true;
        }
    }
}
