using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop;
using CommunityToolkit.Mvvm.Messaging;
using MudBlazor.Services;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Interfaces.Auth;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Auth;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Wasm;
using Selrodex.UnifiedClient.Wasm.PlatformServices;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>The backend stand-in hosted in the test process, and the client's services built as the Wasm start builds them, signed in.</summary>
public sealed class AppHost : IAsyncLifetime
{
    public const string Origin = "http://127.0.0.1:5080/";
    public static readonly string Root = FindRoot();

    private readonly WebApplicationFactory<Program> backend = new();
    private readonly CookieContainer cookies = new();

    public IConfiguration Configuration { get; } = new ConfigurationBuilder()
        .AddJsonFile(Path.Combine(Root, "004_ClientWasm", "wwwroot", "appsettings.json")).Build();

    public IServiceCollection Registrations { get; } = new ServiceCollection();

    public IServiceProvider Services { get; private set; } = null!;

    /// <summary>Whether the host signs in (as AuthService.LoginAsync does from the login page) before the tests run.</summary>
    public bool SignIn { get; init; } = true;

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>The backend stand-in's state, for what no client screen reads back.</summary>
    public Backend.Store Store => backend.Services.GetRequiredService<Backend.Store>();

    /// <summary>A request as the browser sends it: the session cookies kept, the BFF's X-CSRF header added.</summary>
    public HttpMessageHandler BrowserHandler() => new AntiforgeryHandler { InnerHandler = new CookieHandler(cookies) { InnerHandler = backend.Server.CreateHandler() } };

    public HttpClient Browser() => new(BrowserHandler()) { BaseAddress = new Uri(Origin) };

    public async Task InitializeAsync()
    {
        var services = Registrations;
        services.AddSingleton(Configuration);
        services.AddLogging();
        services.AddSingleton<IJSRuntime, FakeJSRuntime>();
        services.AddSingleton<NavigationManager>(new TestNavigationManager(this));
        services.AddSingleton<IdentityModel.OidcClient.Browser.IBrowser, NoOidcBrowser>();
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => new CookieHandler(cookies) { InnerHandler = backend.Server.CreateHandler() }));

        // As 004_ClientWasm/Program.cs registers them.
        services.AddScoped(sp => new HttpClient(BrowserHandler()) { BaseAddress = new Uri(Origin) });
        services.AddTransient<AntiforgeryHandler>();
        foreach (var api in Configuration.GetChildren().Where(c => c.Key.EndsWith("_API") || c.Key == "WASM_AUTH_PROVIDER"))
        {
            var baseAddress = new Uri(new Uri(Origin), api.Value);
            services.AddHttpClient(api.Key, client => client.BaseAddress = baseAddress).AddHttpMessageHandler<AntiforgeryHandler>();
        }
        services.AddSingleton<IJSRuntimeProvider, WasmJSRuntimeProvider>();
        services.AddSingleton<IUnsecureLocalStorageProvider, WasmUnsecureLocalStorageProvider>();
        services.AddSingleton<IStateManager, WasmStateManager>();
        services.AddSingleton<IAppLifecycleProvider, WasmAppLifecycleProvider>();
        services.AddSingleton<IAuthRoutesProvider, WasmAuthRoutesProvider>();
        services.AddSingleton<IExternalLoginProvider, WasmExternalLoginProvider>();
        services.AddSingleton<IParentActivityOrWindowProvider, WasmParentActivityOrWindowProvider>();
        services.AddSingleton<IAssetsService, WasmAssetsService>();
        services.AddSingleton<IAuthProvider, WasmAuthProvider>();
        services.AddSingleton<IAudioService, WasmAudioService>();
        services.AddSingleton<IBranchIOProvider, WasmBranchIOProvider>();
        services.AddSingleton<IBrowser, WasmBrowser>();
        services.AddSingleton<IClipboardService, WasmClipboard>();
        services.AddSingleton<IConnectivityService, WasmConnectivityService>();
        services.AddSingleton<ICustomAppSettingsProvider, WasmCustomAppSettingsProvider>();
        services.AddSingleton<IHubConnectionProvider, WasmHubConnectionProvider>();
        services.AddSingleton<ILocationProvider, WasmLocationProvider>();
        services.AddSingleton<IMapsProvider, WasmMapsProvider>();
        services.AddSingleton<IMeasurementService, WasmMeasurementService>();
        services.AddSingleton<IPermissionsService, WasmPermissionsService>();
        services.AddMudServices();
        services.AddUnifiedClientServices();
        services.TryAddSingleton<IClientCredentialTokenProvider, ClientCredentialTokenProvider>();

        Services = services.BuildServiceProvider();
        await WhiteLabelling.WhiteLabelling.InitializeAsync(Configuration, Get<IJSRuntime>());
        if (!SignIn) return;
        var configured = MessageAsync<AppConfigurationMessage>(m => m.Type == AppConfigurationMessageType.Configured);
        await Get<IAuthService>().LoginAsync();
        await configured;
    }

    private readonly List<object> recipients = new();

    /// <summary>The first message of this type that matches, sent from now on (or the last one sent before).</summary>
    public Task<T> MessageAsync<T>(Func<T, bool> match) where T : class
    {
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var recipient = new object();
        recipients.Add(recipient);
        Get<IMessengerService>().Register<T>(recipient, (_, m) => { if (match(m)) received.TrySetResult(m); });
        return received.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    public Task DisposeAsync() => backend.DisposeAsync().AsTask();

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "UnifiedClient.sln"))) dir = dir.Parent;
        return dir.FullName;
    }

    private sealed class CookieHandler(CookieContainer cookies) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri!;
            if (cookies.GetCookieHeader(uri) is { Length: > 0 } header) request.Headers.Add("Cookie", header);
            var response = await base.SendAsync(request, cancellationToken);
            if (response.Headers.TryGetValues("Set-Cookie", out var set))
                foreach (var cookie in set) cookies.SetCookies(uri, cookie);
            return response;
        }
    }

    /// <summary>The browser's address bar: a forced load is the browser's request to the backend.</summary>
    private sealed class TestNavigationManager : NavigationManager
    {
        private readonly AppHost host;

        public TestNavigationManager(AppHost host)
        {
            this.host = host;
            Initialize(Origin, Origin);
        }

        protected override void NavigateToCore(string uri, NavigationOptions options)
        {
            var target = ToAbsoluteUri(uri);
            if (options.ForceLoad)
            {
                using var browser = host.Browser();
                using var response = browser.GetAsync(target).GetAwaiter().GetResult();
                if (response.Headers.Location is { } location) target = new Uri(target, location);
            }
            Uri = target.ToString();
            NotifyLocationChanged(false);
        }
    }

    /// <summary>The page's JS: localStorage in memory; modules whose calls do nothing and return defaults.</summary>
    private sealed class FakeJSRuntime : IJSInProcessRuntime, IJSObjectReference
    {
        private readonly Dictionary<string, string> storage = new();

        public TResult Invoke<TResult>(string identifier, params object?[]? args)
        {
            var key = args?.FirstOrDefault()?.ToString() ?? "";
            lock (storage)
            {
                switch (identifier)
                {
                    case "localStorage.getItem": return (TResult)(object?)storage.GetValueOrDefault(key)!;
                    case "localStorage.setItem": storage[key] = args![1]!.ToString()!; break;
                    case "localStorage.removeItem": storage.Remove(key); break;
                    case "import": return (TResult)(object)this;
                }
            }
            return default!;
        }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => ValueTask.FromResult(Invoke<TValue>(identifier, args));

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => InvokeAsync<TValue>(identifier, args);

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    /// <summary>No pop-up window for OIDC sign-ins; the app signs in through the BFF.</summary>
    private sealed class NoOidcBrowser : IdentityModel.OidcClient.Browser.IBrowser
    {
        public Task<IdentityModel.OidcClient.Browser.BrowserResult> InvokeAsync(IdentityModel.OidcClient.Browser.BrowserOptions options, CancellationToken cancellationToken = default) =>
            Task.FromResult(new IdentityModel.OidcClient.Browser.BrowserResult { ResultType = IdentityModel.OidcClient.Browser.BrowserResultType.UnknownError, Error = "No browser window" });
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppHost>;
