// Stand-in for the Microsoft.PowerBI.Api package: PowerBIClient calling the Power BI REST API (v1.0/myorg) at the base URI it is given.
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;

namespace Microsoft.PowerBI.Api;

public class PowerBIClient : IDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public PowerBIClient(Uri baseUri, ServiceClientCredentials credentials)
    {
        BaseUri = baseUri;
        Credentials = credentials;
        Profiles = new ProfilesOperations(this);
        Groups = new GroupsOperations(this);
        Reports = new ReportsOperations(this);
        Dashboards = new DashboardsOperations(this);
    }

    public Uri BaseUri { get; }
    public ServiceClientCredentials Credentials { get; }
    public HttpClient HttpClient { get; } = new();
    public ProfilesOperations Profiles { get; }
    public GroupsOperations Groups { get; }
    public ReportsOperations Reports { get; }
    public DashboardsOperations Dashboards { get; }

    public void Dispose() => HttpClient.Dispose();

    internal async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, new Uri(new Uri(BaseUri.AbsoluteUri.TrimEnd('/') + "/"), path));
        if (body != null)
            request.Content = JsonContent.Create(body, options: Json);
        await Credentials.ProcessHttpRequestAsync(request, cancellationToken);

        using var response = await HttpClient.SendAsync(request, cancellationToken);
        // A failed status throws HttpRequestException here, whereas the library's operations throw
        // HttpOperationException carrying the request and response.
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken))!;
    }
}

public class ProfilesOperations(PowerBIClient client)
{
    public Task<ServicePrincipalProfiles> GetProfilesAsync(CancellationToken cancellationToken = default) =>
        client.SendAsync<ServicePrincipalProfiles>(HttpMethod.Get, "v1.0/myorg/profiles", null, cancellationToken);
}

public class GroupsOperations(PowerBIClient client)
{
    /// <summary>
    /// Only the filter option exists here, while the library's GetGroupsAsync also takes top and
    /// skip.
    /// </summary>
    public Task<Groups> GetGroupsAsync(string? filter = null, CancellationToken cancellationToken = default) =>
        client.SendAsync<Groups>(HttpMethod.Get,
            "v1.0/myorg/groups" + (filter == null ? string.Empty : "?$filter=" + Uri.EscapeDataString(filter)), null, cancellationToken);
}

public class ReportsOperations(PowerBIClient client)
{
    public Task<Reports> GetReportsInGroupAsync(Guid groupId, CancellationToken cancellationToken = default) =>
        client.SendAsync<Reports>(HttpMethod.Get, $"v1.0/myorg/groups/{groupId}/reports", null, cancellationToken);

    public Task<EmbedToken> GenerateTokenInGroupAsync(Guid groupId, Guid reportId, GenerateTokenRequest requestParameters,
        CancellationToken cancellationToken = default) =>
        client.SendAsync<EmbedToken>(HttpMethod.Post, $"v1.0/myorg/groups/{groupId}/reports/{reportId}/GenerateToken",
            requestParameters, cancellationToken);
}

public class DashboardsOperations(PowerBIClient client)
{
    public Task<Dashboards> GetDashboardsInGroupAsync(Guid groupId, CancellationToken cancellationToken = default) =>
        client.SendAsync<Dashboards>(HttpMethod.Get, $"v1.0/myorg/groups/{groupId}/dashboards", null, cancellationToken);

    public Task<EmbedToken> GenerateTokenInGroupAsync(Guid groupId, Guid dashboardId, GenerateTokenRequest requestParameters,
        CancellationToken cancellationToken = default) =>
        client.SendAsync<EmbedToken>(HttpMethod.Post, $"v1.0/myorg/groups/{groupId}/dashboards/{dashboardId}/GenerateToken",
            requestParameters, cancellationToken);
}
