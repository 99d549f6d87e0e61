/*
 * Contract for a service that keeps a list of API clients, exposes an authority, reference URLs
 * and a busy flag, and edits clients and their secrets. It extends IServiceBase typed with
 * ApiClientNotificationCode.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.Services.Models.ApiClient;

namespace Selrodex.UnifiedClient.Services.Services.ApiClient;

public interface IApiClientService :
    IServiceBase<ApiClientNotificationCode>
{
    List<Models.ApiClient.ApiClient> Clients { get; }
    string Authority { get; }
    string PostmanCollectionUrl { get; }
    string MeetingsApiSwaggerUrl { get; }
    string CollectionsApiSwaggerUrl { get; }
    string IdaApiSwaggerUrl { get; }
    bool IsBusy { get; }

    /// <summary>
    /// Returns no task, unlike the other editing calls.
    /// </summary>
    void AddClient();
    Task SaveClient(Models.ApiClient.ApiClient client);
    /// <summary>
    /// Takes a local id, whereas the secret calls take a client id or a secret id.
    /// </summary>
    Task DeleteClient(string clientLocalId);
    Task AddClientSecret(string clientId);
    Task DeleteClientSecret(string secretId);
    Task CopySecret(string secretId);
    Task Reload();
}
