/*
 * Holds the active UI language in one static field and picks between paired Chinese and English
 * strings on demand. Plugin calls Init once with the config value, T is called wherever text is
 * shown, and Toggle flips the field at runtime without saving it.
 */
using UnityEngine;

namespace MagicBeanDirectedGrowth
{
    internal enum Lang
    {
        Chinese,
        English,
    }

    /// <summary>
    /// Minimal bilingual (Chinese / English) text table. Chinese and English share one
    /// inline literal pair so both definitions stay adjacent.
    /// </summary>
    internal static class L10n
    {
        /// <summary>
        /// The language is Chinese until Init runs, so any T call made before then returns the
        /// Chinese text.
        /// </summary>
        static Lang _current = Lang.Chinese;

        public static bool IsEnglish { get { return _current == Lang.English; } }

        /// <summary>Apply the Language config value: Auto detects, otherwise explicit.</summary>
        public static void Init(string setting)
        {
            _current = Parse(setting);
        }

        /// <summary>Flip the active language at runtime. Returns nothing; persist via config.</summary>
        public static void Toggle()
        {
            _current = _current == Lang.Chinese ? Lang.English : Lang.Chinese;
        }

        /// <summary>Pick Chinese or English by current language.</summary>
        public static string T(string zh, string en)
        {
            return _current == Lang.English ? en : zh;
        }

        static Lang Parse(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Matching is case-insensitive after trimming, so " EN " selects English, while
                // "Auto" and any unrecognised value fall through to system detection.
                string v = value.Trim().ToLowerInvariant();
                if (v == "english" || v == "en" || v == "英文") return Lang.English;
                if (v == "chinese" || v == "zh" || v == "中文") return Lang.Chinese;
            }
            return Detect();
        }

        static Lang Detect()
        {
            SystemLanguage sl = Application.systemLanguage;
            // All three Chinese system-language values map to Chinese, and every other system
            // language, including unknown, gets English.
            if (sl == SystemLanguage.ChineseSimplified
                || sl == SystemLanguage.ChineseTraditional
                || sl == SystemLanguage.Chinese)
            {
                return Lang.Chinese;
            }
            return Lang.English;
        }
    }
}
