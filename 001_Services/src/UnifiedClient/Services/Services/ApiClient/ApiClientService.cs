/*
 * Keeps an in-memory list of API clients in step with the client web provider and exposes it to
 * the UI through observable properties. Each remote operation sets IsBusy, calls the provider,
 * patches the local list in place and then raises a change notification for Clients. Failures
 * raise a notification code and are logged instead of being thrown. Clients are looked up by
 * LocalId until they have a server Id, so an entry made by AddClient exists only locally until
 * SaveClient creates it on the server. Read-only properties build links to the auth authority, the
 * Postman collection and the service swagger pages from settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using Microsoft.Extensions.Logging;

using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.ApiClient;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services.Services.ApiClient
{
    public partial class ApiClientService : ServiceBase<ApiClientNotificationCode>, IApiClientService
    {
        private readonly IApiClientWebProvider _apiClientProvider;
        private readonly ILogger<ApiClientService> _logger;
        private readonly IClipboardService _clipboardService;

        /// <summary>
        /// True while a provider call is in progress; every remote method resets it in its finally
        /// block.
        /// </summary>
        [ObservableProperty] private bool isBusy = false;
        /// <summary>
        /// Mutated in place by most methods, which is why they call OnPropertyChanged for Clients
        /// themselves.
        /// </summary>
        [ObservableProperty] private List<Models.ApiClient.ApiClient> clients = new();

        public ApiClientService(
            IBaseServices baseServices,
            ILogger<ApiClientService> logger,
            IApiClientWebProvider apiClientProvider,
            IClipboardService clipboardService)
            : base(baseServices)
        {
            _apiClientProvider = apiClientProvider;
            _logger = logger;
            _clipboardService = clipboardService;
        }

        public async Task Reload()
        {
            IsBusy = true;
            try
            {
                // Replaces the whole list, which drops any local clients that have not been saved
                // yet.
                Clients = (await _apiClientProvider.ListClientsAsync(CancellationToken.None)).ToList();
                OnPropertyChanged(nameof(Clients));
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(ApiClientNotificationCode.GetClientError);
                _logger.LogError(e, "Reload: Failed to get clients: {message}", e.Message);
                // On failure the list is emptied rather than left holding stale entries.
                Clients = new List<Models.ApiClient.ApiClient>();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public string Authority => SettingsProvider.AuthServiceSettings.Oidc.Authority ?? string.Empty;
        public string PostmanCollectionUrl => SettingsProvider.ExternalApplicationSettings.PostmanCollectionUrl;
        /// <summary>
        /// Trailing slashes are trimmed, so an ApiUrl ending in '/' gets a single '/swagger'
        /// appended rather than '//swagger'.
        /// </summary>
        public string MeetingsApiSwaggerUrl => SettingsProvider.ChatServiceSettings.ApiUrl.TrimEnd('/') + "/swagger";
        public string CollectionsApiSwaggerUrl => SettingsProvider.KnowledgeCollectionServiceSettings.KnowledgeCaptureApiUrl.TrimEnd('/') + "/swagger";
        public string IdaApiSwaggerUrl => SettingsProvider.IdaApiSettings.IdaApiUrl.TrimEnd('/') + "/swagger"; 

        public async Task DeleteClient(string clientLocalId)
        {
            var toRemove = Clients.Find(s => s.LocalId == clientLocalId);
            if (toRemove == null)
                return;

            IsBusy = true;
            try
            {
                // A client without a server Id exists only locally and is removed without a
                // request. A refusal from the server is turned into an exception so that it takes
                // the error path.
                if (!string.IsNullOrEmpty(toRemove.Id)
                    && !await _apiClientProvider.DeleteClientAsync(toRemove.Id, CancellationToken.None))
                    throw new InvalidOperationException("Failed to delete client");

                Clients.Remove(toRemove);
                OnPropertyChanged(nameof(Clients));
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(ApiClientNotificationCode.DeleteClientError);
                _logger.LogError(e, "DeleteClient: Failed to delete client: {message}", e.Message);
                // Notifying even on failure lets bound views refresh against the unchanged list.
                OnPropertyChanged(nameof(Clients));
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void AddClient()
        {
            // SaveClient treats this entry as new for as long as its Id is empty.
            Clients.Add(Models.ApiClient.ApiClient.CreateLocal());
            OnPropertyChanged(nameof(Clients));
        }

        public async Task SaveClient(Models.ApiClient.ApiClient client)
        {
            // The passed client is matched by LocalId because unsaved clients have no Id yet;
            // unknown clients are ignored.
            var localClient = Clients.Find(c => c.LocalId == client.LocalId);
            if (localClient == null)
                return;

            // An empty Id selects create; any other value selects update.
            var isNew = string.IsNullOrEmpty(client.Id);

            IsBusy = true;
            try
            {
                var updatedClient = isNew
                    ? await _apiClientProvider.CreateClientAsync(client, CancellationToken.None)
                    : await _apiClientProvider.UpdateClientAsync(client, CancellationToken.None);

                // setting it this way because it's bound to the UI and we don't want to upset it
                localClient.Id = updatedClient.Id;
                localClient.Name = updatedClient.Name;
                localClient.Description = updatedClient.Description;
                localClient.RequirePkce = updatedClient.RequirePkce;
                localClient.AllowedGrantTypes = updatedClient.AllowedGrantTypes;
                localClient.RedirectUris = updatedClient.RedirectUris;
                localClient.PostLogoutRedirectUris = updatedClient.PostLogoutRedirectUris;
                // LastUpdated is stamped locally with the current UTC time rather than taken from
                // the server response.
                localClient.LastUpdated = DateTimeOffset.UtcNow;

                OnPropertyChanged(nameof(Clients));
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(ApiClientNotificationCode.SaveClientError);
                _logger.LogError(e, "SaveClient: Failed to save client: {message}", e.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task AddClientSecret(string clientId)
        {
            // The lookup is by server Id, so secrets can only be added to clients that have
            // already been saved.
            var localClient = Clients.Find(c => c.Id == clientId);
            if (localClient == null)
                return;

            IsBusy = true;
            try
            {
                var newSecret = await _apiClientProvider.CreateSecretAsync(clientId, CancellationToken.None);
                // The new secret is appended locally, so no reload is needed.
                localClient.Secrets.Add(newSecret);

                OnPropertyChanged(nameof(Clients));
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(ApiClientNotificationCode.CreateSecretError);
                _logger.LogError(e, "AddClientSecret: {message}", e.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task DeleteClientSecret(string secretId)
        {
            // The owning client is found by scanning every client's secrets, and a client without
            // a server Id is skipped.
            var localClient = Clients.Find(s => s.Secrets.Exists(x => x.Id == secretId));
            if (localClient?.Id == null)
                return;

            IsBusy = true;
            try
            {
                if (await _apiClientProvider.DeleteSecretAsync(localClient.Id, secretId, CancellationToken.None))
                {
                    localClient.Secrets.RemoveAll(x => x.Id == secretId);
                    OnPropertyChanged(nameof(Clients));
                    return;
                }
                // A false result from the provider is turned into an exception so that it is
                // reported like any other failure.
                throw new InvalidOperationException("Failed to delete secret");
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(ApiClientNotificationCode.DeleteClientError);
                _logger.LogError(e, "DeleteClientSecret: {message}", e.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task CopySecret(string secretId)
        {
            // Searches the secrets of all clients; an unknown id copies nothing.
            var secret = Clients
                .SelectMany(s => s.Secrets)
                .ToList()
                .Find(x => x.Id == secretId);

            if (secret == null)
                return;

            await _clipboardService.SetTextAsync(secret.Secret);
        }
    }
}
