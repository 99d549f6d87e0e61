using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Services;

using CommunityToolkit.Mvvm.Messaging;
using PlatformInterfaces;

/// <seealso cref="Selrodex.UnifiedClient.Services.IBaseServices" />
public class BaseServices : IBaseServices
{
    /// <summary>
    /// Gets the messenger service.
    /// </summary>
    /// <value>
    /// The messenger service.
    /// </value>
    public IMessengerService MessengerService { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseServices" /> class.
    /// </summary>
    /// <param name="messengerService">The messenger service.</param>
    /// <param name="settingsProvider">The settings provider.</param>
    public BaseServices(IMessengerService messengerService,
        ISettingsProvider settingsProvider)
    {
        this.MessengerService = messengerService;
        SettingsProvider = settingsProvider;
    }

    /// <summary>
    /// Gets the settings provider.
    /// </summary>
    /// <value>
    /// The settings provider.
    /// </value>
    public ISettingsProvider SettingsProvider { get;  }
}
