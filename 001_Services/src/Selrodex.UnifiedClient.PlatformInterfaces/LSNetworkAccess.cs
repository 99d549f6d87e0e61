namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>The kind of network access the device has.</summary>
public enum LSNetworkAccess
{
    Unknown,
    None,
    Local,
    ConstrainedInternet,
    Internet
}
