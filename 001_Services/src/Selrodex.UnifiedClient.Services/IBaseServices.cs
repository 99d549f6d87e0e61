/*
 * Bundles the messenger service and settings provider handed to service constructors.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IBaseServices
{
    IMessengerService MessengerService { get; }

    ISettingsProvider SettingsProvider { get; }
}
