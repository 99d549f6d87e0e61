/*
 * Tracks whether an "Ida" license is present. It listens on the messenger for app-configuration
 * messages and asks the configuration service once configuration is reported as done. Dispose
 * undoes the messenger registration made in the constructor, using the standard dispose pattern
 * with a finalizer.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Microsoft.Extensions.DependencyInjection;

namespace Selrodex.UnifiedClient.Services;

public partial class AskIdaService : ServiceBase<ChatNotificationCode>, IAskIdaService
{
    private readonly IAppConfigurationService _appConfigurationService;

    [ObservableProperty]
    private bool _hasIda;

    private bool _disposedValue;

    public AskIdaService(IBaseServices baseServices, IAppConfigurationService appConfigurationService) : base(baseServices)
    {
        _appConfigurationService = appConfigurationService;

        MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
    }

    /// <summary>
    /// Only the disposing path unregisters from the messenger, and the flag turns any later call
    /// into a no-op.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                MessengerService.Unregister<AppConfigurationMessage>(this);
            }

            _disposedValue = true;
        }
    }

    ~AskIdaService()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public async void HandleAppConfigMessage(object o, AppConfigurationMessage appConfigMessage)
    {
        switch (appConfigMessage.Type)
        {
            // Other message types are ignored; HasIda changes, and notifies, only after the
            // license lookup completes.
            case AppConfigurationMessageType.Configured:
                HasIda = await _appConfigurationService.HasLicenseAsync("Ida", "Ida");
                break;
        }
    }
}
