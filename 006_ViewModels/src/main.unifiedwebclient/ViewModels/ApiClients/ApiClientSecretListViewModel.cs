/*
 * Keeps a list of secret view models in step with the secrets of one API client, which is found in
 * the service's client list by its local id. The constructor builds the first list. It then
 * registers a callback for changes to the service's Clients that compares secret ids and adds or
 * removes entries. Each change replaces ApiClientSecrets with a new list so that a change
 * notification is raised.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Models.ApiClient;
using Selrodex.UnifiedClient.Services.Services.ApiClient;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient
{
    public partial class ApiClientSecretListViewModel : ViewModelBase, IApiClientSecretListViewModel
    {
        [ObservableProperty]
        private IEnumerable<IApiClientSecretViewModel> apiClientSecrets = [];
        private readonly IApiClientService _apiClientService;

        public ApiClientSecretListViewModel(IApiClientService apiClientService, string clientLocalId)
        {
            _apiClientService = apiClientService;
            LocalClientId = clientLocalId;
            var client = RemoteClient;
            // Each secret gets its own view model, which looks its data up again by id.
            ApiClientSecrets = client!.Secrets.Select(x => new ApiClientSecretViewModel(apiClientService, x.Id)).ToList();
            apiClientService.RegisterPropertyChangedCallback(nameof(IApiClientService.Clients), () =>
            {
                client = RemoteClient;
                if (client == null) return;
                var currentIds = ApiClientSecrets.Select(x => x.Id);
                var remoteIds = client.Secrets.Select(x => x.Id);
                var deletedIds = currentIds.Where(x => !remoteIds.Contains(x));
                var addedIds = remoteIds.Where(x => !currentIds.Contains(x));

                // Returning early leaves ApiClientSecrets untouched, so no change notification is
                // raised when the ids already match.
                if (deletedIds.Count() + addedIds.Count() == 0)
                {
                    return;
                }

                // A copy is changed, so the old sequence that addedIds and deletedIds read from
                // stays as it was while they are evaluated.
                var currentList = ApiClientSecrets.ToList();

                addedIds.ToList().ForEach(x => currentList.Add(new ApiClientSecretViewModel(_apiClientService, x)));
                currentList.RemoveAll(x => deletedIds.Contains(x.Id));
                ApiClientSecrets = currentList;
            });

            this.Bind(x => x.IsBusy, apiClientService, x => x.IsBusy);
        }

        private Selrodex.UnifiedClient.Services.Models.ApiClient.ApiClient? RemoteClient => _apiClientService.Clients.Find(x => x.LocalId == LocalClientId);
        public string LocalClientId { get; set; }
        public bool IsCreateNewEnabled
        {
            get
            {
                // This is enabled only when the client has a non-empty Id, has fewer than 10
                // secrets and the view model is not busy. With 9 secrets it is true and with 10 it
                // is false. A missing client gives null, which is not equal to false.
                return RemoteClient?.Id?.IsNullOrEmpty() == false && ApiClientSecrets.Count() < 10 && IsNotBusy;
            }
        }

        [RelayCommand]
        private async Task AddNewAsync()
        {
            // This only asks the service to add a secret; this view model's list changes only
            // through the Clients callback.
            var client = RemoteClient;
            if (client == null) return;
            await _apiClientService.AddClientSecret(client.Id);
        }
    }
}
