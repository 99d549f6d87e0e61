/*
 * Carries the new network access level to IConnectivityService.ConnectivityChanged handlers; it is
 * fixed at construction.
 */
namespace Selrodex.UnifiedClient.PlatformInterfaces;

public class LSConnectivityChangedEventArgs : EventArgs
{
    public LSConnectivityChangedEventArgs(LSNetworkAccess networkAccess)
    {
        NetworkAccess = networkAccess;
    }

    public LSNetworkAccess NetworkAccess { get; }
}
