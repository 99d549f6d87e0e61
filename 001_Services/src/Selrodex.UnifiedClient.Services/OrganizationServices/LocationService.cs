/*
 * Returns the device's current location only when the effective settings enable location on images
 * and location permission is granted. Otherwise, or when any step throws, it returns a default
 * GeoCoordinate, and any exception is logged instead of propagated.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;

using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services;

public class LocationService : ILocationService
{
    private readonly IPermissionsService _permissionsService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly ILocationProvider _locationProvider;
    private readonly ILogger<LocationService> _logger;

    public LocationService(IPermissionsService permissionsService,
        IAppConfigurationService appConfigurationService,
        ILocationProvider locationProvider,
        ILogger<LocationService> logger)
    {
        this._permissionsService = permissionsService;
        this._locationProvider = locationProvider;
        this._appConfigurationService = appConfigurationService;
        this._logger = logger;
    }

    /// <inheritdoc />
    public async Task<GeoCoordinate> GetCurrentLocationAsync()
    {
        // The default value, returned whenever the location is not read.
        GeoCoordinate location = new();
        try
        {
            // "is true" treats a null anywhere in the settings chain as disabled, and &&
            // short-circuits, so permission is requested only when the setting is on.
            if (this._appConfigurationService.EffectiveSettings?.EnableLocationOnImages?.EffectiveValue is true
                && await this._permissionsService.CheckAndRequestLocationPermissionAsync() == IPermissionsService.PermissionStatus.Granted)
            {
                location = await this._locationProvider.GetCurrentLocationAsync();
            }
        }
        catch (Exception e)
        {
            this._logger.LogError(e, "Problem retrieving geo location {Message}", e.Message);
        }
        return location;
    }
}
