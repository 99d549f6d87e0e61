/*
 * Reports the client as connected from the start: InitiallyConnected is true, and no code in this
 * class changes it.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;
public class WasmConnectivityService : IConnectivityService
{
    public event EventHandler<LSConnectivityChangedEventArgs>? ConnectivityChanged;
    public bool InitiallyConnected { get; private set; } = true;

    public WasmConnectivityService()
    {
    }
}
