/*
 * Forwards speech language codes to the communications library's translation-code mapper,
 * unchanged.
 */
namespace Selrodex.UnifiedClient.Services.Call;


public static class ClosedCaptionsLanguages
{
    public static string MapSpeechLanguageCodeToTranslationCode(string bcp47LanguageCode)
    {
        // No validation happens here; null or unknown codes get whatever the library mapper
        // returns.
        return Selrodex.CommunicationsApi.ACS.RazorLib.Language.MapSpeechLanguageCodeToTranslationCode(bcp47LanguageCode);
    }
}
