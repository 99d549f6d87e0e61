/*
 * Checks that the program's registrations resolve and that the AutoMapper configuration is valid.
 * The first test builds a throwaway collection only to list the view model registrations'
 * interface types. It then resolves each from the real provider and reports every failure
 * together.
 */
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>The program's registrations and mappings, as the start builds them.</summary>
[Collection("app")]
public class WiringTests(AppHost app)
{
    [Fact]
    public async Task EveryServiceAndViewModelRegisteredResolves()
    {
        // A scope lets scoped services resolve.
        await using var scope = app.Services.CreateAsyncScope();
        var failures = new List<string>();
        // Open generic definitions can't be resolved directly, and Distinct tries each repeated
        // registration once.
        foreach (var type in new ServiceCollection().AddUnifiedClientViewModels().Select(d => d.ServiceType).Where(t => t.IsInterface && !t.IsGenericTypeDefinition).Distinct())
        {
            try { scope.ServiceProvider.GetRequiredService(type); }
            catch (Exception ex) { failures.Add($"{type.Name}: {ex.Message}"); }
        }
        Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
    }

    [Fact]
    public void AutoMapperConfigurationIsValid() => app.Get<IMapper>().ConfigurationProvider.AssertConfigurationIsValid();
}
