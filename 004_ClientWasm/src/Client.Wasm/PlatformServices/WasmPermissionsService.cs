/*
 * Answers every location permission request with Denied, returned from a Task.Run task, without
 * prompting the user.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using System.Threading.Tasks;
namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

public class WasmPermissionsService: IPermissionsService
{
    public Task<IPermissionsService.PermissionStatus> CheckAndRequestLocationPermissionAsync()
    {
        return Task.Run(() =>
        {
            return IPermissionsService.PermissionStatus.Denied;
        });
    }
}
