using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Wasm;

namespace Selrodex.UnifiedClient.Tests;

public class ServicesResolveTests
{
    private const string BaseAddress = "http://127.0.0.1:5080/";

    private sealed class TestNavigationManager : NavigationManager
    {
        public TestNavigationManager() => Initialize(BaseAddress, BaseAddress);
    }

    private sealed class NoBrowserJSRuntime : IJSInProcessRuntime
    {
        public TResult Invoke<TResult>(string identifier, params object?[]? args) => throw new JSException($"No browser: {identifier}");

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
            ValueTask.FromException<TValue>(new JSException($"No browser: {identifier}"));

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
            InvokeAsync<TValue>(identifier, args);
    }

    /// <summary>The services the WebAssembly host gives, then the registrations of the Wasm start (Program.cs) and AddUnifiedClientServices.</summary>
    private static (IServiceCollection Services, List<Type> Registered) BuildServices()
    {
        var services = new ServiceCollection();
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(RepoRoot(), "004_ClientWasm", "wwwroot", "appsettings.json"))
            .Build();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging();
        services.AddSingleton<IJSRuntime, NoBrowserJSRuntime>();
        services.AddSingleton<NavigationManager, TestNavigationManager>();

        services.AddWasmPlatformServices(configuration, BaseAddress);
        services.AddUnifiedClientServices();
        var registered = ((List<Type>)typeof(Selrodex.UnifiedClient.Services.ServiceCollectionExtensions)
            .GetField("servicesToResolve", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Distinct().ToList();
        return (services, registered);
    }

    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "UnifiedClient.sln"))) dir = dir.Parent;
        return dir!.FullName;
    }

    [Fact]
    public async Task EveryServiceThatAddUnifiedClientServicesRegistersResolves()
    {
        var (services, registered) = BuildServices();
        await using var provider = services.BuildServiceProvider();
        await using var scope = provider.CreateAsyncScope();

        Assert.NotEmpty(registered);
        var failures = new List<string>();
        foreach (var serviceType in registered)
        {
            try
            {
                Assert.NotNull(scope.ServiceProvider.GetService(serviceType));
            }
            catch (Exception ex)
            {
                failures.Add($"{serviceType.Name}: {ex.Message}");
            }
        }

        Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
    }
}
