/*
 * Contract for the remote API that creates, lists, updates and deletes API clients and creates or
 * deletes their secrets, each call cancellable. Deletes report success as a bool, while creates
 * and updates return the resulting model.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Net.Http.Json;

namespace Selrodex.UnifiedClient.Services.Services.ApiClient;

public interface IApiClientWebProvider
{
    //
    // Clients
    //
    Task<Models.ApiClient.ApiClient> CreateClientAsync(Models.ApiClient.ApiClient newClient, CancellationToken cancellationToken);
    Task<IEnumerable<Models.ApiClient.ApiClient>> ListClientsAsync(CancellationToken cancellationToken);
    Task<bool> DeleteClientAsync(string clientId, CancellationToken cancellationToken);
    Task<Models.ApiClient.ApiClient> UpdateClientAsync(Models.ApiClient.ApiClient client, CancellationToken cancellationToken);
    //
    // Secrets
    //
    Task<Models.ApiClient.ApiClientSecret> CreateSecretAsync(string clientId, CancellationToken cancellationToken);
    /// <summary>
    /// Needs the owning client's id as well as the secret id.
    /// </summary>
    Task<bool> DeleteSecretAsync(string clientId, string secretId, CancellationToken cancellationToken);
}
