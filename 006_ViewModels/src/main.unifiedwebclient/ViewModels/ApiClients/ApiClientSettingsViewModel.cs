/*
 * Drives the API client settings page. It mirrors the service's client list as one view model per
 * client, reloads when the signed-in user's tenant administrator status changes, and turns service
 * error notifications into error messages. IsBusy starts true and is cleared only when the reload
 * in LoadAsync finishes. Creating a client is allowed only while no client is listed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.ApiClient;
using Selrodex.UnifiedClient.Services.Services.ApiClient;
using Selrodex.UnifiedClient.Utility.Notification;
using static Selrodex.UnifiedClient.Resources.Strings;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient
{
    public partial class ApiClientSettingsViewModel : ViewModelBase<ApiClientNotificationCode>, IApiClientSettingsViewModel
    {
        [ObservableProperty]
        private List<IApiClientViewModel> apiClients = new List<IApiClientViewModel>();
        private readonly IApiClientService _apiClientService;
        private readonly IAuthService _authService;
        /// <summary>
        /// This starts false, so a user who is not a tenant administrator triggers no reload, while
        /// the first administrator user does.
        /// </summary>
        private bool _isTenantAdministrator = false;

        public ApiClientSettingsViewModel(IApiClientService apiClientService, IAuthService authService)
        {
            _apiClientService = apiClientService;
            _authService = authService;
            IsBusy = true;
            apiClientService.RegisterPropertyChangedCallback(nameof(IApiClientService.Clients), () =>
            {
                // Clients are matched by LocalId. For current [A, B] and remote [B, C], C is added
                // and A removed, giving [B, C].
                var currentIds = ApiClients.Select(x => x.LocalId).ToList();
                var remoteIds = apiClientService.Clients.Select(x => x.LocalId).ToList();
                var deletedIds = currentIds.Where(x => !remoteIds.Contains(x)).ToList();
                var addedIds = remoteIds.Where(x => !currentIds.Contains(x)).ToList();

                addedIds.ToList().ForEach(x => ApiClients.Add(new ApiClientViewModel(_apiClientService, x)));
                // ApiClients is changed in place, so the generated setter does not run. The
                // notification below has to be raised by hand, and only when something was added
                // or removed.
                ApiClients.RemoveAll(x => deletedIds.Contains(x.LocalId));

                if ((deletedIds.Count + addedIds.Count) != 0)
                {
                    OnPropertyChanged(nameof(ApiClients));
                }
            });
            authService.RegisterPropertyChangedCallback(nameof(IAuthService.User), () =>
            {
                var newIsTenantAdministrator = _authService.User?.IsTenantAdministrator ?? false;
                if (newIsTenantAdministrator != _isTenantAdministrator)
                {
                    _isTenantAdministrator = newIsTenantAdministrator;
                    // A reload runs each time the administrator flag flips, in either direction.
                    LoadCommand.Execute(null);
                }
            });

            apiClientService.NotificationRaised += ApiClientService_NotificationRaised;
        }

        private void ApiClientService_NotificationRaised(NotificationArgs<ApiClientNotificationCode, object>? args)
        {
            if (args != null)
            {
                // Codes without a case raise no error message.
                switch (args.Code)
                {
                    case ApiClientNotificationCode.GetClientError:
                        NotificationHelper.RaiseError(args.Code, FailedToRetrieveApiClient);
                        break;
                    case ApiClientNotificationCode.SaveClientError:
                        NotificationHelper.RaiseError(args.Code, FailedToCreateApiClient);
                        break;
                    case ApiClientNotificationCode.DeleteClientError:
                        NotificationHelper.RaiseError(args.Code, FailedToDeleteApiClient);
                        break;
                    case ApiClientNotificationCode.DeleteSecretError:
                        NotificationHelper.RaiseError(args.Code, FailedToDeleteApiClientSecret);
                        break;
                    case ApiClientNotificationCode.CreateSecretError:
                        NotificationHelper.RaiseError(args.Code, FailedToCreateApiClientSecret);
                        break;
                    default:
                        break;
                }
                // Any non-null notification re-notifies ApiClients, whatever its code.
                OnPropertyChanged(nameof(ApiClients));
            }
        }

        /// <summary>
        /// True only while no client is listed and the view model is not busy.
        /// </summary>
        public bool IsCreateNewEnabled => ApiClients.Count == 0 && IsNotBusy;
        public string Authority => _apiClientService.Authority;
        public string PostmanCollectionUrl => _apiClientService.PostmanCollectionUrl;
        public string MeetingsApiSwaggerUrl => _apiClientService.MeetingsApiSwaggerUrl;
        public string CollectionsApiSwaggerUrl => _apiClientService.CollectionsApiSwaggerUrl;
        public string IdaApiSwaggerUrl => _apiClientService.IdaApiSwaggerUrl;

        [RelayCommand]
        private void AddNew()
        {
            _apiClientService.AddClient();
        }

        [RelayCommand]
        private async Task LoadAsync()
        {
            // The continuation clears IsBusy on the default scheduler whether Reload completes or
            // faults. The continuation is the task being awaited, so a fault from Reload is not
            // rethrown here.
            await _apiClientService.Reload()
                .ContinueWith(x =>
                {
                    IsBusy = false;
                }, TaskScheduler.Default);
        }
    }
}
