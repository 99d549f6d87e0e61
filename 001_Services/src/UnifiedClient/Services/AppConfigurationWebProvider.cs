/*
 * Wraps the app configuration API's settings and license endpoints over the named
 * APP_CONFIGURATION_API HTTP client. A bearer token stored by SetBearerToken is attached to each
 * client created afterwards, so it must be set before any call that needs authentication. Every
 * call follows the same pattern: create a client, send, require a success status, and deserialize
 * the body case-insensitively. On any exception it writes the message to the console and returns
 * null.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Utility.Models;
using Microsoft.AspNetCore.WebUtilities;

namespace Selrodex.UnifiedClient.Services;

public class AppConfigurationWebProvider : IAppConfigurationWebProvider
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly string AppSettingsEndpoint = "api/AppSettings";
    private readonly string LicensesEndpoint = "api/licenses";

    /// <summary>
    /// Empty until SetBearerToken is called; while it is empty, requests go out without an
    /// Authorization header.
    /// </summary>
    private string bearerToken = string.Empty;

    /// <summary>
    /// Shared by all response reads so property names match regardless of casing; request bodies
    /// are serialized with default options instead.
    /// </summary>
    private readonly JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions()
    {
        PropertyNameCaseInsensitive = true
    };

    public AppConfigurationWebProvider(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Replaces the token for all later requests. Passing an empty string stops the header from
    /// being added.
    /// </summary>
    public void SetBearerToken(string bearerToken)
    {
        this.bearerToken = bearerToken;
    }

    private HttpClient CreateHttpClient()
    {
        // The factory hands out a new client for each call, so setting the default header here
        // affects only this client and picks up the current token each time.
        HttpClient httpClient = httpClientFactory.CreateClient("APP_CONFIGURATION_API");

        if (!string.IsNullOrEmpty(bearerToken))
        {
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
        }

        return httpClient;
    }

    public async Task<RemoteAppSettings?> GetMyEffectiveAppSettings()
    {
        try
        {
            var httpClient = CreateHttpClient();

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, AppSettingsEndpoint);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            // A JSON null body also yields null, so callers cannot tell it apart from a failed
            // request.
            var collection = await httpResponseMessage.Content.ReadFromJsonAsync<RemoteAppSettings>(jsonSerializerOptions);
            return collection;
        }
        catch (Exception ex)
        {
            // Every kind of failure ends here, including non-success statuses from
            // EnsureSuccessStatusCode. It is reported only to the console, and the method then
            // returns null.
            Console.WriteLine($"AppConfigurationWebProvider::GetAppSettings::Message: {ex.Message}");
        }
        return null;
    }

    /// <summary>
    /// Reads settings from the groups path; the response is deserialized into the same
    /// RemoteAppSettings shape as the caller's own settings.
    /// </summary>
    public async Task<RemoteAppSettings?> GetOrganizationSettings()
    {
        try
        {
            var httpClient = CreateHttpClient();

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"{AppSettingsEndpoint}/groups");
            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            var collection = await httpResponseMessage.Content.ReadFromJsonAsync<RemoteAppSettings>(jsonSerializerOptions);
            return collection;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"AppConfigurationWebProvider::GetAppSettings::Message: {ex.Message}");
        }
        return null;
    }

    public async Task<RemoteAppSettings?> UpdateAppSettings(List<SerializableKeyValuePair> updatedAppSettings)
    {
        try
        {
            var httpClient = CreateHttpClient();

            // Posts the full list of changed key-value pairs as a JSON array to the base settings
            // path, and returns the settings the server sends back.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"{AppSettingsEndpoint}")
            {
                Content = new StringContent(JsonSerializer.Serialize(updatedAppSettings), Encoding.UTF8, "application/json")
            };

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            var collection = await httpResponseMessage.Content.ReadFromJsonAsync<RemoteAppSettings>(jsonSerializerOptions);
            return collection;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"AppConfigurationWebProvider::UpdateAppSettings::Message: {ex.Message}");
        }
        return null;
    }

    public async Task<RemoteAppSettings?> GetAppSettingsForGroupAsync(string groupId)
    {
        try
        {
            var httpClient = CreateHttpClient();

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"{AppSettingsEndpoint}/groups/{groupId}");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            var collection = await httpResponseMessage.Content.ReadFromJsonAsync<RemoteAppSettings>(jsonSerializerOptions);
            return collection;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"AppConfigurationWebProvider::GetAppSettingsForGroupAsync::Message: {ex.Message}");
        }
        return null;
    }

    public async Task<RemoteAppSettings?> UpdateAppSettingsForGroupAsync(string groupId, List<GroupSettingPatch> groupSettingPatches)
    {
        try
        {
            var httpClient = CreateHttpClient();

            // Uses PATCH with a list of group setting patches, unlike the POST used for the
            // caller's own settings, and returns the group's resulting settings.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, $"{AppSettingsEndpoint}/groups/{groupId}")
            {
                Content = new StringContent(JsonSerializer.Serialize(groupSettingPatches), Encoding.UTF8, "application/json")
            };

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            var collection = await httpResponseMessage.Content.ReadFromJsonAsync<RemoteAppSettings>(jsonSerializerOptions);
            return collection;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"AppConfigurationWebProvider::UpdateAppSettingsForGroupAsync::Message: {ex.Message}");
        }
        return null;
    }

    /// <summary>
    /// Requests the license key for one tenant, asking the server to merge default licenses into
    /// the result.
    /// </summary>
    public async Task<LicenseKey?> GetLicenseKey(string tenantId)
    {
        try
        {
            var httpClient = CreateHttpClient();

            var targetEndpoint = $"{LicensesEndpoint}/tenants/{tenantId}";
            // bool.ToString yields True, so for tenant t1 the request path becomes
            // api/licenses/tenants/t1?mergeDefaultLicenses=True.
            targetEndpoint = QueryHelpers.AddQueryString(targetEndpoint, "mergeDefaultLicenses", true.ToString());

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, targetEndpoint);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            httpResponseMessage.EnsureSuccessStatusCode();

            var collection = await httpResponseMessage.Content.ReadFromJsonAsync<LicenseKey>(jsonSerializerOptions);
            return collection;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"AppConfigurationWebProvider::GetLicenseKey::Message: {ex.Message}");
        }
        return null;
    }
}
