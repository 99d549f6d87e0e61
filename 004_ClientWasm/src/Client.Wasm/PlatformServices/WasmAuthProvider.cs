/*
 * Handles authentication for the browser client through bff/ endpoints on a named HttpClient: the
 * user's claims and the access token are fetched over HTTP, while login and logout are full page
 * navigations. The constructor starts InitializeAsync and stores its task in Initialization. That
 * task imports a silent-login script and hands it a .NET reference, and the script's success
 * callback raises SilentLoginCompleted. GetClaimsPrincipalAsync fetches the user. If the user is
 * not authenticated and the script has loaded, it starts a silent login but still returns the
 * unauthenticated result.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;
using Selrodex.UnifiedClient.PlatformInterfaces.Shared;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices
{
    public class WasmAuthProvider : PlatformServiceBase, IAuthProvider
    {
        public const string ServiceName = "WASM_AUTH_PROVIDER";

        public event EventHandler? SilentLoginCompleted;

        /// <summary>
        /// Created by name from ServiceName, so its base address and handlers come from the
        /// factory's configuration for that name.
        /// </summary>
        private readonly HttpClient client;
        private readonly NavigationManager navigationManager;
        private readonly IJSRuntimeProvider jsRuntimeProvider;
        private readonly DotNetObjectReference<WasmAuthProvider> thisDotNetRef;

        /// <summary>
        /// Null until InitializeAsync finishes the import; while null, GetClaimsPrincipalAsync
        /// skips the silent login.
        /// </summary>
        private IJSObjectReference? silentLoginScript;

        public WasmAuthProvider(NavigationManager navigationManager, IHttpClientFactory httpClientFactory, IJSRuntimeProvider jsRuntimeProvider)
        {
            this.navigationManager = navigationManager;
            client = httpClientFactory.CreateClient(ServiceName);
            this.jsRuntimeProvider = jsRuntimeProvider;
            thisDotNetRef = DotNetObjectReference.Create(this);
            Initialization = InitializeAsync();
        }

        public void ConfigureAuthProvider(OidcSettings settings)
        {
        }

        public async Task<ClaimsPrincipal?> GetClaimsPrincipalAsync(CancellationToken cancellationToken = default)
        {
            var result = await FetchUserAsync(cancellationToken);

            // Example: a 401 from bff/user makes FetchUserAsync return null, so silentLogin is
            // invoked, yet the caller still gets null and learns of success only through
            // SilentLoginCompleted.
            if (result?.Identity?.IsAuthenticated != true && silentLoginScript != null)
            {
                await silentLoginScript.InvokeVoidAsync("silentLogin");
            }

            return result;
        }

        public Task LoginAsync(AcrValues acrValues, CancellationToken cancellationToken = default)
        {
            // Example: base-relative path 'orders/5?x=1' becomes '/orders/5?x=1', escaped to
            // '%2Forders%2F5%3Fx%3D1'; TrimStart keeps a leading slash from doubling.
            var returnurl = Uri.EscapeDataString("/" + navigationManager.ToBaseRelativePath(navigationManager.Uri).TrimStart('/'));
            var acr = acrValues.ToQueryString();
            var acrPathItem = !string.IsNullOrEmpty(acr) ? $"&acr_values={acr}" : string.Empty;
            // forceLoad makes the browser leave the WebAssembly app and request the server
            // endpoint, so the returned task completes before the login itself happens.
            navigationManager.NavigateTo($"bff/login?returnUrl={returnurl}{acrPathItem}", forceLoad: true);
            return Task.CompletedTask;
        }

        public Task LogoutAsync(string sessionId, CancellationToken cancellationToken = default)
        {
            var returnurl = Uri.EscapeDataString("/");
            navigationManager.NavigateTo($"bff/logout?sid={sessionId}&returnurl={returnurl}&acr_values=brand:{WhiteLabelling.WhiteLabelling.Brand}", forceLoad: true);
            return Task.CompletedTask;
        }

        public async Task<string?> GetAccessTokenAsync()
        {
            var response = await client.GetAsync("bff/token");
            // A non-success status, a null body or a missing access_token key each yield null.
            return response.IsSuccessStatusCode ? (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())?.GetValueOrDefault("access_token") : null;
        }

        /// <summary>
        /// Value is typed object so that non-string claim values still deserialize; FetchUserAsync
        /// turns each one into text with ToString.
        /// </summary>
        protected record ClaimRecord(string Type, object Value);

        private async Task<ClaimsPrincipal?> FetchUserAsync(CancellationToken token)
        {
            try
            {
                var response = await client.GetAsync("bff/user?slide=false", token);
                // Only a 200 response with at least one claim builds a principal; any other
                // status, an empty list or an exception falls through to return null.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var claims = await response.Content.ReadFromJsonAsync<List<ClaimRecord>>(token);
                    if (claims?.Count > 0)
                    {
                        // Giving an authentication type makes IsAuthenticated true, and 'name' and
                        // 'role' become the claim types behind Identity.Name and IsInRole.
                        var identity = new ClaimsIdentity(nameof(WasmAuthProvider), "name", "role");

                        foreach (var claim in claims)
                        {
                            var value = claim?.Value?.ToString() ?? string.Empty;
                            // Claims with no type, or with a null or empty value, are skipped.
                            if (claim?.Type != null && !string.IsNullOrEmpty(value))
                            {
                                identity.AddClaim(new Claim(claim.Type, value));
                            }
                        }
                        return new ClaimsPrincipal(identity);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WasmAuthService::FetchUser: " + ex.Message);
            }
            return null;
        }

        private async Task InitializeAsync()
        {
            silentLoginScript = await jsRuntimeProvider.JSRuntime.InvokeAsync<IJSObjectReference>("import", "./js/SilentLogin.js");
            // The script receives this object's reference and the callback name, so it can call
            // OnSuccessfulSilentLogin later; failures here surface through the Initialization
            // task.
            await silentLoginScript.InvokeAsync<IJSObjectReference>("initialize", thisDotNetRef, nameof(OnSuccessfulSilentLogin));
        }

        [JSInvokable]
        public void OnSuccessfulSilentLogin()
        {
            SilentLoginCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
