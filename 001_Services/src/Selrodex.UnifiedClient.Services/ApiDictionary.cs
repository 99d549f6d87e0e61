/*
 * Registers one named HttpClient per entry of ApiNames, so callers get one with, for example,
 * CreateClient("GRAPH_APP_API"). Each client's base address comes from the configuration value
 * under that same name, read when the client is created.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Selrodex.UnifiedClient.Services;

public static class ApiDictionary
{
    public static readonly IReadOnlyList<string> ApiNames =
    [
        "APP_CONFIGURATION_API", "ACS_API", "CHAT_SERVICE_API", "USERS_API", "GROUPS_API", "MEETING_API",
        "KNOWLEDGE_COLLECTIONS_REST_API", "PUSH_NOTIFICATIONS_API", "AUTH_TOKEN_API", "ONSIGHT_API", "INDEX_API",
        "CLIENT_API", "CALL_CONTAINER_MAPS_API", "CALL_RECORDING_API", "CAPTION_INGEST_API", "CAPTION_TRANSLATION_API",
        "TIMESTAMP_API", "GRAPH_USER_API", "GRAPH_APP_API", "IDA_API", "FLOW_REST_API", "WORKSPACE_REST_API", "DOCLINK_API"
    ];

    /// <summary>
    /// The configuration key is the API name unchanged, so ACS_API reads configuration["ACS_API"].
    /// </summary>
    public static string GetSettingKey(string apiName) => apiName;

    /// <summary>Registers a named HttpClient for every API, its base address read from configuration.</summary>
    public static IServiceCollection AddApiHttpClients(this IServiceCollection services)
    {
        foreach (var apiName in ApiNames)
        {
            // Each foreach iteration has its own apiName, so every client's lambda reads its own
            // key.
            services.AddHttpClient(apiName, (serviceProvider, httpClient) =>
            {
                var configured = serviceProvider.GetRequiredService<IConfiguration>()[GetSettingKey(apiName)];
                // A missing or relative value leaves BaseAddress unset, so relative request paths
                // on that client then fail.
                if (Uri.TryCreate(configured, UriKind.Absolute, out var baseAddress))
                {
                    httpClient.BaseAddress = baseAddress;
                }
            });
        }

        return services;
    }
}
