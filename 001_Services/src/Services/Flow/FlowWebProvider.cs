using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Selrodex.UnifiedClient.Services.Models.Flow;

namespace Selrodex.UnifiedClient.Services.Api.Flow;

/// <summary>
/// Web Provider to Handle the HTTPClient and Peform the get operations for flow data.
/// </summary>
public class FlowWebProvider : IFlowWebProvider
{
    private readonly HttpClient httpClient;
    private readonly ISettingsProvider settingsProvider;
    private readonly IAccessTokenProvider accessTokenProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="FlowWebProvider"/> class.
    /// </summary>
    /// <param name="httpClientFactory">Factory for creating HttClient.</param>
    /// <param name="settingsProvider">Settings provider to pull FlowService information.</param>
    /// <param name="accessTokenProvider">Provider to hold the auth information to get the access token.</param>
    public FlowWebProvider(
        IHttpClientFactory httpClientFactory,
        ISettingsProvider settingsProvider,
        IAccessTokenProvider accessTokenProvider)
    {
        httpClient = httpClientFactory.CreateClient("FLOW_REST_API");
        this.settingsProvider = settingsProvider;
        this.accessTokenProvider = accessTokenProvider;
    }

    /// <inheritdoc/>
    public async Task<List<ScheduledJob>?> GetJobsAsync()
    {
        return await GetFromJsonWithTokenAsync<List<ScheduledJob>>(settingsProvider.FlowServiceSettings.JobsApiUrl);
    }

    /// <inheritdoc/>
    public async Task<List<FlowUser>?> GetUsersAsync()
    {
        return await GetFromJsonWithTokenAsync<List<FlowUser>>(settingsProvider.FlowServiceSettings.UserApiUrl);
    }

    /// <inheritdoc/>
    public async Task<List<Workflow>?> GetWorkflowsAsync()
    {
        return await GetFromJsonWithTokenAsync<List<Workflow>>(settingsProvider.FlowServiceSettings.WorkflowApiUrl);
    }

    private async Task<T?> GetFromJsonWithTokenAsync<T>(string apiUrl)
    {
        string? accessToken = await accessTokenProvider.GetAccessTokenAsync(IdentityType.Flow);
        HttpRequestMessage requestMessage = new (HttpMethod.Get, apiUrl);

        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        HttpResponseMessage httpResponse = await httpClient.SendAsync(requestMessage);
        if (httpResponse.IsSuccessStatusCode)
        {
            return await httpResponse.Content.ReadFromJsonAsync<T?>();
        }

        throw new HttpRequestException(null, null, httpResponse.StatusCode);
    }
}
