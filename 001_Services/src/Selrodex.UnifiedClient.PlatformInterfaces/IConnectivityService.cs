namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Reports the device's network access.</summary>
public interface IConnectivityService
{
    event EventHandler<LSConnectivityChangedEventArgs>? ConnectivityChanged;

    bool InitiallyConnected { get; }
}
