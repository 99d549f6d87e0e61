/*
 * Imports a JavaScript module and, when the base class supplies a key, calls the module's init
 * function with that key. The constructor starts this work and stores the task in Initialization.
 * DisposeAsync releases the module reference at most once, guarded by _disposed.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices
{
    public class WasmBranchIOProvider: BaseBaseBranchIOProvider, IBranchIOProvider, IAsyncDisposable
    {
        const string JSInitBranchIOFunction = "initBranchIO";

        public event EventHandler<BranchLinkClickedEventArgs>? BranchLinkClicked;
        public PlatformInterfaces.Models.Branch.BranchSession? LastBranchLinkClick { get; } = null;

        IJSObjectReference? _branchIOModule;
        bool _disposed;

        private readonly IJSRuntimeProvider _jsRuntimeProvider;

        public WasmBranchIOProvider(IConfiguration configuration, IJSRuntimeProvider jsRuntimeProvider) : base(configuration)
        {
            _jsRuntimeProvider = jsRuntimeProvider;
            Initialization = InitializeAsync();
        }

        public async ValueTask DisposeAsync()
        {
            if (!_disposed)
            {
                if (_branchIOModule is not null)
                {
                    await _branchIOModule.DisposeAsync();
                }
                _disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        private async Task InitializeAsync()
        {
            // An import failure is not caught here and surfaces through the Initialization task;
            // only the init call below is guarded.
            _branchIOModule = await _jsRuntimeProvider.JSRuntime.InvokeAsync<IJSObjectReference>("import", "./js/BranchIOService.js");

            // _branchKey comes from the base class built from configuration; a null, empty or
            // whitespace key leaves the module imported but not initialized.
            if (_branchIOModule is not null && !string.IsNullOrWhiteSpace(_branchKey))
            {
            try
            {
                await _branchIOModule.InvokeAsync<string>(JSInitBranchIOFunction, _branchKey);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            }
        }

    }
}
