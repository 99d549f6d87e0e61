using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.SharedUI;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Wasm;

// The hosts share the app's static state (the strings' collection term, the white label), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selrodex.UnifiedClient.Tests;

/// <summary>The backend stand-in hosted in the test process, and the client's services built as the Wasm start builds them, signed in.</summary>
public sealed class AppHost : IAsyncLifetime
{
    public static readonly string Root = FindRoot();

    /// <summary>The backend on a free loopback port, as SignalR, the chat SDK and Power BI reach it with their own clients; without the Fluid relay, which no test uses and which would outlive a test run that ends early.</summary>
    private readonly WebApplicationFactory<Program> backend = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
        b.ConfigureTestServices(s => s.Remove(s.Single(d => d.ImplementationType == typeof(Backend.FluidLocalService)))));
    private readonly CookieContainer cookies = new();

    public string Origin { get; }

    public IConfiguration Configuration { get; }

    public AppHost()
    {
        backend.UseKestrel(o => o.Listen(IPAddress.Loopback, 0));
        backend.StartServer();
        Origin = backend.ClientOptions.BaseAddress.GetLeftPart(UriPartial.Authority) + "/";
        var json = new ConfigurationBuilder().AddJsonFile(Path.Combine(Root, "004_ClientWasm", "wwwroot", "appsettings.json")).Build();
        Configuration = new ConfigurationBuilder().AddInMemoryCollection(json.AsEnumerable().Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.Replace("http://127.0.0.1:5080/", Origin)))).Build();
    }

    public IServiceCollection Registrations { get; } = new ServiceCollection();

    public IServiceProvider Services { get; private set; } = null!;

    /// <summary>Whether the host signs in (as AuthService.LoginAsync does from the login page) before the tests run.</summary>
    public bool SignIn { get; init; } = true;

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>The backend stand-in's state, for what no client screen reads back.</summary>
    public Backend.Store Store => backend.Services.GetRequiredService<Backend.Store>();

    /// <summary>A request as the browser sends it: the session cookies kept, the BFF's X-CSRF header added.</summary>
    public HttpMessageHandler BrowserHandler() => new AntiforgeryHandler { InnerHandler = new CookieHandler(this) { InnerHandler = new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false } } };

    public HttpClient Browser() => new(BrowserHandler()) { BaseAddress = new Uri(Origin) };

    public async Task InitializeAsync()
    {
        var services = Registrations;
        services.AddSingleton(Configuration);
        services.AddLogging();
        services.AddSingleton<IJSRuntime, FakeJSRuntime>();
        services.AddSingleton<NavigationManager>(new TestNavigationManager(this));
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => new CookieHandler(this) { InnerHandler = new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false } }));

        // As 004_ClientWasm/Program.cs registers them; the unnamed HttpClient goes to the backend as the browser's would.
        services.AddWasmPlatformServices(Configuration, Origin);
        services.AddScoped(sp => new HttpClient(BrowserHandler()) { BaseAddress = new Uri(Origin) });
        services.AddUnifiedClientViewModels();
        services.AddSharedUISharedStateClasses();

        Services = services.BuildServiceProvider();
        await Services.ConfigureUnifiedClientViewModelsAsync();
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
        return received.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    private int openRequests;
    private long lastAnswered = Environment.TickCount64;

    /// <summary>Stops the backend once the app has had no request open for a second: the app's handlers of the sign-in's messages go on calling it after those are sent, and a call cut off would fail in them and end the test process.</summary>
    public async Task DisposeAsync()
    {
        while (Volatile.Read(ref openRequests) > 0 || Environment.TickCount64 - Interlocked.Read(ref lastAnswered) < 1000) await Task.Delay(100);
        await backend.DisposeAsync();
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "UnifiedClient.sln"))) dir = dir.Parent;
        return dir.FullName;
    }

    private sealed class CookieHandler(AppHost host) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri!;
            if (host.cookies.GetCookieHeader(uri) is { Length: > 0 } header) request.Headers.Add("Cookie", header);
            Interlocked.Increment(ref host.openRequests);
            try
            {
                var response = await base.SendAsync(request, cancellationToken);
                if (response.Headers.TryGetValues("Set-Cookie", out var set))
                    foreach (var cookie in set) host.cookies.SetCookies(uri, cookie);
                return response;
            }
            finally
            {
                Interlocked.Exchange(ref host.lastAnswered, Environment.TickCount64);
                Interlocked.Decrement(ref host.openRequests);
            }
        }
    }

    /// <summary>The browser's address bar: a forced load is the browser's request to the backend.</summary>
    private sealed class TestNavigationManager : NavigationManager
    {
        private readonly AppHost host;

        public TestNavigationManager(AppHost host)
        {
            this.host = host;
            Initialize(host.Origin, host.Origin);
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

    /// <summary>The page's JS: localStorage in memory; modules and JS objects whose calls do nothing, as in a browser with no devices.</summary>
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
                }
            }
            return this is TResult jsObject ? jsObject : (TResult)Empty(typeof(TResult))!;
        }

        private static object? Empty(Type type) =>
            type.IsArray ? Array.CreateInstance(type.GetElementType()!, 0)
            : type.IsGenericType && typeof(List<>).MakeGenericType(type.GetGenericArguments()[0]) is var list && type.IsAssignableFrom(list) ? Activator.CreateInstance(list)
            : type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => ValueTask.FromResult(Invoke<TValue>(identifier, args));

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => InvokeAsync<TValue>(identifier, args);

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppHost>;
