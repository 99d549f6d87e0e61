/*
 * Contract for the API client settings screen: the client list, authority and documentation URLs,
 * plus a synchronous add command and an async load command.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Models.ApiClient;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.ApiClient;

public interface IApiClientSettingsViewModel : IViewModelBase<ApiClientNotificationCode>, INotifyPropertyChanged
{
    #region Properties

    /// <summary>
    /// A plain List raises no collection change events, so added or removed clients reach bindings
    /// only through PropertyChanged for ApiClients.
    /// </summary>
    List<IApiClientViewModel> ApiClients { get; }

    string Authority { get; }

    bool IsCreateNewEnabled { get; }

    string PostmanCollectionUrl { get; }
    string MeetingsApiSwaggerUrl { get; }
    string CollectionsApiSwaggerUrl { get; }
    string IdaApiSwaggerUrl { get; }

    #endregion

    #region Commands

    IRelayCommand AddNewCommand { get; }

    IAsyncRelayCommand LoadCommand { get; }

    #endregion
}
