using System;

namespace eaSieAppPlatforms.Services
{
    /// <summary>
    /// Maps language codes to locales and splits locale strings into parts.
    /// </summary>
    public static class SettingsConverter
    {
        public static readonly string LangKeyEnglish = "English";
        public static readonly string LangValEnglish = "en";
        public static readonly string LangValLocaleEnglish = "en-US";
        public static readonly string LangKeyGerman = "Deutsch";
        public static readonly string LangValGerman = "de";
        public static readonly string LangValLocaleGerman = "de-DE";

        /// <summary>
        /// Only an exact, case-sensitive "de" gives "de-DE"; anything else, including null, "DE" or
        /// "fr", gives "en-US".
        /// </summary>
        public static string ConvertToLocale(string language)
        {
            if (SettingsConverter.LangValGerman == language)
            {
                return SettingsConverter.LangValLocaleGerman;
            }

            return SettingsConverter.LangValLocaleEnglish;
        }

        /// <summary>
        /// Splits a locale string into language and country part, separated by a dash: "de-DE" or "en-US"
        /// </summary>
        /// <example>"de-DE" => ("de","DE")
        /// "en-US" => ("en","US")</example>
        /// <param name="locale"></param>
        /// <returns></returns>
        public static  (string language, string countryOrRegion) GetLocaleParts(this string locale)
        {
            // "de-DE" gives ("de", "DE"); "en" or a three-part "zh-Hant-TW" returns the whole
            // string with an empty region; null gives (null, "").
            var parts = locale?.Split('-');
            if (parts != null && parts.Length == 2)
                return (parts[0], parts[1]);

            return (locale, string.Empty);
        }
    }
}
