/*
 * Runs the sign-in step through a JavaScript module that is given the start and end URLs and
 * returns either a response or null. The result is then mapped to a success, a user cancellation
 * or a timeout.
 */
using IdentityModel.OidcClient.Browser;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// OIDC client <see cref="IBrowser"/> for the web app: the identity provider's pages run in a pop-up window.
/// </summary>
public class WasmOidcBrowser : IBrowser
{
    private readonly IJSRuntime _jsRuntime;

    public WasmOidcBrowser(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        try
        {
            // await using releases the module reference when the method ends, whatever the
            // outcome.
            await using var module = await _jsRuntime.InvokeAsync<IJSObjectReference>("import", cancellationToken, "./js/WasmOidcBrowser.js");
            var response = await module.InvokeAsync<string?>("open", cancellationToken, options.StartUrl, options.EndUrl);
            // A null response means the window was closed, which is reported as a user
            // cancellation.
            return response is null
                ? new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = "The sign-in window was closed." }
                : new BrowserResult { ResultType = BrowserResultType.Success, Response = response };
        }
        catch (OperationCanceledException)
        {
            // Cancellation through the token is reported as a timeout; other failures are not
            // caught here.
            return new BrowserResult { ResultType = BrowserResultType.Timeout, Error = "The sign-in window did not return in time." };
        }
    }
}
