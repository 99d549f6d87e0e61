/*
 * Posts a translation request as JSON to the HTTP client's base address and returns the parsed
 * TranslationResult. Errors are logged, not thrown, so callers get a result of two empty strings
 * when the call fails or the body is null.
 */
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions.Models;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions;

internal class CaptionTranslator
{
    private readonly ILogger _logger;
    private readonly HttpClient _captionTranslationHttpClient;

    public CaptionTranslator(HttpClient captionTranslationHttpClient)
    {
        _logger = Static.Logging.LoggerFactory.CreateLogger<CaptionTranslator>();
        _captionTranslationHttpClient = captionTranslationHttpClient;
    }

    public async Task<TranslationResult> TranslateSpokenTextAsync(string spokenLanguage, string spokenText, string targetCaptionLanguage)
    {
        var translationResult = new TranslationResult(string.Empty, string.Empty);
        try
        {
            var requestBody = new TranslationHttpRequestBody()
            {
                SourceLanguage = spokenLanguage,
                Text = spokenText,
                TargetLanguage = targetCaptionLanguage
            };
            var stringContent = new StringContent(JsonSerializer.Serialize(requestBody), System.Text.Encoding.UTF8, "application/json");
            // An empty request URI sends the POST to the client's BaseAddress, so the injected
            // HttpClient must have one set.
            var httpResponseMessage = await _captionTranslationHttpClient.PostAsync(string.Empty, stringContent);
            // A non-success status throws here and goes to the catch, so the caller gets the empty
            // fallback instead of an exception.
            httpResponseMessage.EnsureSuccessStatusCode();
            var result = await httpResponseMessage.Content.ReadFromJsonAsync<TranslationResult>();
            translationResult = result ?? translationResult;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in TranslateSpokenTextAsync");
        }
        return translationResult;
    }
}
