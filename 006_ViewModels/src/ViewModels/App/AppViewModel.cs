/*
 * Tracks whether the device has reached the internet at any point since this view model was
 * created, and passes navigation paths through to the app service. The flag is seeded from the
 * connectivity service's initial state and latched by the first change event that reports internet
 * access.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class AppViewModel : ViewModelBase, IAppViewModel
{
    private readonly IAppService _appService;
    private readonly IConnectivityService _connectivityService;

    [ObservableProperty]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "Needs public setter for WhenAny support")]
    private bool _connectedToInternetAfterAppBoot;

    public AppViewModel(IAppService appService,
                        IConnectivityService connectivityService)
    {
        _appService = appService;
        _connectivityService = connectivityService;
        // Seeded from InitiallyConnected so a device already online at startup counts as connected
        // without waiting for an event.
        _connectedToInternetAfterAppBoot = _connectivityService.InitiallyConnected;

        _connectivityService.ConnectivityChanged += HandleConnectivityChanged;
    }

    ~AppViewModel()
    {
        _connectivityService.ConnectivityChanged -= HandleConnectivityChanged;
    }

    [RelayCommand]
    public void ConfigureNavigationState(string navPath)
    {
        _appService.ConfigureNavigationState(navPath);
    }

    private void HandleConnectivityChanged(object? sender, LSConnectivityChangedEventArgs args)
    {
        // Once true, the flag never goes back to false, so later drops are ignored; for example,
        // events of Internet then None leave it true.
        if (!ConnectedToInternetAfterAppBoot)
        {
            ConnectedToInternetAfterAppBoot = args.NetworkAccess == LSNetworkAccess.Internet;
        }
    }
}
