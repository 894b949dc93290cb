using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Localization class
    /// </summary>
    internal sealed class Localization
    {
        private static string _Language;

        /// <summary>
        /// private static constructor
        /// </summary>
        static Localization()
        {
            // Set first so the field holds a value before SetDefaultLanguage runs.
            _Language = string.Empty;
            SetDefaultLanguage();
        }

        /// <summary>
        /// Try to get current culture language
        /// </summary>
        private static void SetDefaultLanguage()
        {
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            // Starts from the two-letter code, then widens Chinese cultures. For example, a zh-HK
            // culture yields "zh", which is then replaced by "zh-tw".
            Language = currentCulture.TwoLetterISOLanguageName.ToLower();

            // The invariant culture has an empty Name, so it keeps its two-letter code.
            if (string.IsNullOrEmpty(currentCulture.Name))
            {
                return;
            }

            if (currentCulture.Name.ToLower().Equals("zh-tw") ||
                currentCulture.Name.ToLower().Equals("zh-hk"))
            {
                Language = "zh-tw";
            }
        }

        /// <summary>
        /// Get/Set Language
        /// </summary>
        public static string Language
        {
            get { return _Language; }
            set
            {
                // Stored lowercased. Setting "zh-hk" re-enters the setter once with "zh-tw", which
                // stops the recursion.
                _Language = value?.ToLower();
                if ("zh-hk".Equals(_Language))
                {
                    Language = "zh-tw";
                }
            }
        }

        /// <summary>
        /// Get Localization word by regional language names
        /// </summary>
        /// <param name="localizations">Localized texts by language</param>
        /// <returns></returns>
        public static string GetLocalWord(List<LocalizationItem> localizations)
        {
            if (localizations == null)
            {
                return string.Empty;
            }

            // localized name
            string outs = localizations.FirstOrDefault(n => Language.Equals(n.Lang))?.Text;

            // Fallback order: exact match, then the two-letter prefix for five-character names
            // ("zh-tw" falls back to "zh"), then the first entry. An empty list returns null, not
            // an empty string.
            if (string.IsNullOrEmpty(outs) && 5 == Language.Length)   // fall back to the 2 letters language of region xx-yy
            {
                outs = localizations.FirstOrDefault(n => Language.Substring(0, 2).Equals(n.Lang))?.Text;
            }

            if (string.IsNullOrEmpty(outs))
            {
                outs = localizations.FirstOrDefault()?.Text;
            }

            return outs;
        }
    }
}
