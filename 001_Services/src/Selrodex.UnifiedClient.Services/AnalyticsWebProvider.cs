/*
 * Reads Power BI profiles, workspaces, reports and dashboards, creates embed tokens, and fetches a
 * string list from the APP_CONFIGURATION_API client. GetClientAsync comes first. It gets a token
 * for the Power BI scope from the client-credential provider, stores it in AccessToken and builds
 * the PowerBIClient that the other Power BI methods take. Every API call passes the token of one
 * shared CancellationTokenSource. Cancel trips that source and clears AccessToken, and the next
 * GetClientAsync puts a fresh source in its place.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;

namespace Selrodex.UnifiedClient.Services;

public class AnalyticsWebProvider : IAnalyticsProvider
{
    private static readonly string[] PowerBIScopes = ["https://analysis.windows.net/powerbi/api/.default"];
    private const string ReportsEndpoint = "api/analytics/reports";
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientCredentialTokenProvider _tokenProvider;
    /// <summary>
    /// Not readonly because a cancelled source cannot be reset; GetClientAsync replaces it instead.
    /// </summary>
    private CancellationTokenSource _cancellation = new();

    public AnalyticsWebProvider(IHttpClientFactory httpClientFactory, IClientCredentialTokenProvider tokenProvider)
    {
        _httpClientFactory = httpClientFactory;
        _tokenProvider = tokenProvider;
    }

    public string AccessToken { get; private set; } = string.Empty;

    public bool IsCancelled => _cancellation.IsCancellationRequested;

    /// <summary>
    /// Calls started after this also fail with cancellation until GetClientAsync swaps in a new
    /// source.
    /// </summary>
    public void Cancel()
    {
        _cancellation.Cancel();
        AccessToken = string.Empty;
    }

    public async Task<PowerBIClient?> GetClientAsync(string powerBIUrl)
    {
        if (_cancellation.IsCancellationRequested)
        {
            _cancellation = new CancellationTokenSource();
        }

        // A null or empty token returns null and keeps any earlier AccessToken value.
        var token = await _tokenProvider.GetAccessTokenAsync(PowerBIScopes);
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        AccessToken = token;
        // The Uri constructor throws if powerBIUrl is not an absolute URI.
        return new PowerBIClient(new Uri(powerBIUrl), new TokenCredentials(token, "Bearer"));
    }

    public async Task<ServicePrincipalProfile?> GetProfileAsync(PowerBIClient client, string profileName)
    {
        var profiles = await client.Profiles.GetProfilesAsync(_cancellation.Token);
        // Matches the display name case-insensitively and returns the first match in the returned
        // order, or null.
        return profiles.Value.FirstOrDefault(p => string.Equals(p.DisplayName, profileName, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<Group?> GetWorkspaceAsync(PowerBIClient client, string workspaceName)
    {
        // Filters by exact name on the server, with quotes doubled for the OData literal: Sales'24
        // becomes name eq 'Sales''24'. Returns the first group or null.
        var groups = await client.Groups.GetGroupsAsync($"name eq '{workspaceName.Replace("'", "''")}'", _cancellation.Token);
        return groups.Value.FirstOrDefault();
    }

    public async Task<Reports?> GetReportsAsync(PowerBIClient client, Group workspace) =>
        await client.Reports.GetReportsInGroupAsync(workspace.Id, _cancellation.Token);

    public async Task<Dashboards?> GetDashboardsAsync(PowerBIClient client, Group workspace) =>
        await client.Dashboards.GetDashboardsInGroupAsync(workspace.Id, _cancellation.Token);

    public async Task<EmbedToken?> GetReportEmbedTokenAsync(PowerBIClient client, Report report, Group workspace, string username)
    {
        // An identity naming the user and the report's dataset is sent only when the report has a
        // dataset; otherwise identities is null.
        var identities = string.IsNullOrEmpty(report.DatasetId)
            ? null
            : new List<EffectiveIdentity> { new(username, new List<string> { report.DatasetId }) };
        var request = new GenerateTokenRequest("View", report.DatasetId, identities);
        return await client.Reports.GenerateTokenInGroupAsync(workspace.Id, report.Id, request, _cancellation.Token);
    }

    public async Task<EmbedToken?> GetDashboardEmbedTokenAsync(PowerBIClient client, Dashboard dashboard, Group workspace, string username) =>
        await client.Dashboards.GenerateTokenInGroupAsync(workspace.Id, dashboard.Id, new GenerateTokenRequest("View"), _cancellation.Token);

    /// <summary>
    /// Builds a URL such as api/analytics/reports?environment=dev&amp;reportType=x with encoded
    /// values, relative to that client's base address. A failing status throws
    /// HttpRequestException.
    /// </summary>
    public async Task<List<string>?> GetDatabaseReportsAsync(string environment, string reportType)
    {
        var url = QueryHelpers.AddQueryString(ReportsEndpoint, new Dictionary<string, string?>
        {
            ["environment"] = environment,
            ["reportType"] = reportType
        });
        var httpClient = _httpClientFactory.CreateClient("APP_CONFIGURATION_API");
        return await httpClient.GetFromJsonAsync<List<string>>(url, _cancellation.Token);
    }
}
