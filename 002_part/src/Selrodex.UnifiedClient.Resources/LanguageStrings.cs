/*
 * Turns language codes into localized display names in two steps: the table maps a code to a
 * resource key, and Strings.Localizer turns that key into text. GetLanguages applies this to a
 * list of codes and sorts the result for display.
 */
namespace Selrodex.UnifiedClient.Resources
{
    /// <summary>Display names of the languages that calls can be spoken and captioned in.</summary>
    public static class LanguageStrings
    {
        /// <summary>
        /// LanguageCode keeps the code exactly as passed in, untrimmed and in its original case.
        /// </summary>
        public record Language(string LanguageCode, string DisplayName);

        /// <summary>
        /// Values are resource keys, not display text. Lookups ignore case, so "EN-US" and "en-us"
        /// find the same key; "nb" and "no" share one key and so one name.
        /// </summary>
        private static readonly Dictionary<string, string> languageKeys = new(StringComparer.OrdinalIgnoreCase)
        {
            ["ar"] = "Arabic", ["ar-ae"] = "ArabicUAE", ["ar-eg"] = "ArabicEgypt", ["ar-iq"] = "ArabicIraq", ["ar-kw"] = "ArabicKuwait",
            ["ar-qa"] = "ArabicQatar", ["ar-sa"] = "ArabicSaudiArabia",
            ["zh-hans"] = "ChineseSimplified", ["zh-cn"] = "ChineseSimplifiedChina", ["zh-hant"] = "ChineseTraditional",
            ["zh-hk"] = "ChineseTraditionalHongKong", ["zh-tw"] = "ChineseTraditionalTaiwan",
            ["cs"] = "Czech", ["cs-cz"] = "CzechCzechRepublic", ["da"] = "Danish", ["da-dk"] = "DanishDenmark",
            ["nl"] = "Dutch", ["nl-be"] = "DutchBelgium", ["nl-nl"] = "DutchNetherlands",
            ["en"] = "English", ["en-au"] = "EnglishAustralia", ["en-ca"] = "EnglishCanada", ["en-in"] = "EnglishIndia",
            ["en-nz"] = "EnglishNewZealand", ["en-gb"] = "EnglishUnitedKingdom", ["en-us"] = "EnglishUnitedStates",
            ["fi"] = "Finnish", ["fi-fi"] = "FinnishFinland", ["fr"] = "French", ["fr-ca"] = "FrenchCanada", ["fr-fr"] = "FrenchFrance",
            ["de"] = "German", ["de-de"] = "GermanGermany", ["de-ch"] = "GermanSwitzerland", ["el"] = "Greek", ["el-gr"] = "GreekGreece",
            ["he"] = "Hebrew", ["he-il"] = "HebrewIsrael", ["hi"] = "Hindi", ["hi-in"] = "HindiIndia", ["hu"] = "Hungarian", ["hu-hu"] = "HungarianHungary",
            ["ga-ie"] = "IrishIreland", ["it"] = "Italian", ["it-it"] = "ItalianItaly", ["ja"] = "Japanese", ["ja-jp"] = "JapaneseJapan",
            ["ko"] = "Korean", ["ko-kr"] = "KoreanSouthKorea", ["nb"] = "Norwegian", ["no"] = "Norwegian", ["nb-no"] = "NorwegianBokmalNorway",
            ["pl"] = "Polish", ["pl-pl"] = "PolishPoland", ["pt-br"] = "PortugueseBrazil", ["pt-pt"] = "PortuguesePortugal",
            ["ro"] = "Romanian", ["ro-ro"] = "RomanianRomania", ["ru"] = "Russian", ["ru-ru"] = "RussianRussia", ["sk"] = "Slovak", ["sk-sk"] = "SlovakSlovakia",
            ["es"] = "Spanish", ["es-ar"] = "SpanishArgentina", ["es-mx"] = "SpanishMexico", ["es-es"] = "SpanishSpain",
            ["sv"] = "Swedish", ["sv-se"] = "SwedishSweden", ["ta"] = "Tamil", ["ta-in"] = "TamilIndia", ["th"] = "Thai", ["th-th"] = "ThaiThailand",
            ["tr"] = "Turkish", ["tr-tr"] = "TurkishTurkey", ["uk"] = "Ukrainian", ["uk-ua"] = "UkrainianUkraine",
            ["vi"] = "Vietnamese", ["vi-vn"] = "VietnameseVietnam", ["cy"] = "Welsh", ["cy-gb"] = "WelshUnitedKingdom",
        };

        /// <summary>The display name of a language code such as "en-us"; an unknown code is returned as it is.</summary>
        public static string GetStringResourceForLanguageCode(string languageCode)
        {
            // A null, empty or whitespace-only code gives an empty string and is never looked up.
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                return string.Empty;
            }

            // Only the lookup uses the trimmed code. Example: " en-GB " trims to "en-GB", matches
            // "en-gb" and returns the localized "EnglishUnitedKingdom" text; an unknown " xx "
            // comes back unchanged, spaces included.
            return languageKeys.TryGetValue(languageCode.Trim(), out var key) ? Strings.Localizer[key] : languageCode;
        }

        /// <summary>The languages of the given codes with their display names, ordered by name.</summary>
        public static List<Language> GetLanguages(List<string> languageCodes)
        {
            // Blank codes are dropped first and duplicates are kept. The sort by display name
            // follows the current culture, so the order can change with the UI language.
            return languageCodes.Where(code => !string.IsNullOrWhiteSpace(code))
                                .Select(code => new Language(code, GetStringResourceForLanguageCode(code)))
                                .OrderBy(language => language.DisplayName, StringComparer.CurrentCulture)
                                .ToList();
        }
    }
}
