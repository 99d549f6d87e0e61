/*
 * Turns a speech language tag into a translation code: a case-insensitive table first, else the
 * primary subtag.
 */
using System;
using System.Collections.Generic;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public static class Language
{
    /// <summary>
    /// Entries like "fr-ca" keep a region that the fallback would drop.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> LanguageTranslationSpecialMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["zh-cn"] = "zh-Hans",
        ["zh-cn-shandong"] = "zh-Hans",
        ["zh-cn-sichuan"] = "zh-Hans",
        ["zh-hk"] = "zh-Hant",
        ["zh-tw"] = "zh-Hant",
        ["fr-ca"] = "fr-ca",
        ["pt-pt"] = "pt-pt",
        ["sr-rs"] = "sr-Cyrl"
    };

    public static string MapSpeechLanguageCodeToTranslationCode(string bcp47LanguageCode)
    {
        if (LanguageTranslationSpecialMapping.TryGetValue(bcp47LanguageCode, out var mappedLanguage))
        {
            return mappedLanguage;
        }

        // Example: "de-DE" isn't listed, so it splits into "de" and "DE", and "de" is returned.
        var parts = bcp47LanguageCode.Split('-');
        if (parts.Length == 0)
        {
            return null;
        }

        return parts[0];
    }
}
