/*
 * Creates Fluid shared map containers through a JavaScript module. For each create or get call it
 * builds a new SharedMapContainer and creates a JS Azure client from the settings and the user's
 * name and id. It then initializes the container with that client and a container id. Outside the
 * browser, the first client creation registers this object with JS so the script can request
 * bearer tokens through GetBearerTokenAsync. If client creation fails, the container is returned
 * without being initialized.
 */
using Selrodex.UnifiedClient.Services.Models.JS;
using Selrodex.UnifiedClient.Services.Models.Settings;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Services.Fluid;

internal class AzureFluidRelayProvider : ServiceBase<FluidNotificationCode>, IFluidServiceProvider
{
    #region Fields

    private readonly IJSModuleHelper _jsFluidModule;
    private readonly FluidServiceSettings _fluidServiceSettings;
    private readonly IAuthProvider _authProvider;
    private readonly ILoggerFactory _loggerFactory;
    
    #endregion

    /// <summary>
    /// Set before the registration call is awaited. Registration is therefore attempted only once
    /// per provider, even if that call throws.
    /// </summary>
    private bool _initialized = false;
    
    #region Construction

    public AzureFluidRelayProvider(IBaseServices baseServices,
        IJSModuleHelper jsFluidModule,
        IAuthProvider authProvider,
        ILoggerFactory loggerFactory) : base(baseServices)
    {
        _fluidServiceSettings = baseServices.SettingsProvider.FluidServiceSettings;

        _jsFluidModule = jsFluidModule;        
        _jsFluidModule.Initialize(GetType().Name, "./_content/Selrodex.UnifiedClient.Services.JS/js/AzureFluidRelayProvider/", 2);
        
        _loggerFactory = loggerFactory;
        _authProvider = authProvider;
    }
    #endregion
       
    /// <summary>
    /// Passed to the JS module as arguments, so their property names form the shape the script
    /// receives.
    /// </summary>
    private sealed record JSAzureClientConnectionConfig(string Type, string Endpoint, string TenantId);

    private sealed record JSAzureClientUserConfig(string UserName, string UserId);
    
    public async Task<ISharedMapContainer> CreateSharedMapContainerAsync(string userName, string userId)
    {
        var scope = new SharedMapContainer(_jsFluidModule, _loggerFactory.CreateLogger<SharedMapContainer>());
        
        var jsAzureClient = await CreateAzureClient(userName, userId);

        // A null client means a JS error occurred. The caller still gets the container, but it has
        // not been initialized.
        if (jsAzureClient != null)
        {
            // Differs from GetSharedMapContainerAsync only in passing an empty container id.
            await scope.InitializeAsync(jsAzureClient, "");
        }
        return scope;        
    }

    public async Task<ISharedMapContainer> GetSharedMapContainerAsync(string userName, string userId, string containerId)
    {
        var scope = new SharedMapContainer(_jsFluidModule, _loggerFactory.CreateLogger<SharedMapContainer>());

        var jsAzureClient = await CreateAzureClient(userName, userId);

        if (jsAzureClient != null)
        {
            await scope.InitializeAsync(jsAzureClient, containerId);
        }
        return scope;
    }
    
    private async Task<IJSObjectReference?> CreateAzureClient(string userName, string userId)
    {
        if (_initialized == false)
        {
            _initialized = true;

            if (!OperatingSystem.IsBrowser())
            {
                // Lets the JS side call GetBearerTokenAsync by name on this instance.
                var calBackReference = DotNetObjectReference.Create(this);
                await _jsFluidModule.InvokeVoidAsync("setBearerTokenCallback", calBackReference, nameof(GetBearerTokenAsync));
            }
        }

        var azureClientConnectionConfig = new JSAzureClientConnectionConfig
        (
            _fluidServiceSettings.Type,
            _fluidServiceSettings.Endpoint,
            _fluidServiceSettings.TenantId
        );

        // In the browser, a relative path on the host is used. For example, the token endpoint
        // becomes "/FluidRelayTokenProviderEndpoint/AuthTokens". Elsewhere the configured URL gets
        // the same suffix.
        var url = OperatingSystem.IsBrowser()
            ? "/FluidRelayTokenProviderEndpoint"
            : _fluidServiceSettings.TokenProviderEndpoint.Url;

        var azureClientUserConfig = new JSAzureClientUserConfig(userName, userId);

        IJSObjectReference? jsClient = null;
        try
        {
            var tokenProviderEndpoint = $"{url}/AuthTokens";

            // The insecure-provider setting selects a different JS factory, which receives a
            // configured key instead of the token endpoint.
            if (_fluidServiceSettings.InsecureTokenProvider.Enabled == false)
            {
                jsClient = await _jsFluidModule.InvokeAsync<IJSObjectReference?>("createClient",
                                                                azureClientConnectionConfig,
                                                                azureClientUserConfig,
                                                                tokenProviderEndpoint);
            }
            else
            {
                jsClient = await _jsFluidModule.InvokeAsync<IJSObjectReference?>("createInsecureClient",
                                                                azureClientConnectionConfig,
                                                                azureClientUserConfig,
                                                                _fluidServiceSettings.InsecureTokenProvider.Key);
            }

        }
        catch (JSException jsEx)
        {
            // Only JSException is caught, and it is written to the console rather than the logger,
            // leaving jsClient null. Other exceptions propagate to the caller.
            Console.WriteLine("SharedMapContainer::InitializeAsync exception: " + jsEx.Message);
        }

        return jsClient;
    }

    /// <summary>
    /// Invoked from JS when the script needs a token. It returns whatever the auth provider yields,
    /// which may be null.
    /// </summary>
    [JSInvokable]
    public async  Task<string?> GetBearerTokenAsync()
    {
        string? token = await _authProvider.GetAccessTokenAsync();
        return token;
    }
}
