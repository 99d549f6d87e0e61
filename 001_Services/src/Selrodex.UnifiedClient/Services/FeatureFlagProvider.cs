/*
 * Queries the feature flag API through the named APP_CONFIGURATION_API client, either for all
 * flags at once or for a single flag. Both calls use relative paths resolved against that client's
 * base address. Any failure is logged and treated as non-fatal, falling back to an empty
 * dictionary or false.
 */
using System.Net.Http.Json;
using System.Text.Json;

using Selrodex.UnifiedClient.Services.Models.AppConfiguration;

using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public class FeatureFlagProvider : IFeatureFlagProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<FeatureFlagProvider> _logger;
    private readonly string FeatureFlagEndpoint = "api/FeatureFlag";

    public FeatureFlagProvider(IHttpClientFactory httpClientFactory, ILogger<FeatureFlagProvider> logger)
    {
        _httpClient = httpClientFactory.CreateClient("APP_CONFIGURATION_API");
        _logger = logger;
    }

    public async Task<Dictionary<string, bool>> GetAllFeatureFlagsAsync()
    {
        var allFeatureFlags = new Dictionary<string, bool>();
        try
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"{FeatureFlagEndpoint}" ?? "");

            var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            var featureFlagStatuses = await httpResponseMessage.Content.ReadFromJsonAsync<List<FeatureFlagStatus>>();
            if (featureFlagStatuses != null)
            {
                foreach (var resp in featureFlagStatuses)
                {
                    // The indexer overwrites rather than throws on duplicates, so a later entry
                    // with the same name wins.
                    allFeatureFlags[resp.Name] = resp.Enabled;
                }
                return allFeatureFlags;
            }
        }
        catch (Exception ex)
        {
            // After any exception the dictionary is still returned. Callers see it empty when the
            // request, the status check or the parsing failed.
            _logger.LogError(ex, "Problem retrieving all feature flags {Message}", ex.Message);
        }

        return allFeatureFlags;
    }

    public async Task<bool> IsEnabledAsync(string feature)
    {
        try
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"{FeatureFlagEndpoint}/{feature}");

            var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            var featureFlagStatus = await httpResponseMessage.Content.ReadFromJsonAsync<FeatureFlagStatus>();
            // A JSON null body yields false, just like a non-success status or any exception, so
            // an unknown flag reads as disabled.
            return featureFlagStatus?.Enabled ?? false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Problem retriving feature flag {Feature} Message: {Message}", feature, ex.Message);
        }

        return false;
    }
}
