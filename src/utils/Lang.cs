/*
 * The constructor picks a language and sets Instance, but the table stays empty until Load or
 * SetLang runs, so until then Get returns every key unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace utils
{
    /// <summary>
    /// The game's texts in the chosen language, read from the plain key=value files Resources/lang/&lt;language&gt;
    /// (English, Russian, ChineseSimplified, ChineseTraditional); a key with no text reads as itself.
    /// </summary>
    public class Lang
    {
        /// <summary>
        /// A language outside this list becomes English, in the constructor and in SetLang alike.
        /// </summary>
        private static readonly SystemLanguage[] Supported =
        {
            SystemLanguage.English, SystemLanguage.Russian, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional
        };

        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public static Lang Instance { get; private set; }

        public SystemLanguage CurLang { get; private set; }

        public Lang()
        {
            Instance = this;
            CurLang = Array.IndexOf(Supported, Application.systemLanguage) >= 0 ? Application.systemLanguage : SystemLanguage.English;
        }

        public void Load()
        {
            _texts.Clear();
            // When no text comes back the table stays empty, so Get returns bare keys.
            string text = ResStorage.GetText("lang/" + CurLang);
            if (text == null)
                return;
            foreach (string line in text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                // Lines without '=' or with nothing before it are skipped, as are '#' lines; a
                // repeated key keeps its last text.
                if (eq <= 0 || line.StartsWith("#"))
                    continue;
                // Split at the first '=': "a = x=1\r" gives key "a" and text " x=1"; only the key
                // is fully trimmed, and a written \n becomes a line break.
                _texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        }

        public void SetLang(SystemLanguage lang)
        {
            if (Array.IndexOf(Supported, lang) < 0)
                lang = SystemLanguage.English;
            CurLang = lang;
            Load();
        }

        public static string Get(string key, params object[] args)
        {
            string text;
            if (Instance == null || key == null || !Instance._texts.TryGetValue(key, out text))
                return key;
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }
    }
}
