/*
 * Contract for a view model that keeps an observable list of app integrations, loads them through
 * an async command, and raises AppIntegrationNotificationCodeDM notifications.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models.Apps;
using System.Collections.ObjectModel;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAppIntegrationViewModel : IViewModelBase, INotificationRaiser<AppIntegrationNotificationCodeDM>
{
    /// <summary>
    /// The setter lets callers replace the whole collection, not just change its items.
    /// </summary>
    ObservableCollection<AppIntegrationDM> AppIntegrations { get; set;}

    IAsyncRelayCommand GetAppIntegrationsCommand { get; }
}
