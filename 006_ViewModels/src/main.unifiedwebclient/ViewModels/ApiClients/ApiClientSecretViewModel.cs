/*
 * Presents one client secret by copying its id, prefix and value from the service's client list
 * when constructed, and passes reveal, copy and delete actions to the service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Services.ApiClient;
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient
{
    public partial class ApiClientSecretViewModel : ViewModelBase, IApiClientSecretViewModel
    {
        [ObservableProperty]
        private bool isSecretVisible = false;
        private readonly IApiClientService _apiClientService;

        public ApiClientSecretViewModel(IApiClientService apiClientService, string id)
        {
            _apiClientService = apiClientService;
            // The values are read once here, so later changes in the service list do not show up
            // in these properties.
            var client = _apiClientService.Clients.Find(x => x.Secrets.Exists(y => y.Id == id))!;
            // A client with a null Id gives an empty ClientId.
            ClientId = client.Id ?? string.Empty;
            var secret = client.Secrets.Find(x => x.Id == id)!;
            Id = secret.Id;
            SecretPrefix = secret.SecretPrefix;
            Secret = secret.Secret;
        }

        public string Id { get; private set; }
        public string ClientId { get; private set; }
        public string SecretPrefix { get; private set; }
        public string? Secret { get; private set; }
        public bool IsSecretAvailable => !Secret.IsNullOrEmpty();

        [RelayCommand]
        private async Task SecretClickAsync()
        {
            // The first click only reveals the secret; each click after that copies it through the
            // service.
            if (!IsSecretVisible)
            {
                IsSecretVisible = true;
                return;
            }

            await _apiClientService.CopySecret(Id);
        }

        [RelayCommand]
        private async Task DeleteSecretAsync()
        {
            await _apiClientService.DeleteClientSecret(Id);
        }
    }
}
