namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Asks the platform for the permissions the app needs.</summary>
public interface IPermissionsService
{
    enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    Task<PermissionStatus> CheckAndRequestLocationPermissionAsync();
}
