/*
 * Mirrors the app integration service's list of integrations into a bindable collection and turns
 * the service's notifications into user-facing ones. The fetch command only asks the service to
 * load; the service's AppIntegrations property change then drives the remapping. Each notification
 * code is translated into this layer's code plus a localized message before it is raised through
 * NotificationHelper. Dispose detaches the notification handler once.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using AutoMapper;
using System.Diagnostics.CodeAnalysis;
using Selrodex.UnifiedClient.ViewModels.Models.Apps;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.Services.Services.Apps;
using Selrodex.UnifiedClient.Resources;
using NotificationCode = Selrodex.UnifiedClient.ViewModels.Models.Apps.AppIntegrationNotificationCodeDM;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels;
public partial class AppIntegrationViewModel : ViewModelBase<NotificationCode>, IAppIntegrationViewModel
{
    private readonly IAppIntegrationService appIntegrationService;
    private readonly IMapper mapper;

    /// <summary>
    /// Makes repeated Dispose calls do nothing after the first.
    /// </summary>
    private bool disposed = false;

    public AppIntegrationViewModel(IAppIntegrationService appIntegrationService, IMapper mapper)
    {
        this.appIntegrationService = appIntegrationService;
        this.mapper = mapper;
        appIntegrationService.RegisterPropertyChangedCallback(s => s.AppIntegrations, AppIntegrations_CollectionChanged);
        appIntegrationService.NotificationRaised += AppIntegrationService_NotificationRaised;
    }

    [ObservableProperty]
    [property: MemberNotNull(nameof(appIntegrations))]
    private ObservableCollection<AppIntegrationDM> appIntegrations = [];

    [RelayCommand()]
    protected async Task GetAppIntegrationsAsync()
    {
        if (IsBusy)
        {
            return;
        }

        try
        {
            IsBusy = true;

            // The results arrive through the AppIntegrations property callback rather than as a
            // return value. Errors are written to the console and not rethrown.
            await appIntegrationService.GetAppIntegrations();           
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception source: {0}", ex.Source);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void AppIntegrationService_NotificationRaised(NotificationArgs<AppIntegrationNotificationCode, object?> args)
    {
        if (args == null)
        {
            return;
        }

        // These defaults apply to any code not matched below: a generic error with the
        // retrieving-workflows message.
        var eventCode = NotificationCode.GenericError;
        var eventMessage = Strings.RetrievingWorkflows;

        switch (args.Code)
        {
            case AppIntegrationNotificationCode.AuthorizationError:
                eventCode = NotificationCode.AuthorizationError;
                eventMessage = Strings.AppIntegrationUnauthorized;
                break;
            case AppIntegrationNotificationCode.NetworkError:
                eventCode = NotificationCode.ErrorGettingFile;
                // The status code from the payload is appended to the message; if the payload is
                // not network-error details, nothing is appended.
                eventMessage = $"{Strings.CantLoadAppsData}{(args?.Payload as AppIntegrationNetworkErrorDetails)?.StatusCode}";
                break;
        }

        Console.WriteLine($"Problem retrieving JSON file: {eventCode} {eventMessage}");

        // Falls back to Error severity when the notification carries none.
        var severity = args?.Severity ?? NotificationSeverity.Error;

        NotificationHelper.Raise(severity, eventCode, eventMessage);
    }

    private void AppIntegrations_CollectionChanged()
    {
        // Replaces the whole collection with a freshly mapped copy instead of updating items in
        // place.
        AppIntegrations = mapper.Map<ObservableCollection<AppIntegrationDM>>(appIntegrationService.AppIntegrations);
        OnPropertyChanged(nameof(AppIntegrations));
    }

    #region IDisposable Support
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            appIntegrationService.NotificationRaised -= AppIntegrationService_NotificationRaised;
        }

        disposed = true;
    }
    #endregion IDisposable Support
}
