/*
 * Reports measurement as unavailable: IsAvailable is always false.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
namespace Selrodex.UnifiedClient.Wasm.PlatformServices;
public class WasmMeasurementService : IMeasurementService
{
    public bool IsAvailable => false;


    public WasmMeasurementService()
    {
    }
}
