/*
 * Drives the admin-side web providers and one settings view model against the backend that the
 * shared "app" host starts, already signed in. It covers organisation settings and the refused
 * licence, the home layout's JSON merge, group order and per-group settings, and API clients with
 * their secrets. Each test reads back what it wrote, either through the same provider or, for the
 * settings screen, through the provider the screen saves through. All tests share one host and its
 * backend state, so each creates its own named records and finds them by id instead of assuming an
 * empty store.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.ApiClient;
using Selrodex.UnifiedClient.Services.Services.ApiClient;
using Selrodex.UnifiedClient.Utility.Models;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.ApiClient;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>Organisation settings, licences, groups and API clients through their web providers.</summary>
[Collection("app")]
public class AdminProviderTests(AppHost app)
{
    /// <summary>
    /// A setting the caller may write comes back non-null and then shows among the effective
    /// settings. The Licenses key is refused with null, and the test expects no licence key to be
    /// readable for the id it asks for.
    /// </summary>
    [Fact]
    public async Task OrganisationSettingIsSavedAndReadBackButTheLicenceIsRefused()
    {
        var provider = app.Get<IAppConfigurationWebProvider>();
        Assert.NotNull(await provider.UpdateAppSettings([new("CustomLoginMessage", "Welcome back")]));
        // The ?? [] turns a null settings list into a failed Contains instead of a null reference
        // exception.
        Assert.Contains(await provider.GetMyEffectiveAppSettings() ?? [], s => s.Key == "CustomLoginMessage" && s.Value == "Welcome back");

        Assert.Null(await provider.UpdateAppSettings([new("Licenses", "LICENCE-KEY")]));
        Assert.Null(await provider.GetLicenseKey("8f0c2a6e-4d1b-4c55-9a0e-3b7f5d2c1a90"));
    }

    [Fact]
    public void HomeLayoutIsSavedOverAStoredLayoutThatHasOnlySomeOfItsSections()
    {
        var layout = new HomePageCustomizationSettingsDM();
        layout.Widgets.Single(w => w.Name == "upcomingEvents").Enabled = true;
        // The stored JSON lists only the myCollections widget. The output must still carry the
        // ActionButtons section and keep upcomingEvents enabled, which shows that sections missing
        // from the stored layout are filled in rather than dropped.
        var json = HomePageCustomizationSettingsDM.ToJson(layout, """{"Widgets":[{"Name":"myCollections","Enabled":true}]}""");
        Assert.Contains("\"ActionButtons\"", json);
        Assert.True(HomePageCustomizationSettingsDM.FromJson(json).Widgets.Single(w => w.Name == "upcomingEvents").Enabled);
    }

    [Fact]
    public async Task GroupIsImportedOrderedGivenSettingsAndDeleted()
    {
        var provider = app.Get<IGroupsApiWebProvider>();
        var group = await provider.CreateGroupAsync(new EntraGroup { ExternalGroupId = "ext-field-team", DisplayName = "Field team" });
        // This is a deferred query. It runs when the collection expression on the next line is
        // built, giving every other group's external id in the order the backend returned them.
        var others = (await provider.GetGroupsAsync()).Where(g => g.Id != group.Id).Select(g => g.ExternalGroupId);
        // The new group goes first and the rest keep their order, so index 0 of the next listing
        // must be the new group.
        Assert.True(await provider.UpdateGroupsListOrderAsync([group.ExternalGroupId, .. others]));
        Assert.Equal(group.Id, (await provider.GetGroupsAsync())[0].Id);

        var settings = app.Get<IAppConfigurationWebProvider>();
        // The patch names an operation, a key and a value, and the read-back below looks for that
        // same pair on this group only.
        await settings.UpdateAppSettingsForGroupAsync(group.Id, [new GroupSettingPatch { Op = "add", Key = "DefaultAppTheme", Value = "Dark" }]);
        Assert.Contains(await settings.GetAppSettingsForGroupAsync(group.Id) ?? [], s => s.Key == "DefaultAppTheme" && s.Value == "Dark");

        Assert.True(await provider.DeleteGroupAsync(group.Id));
        Assert.DoesNotContain(await provider.GetGroupsAsync(), g => g.Id == group.Id);
    }

    [Fact]
    public async Task ApiClientIsCreatedGivenASecretAndDeleted()
    {
        var provider = app.Get<IApiClientWebProvider>();
        var client = await provider.CreateClientAsync(new ApiClient { Name = "Work orders"}, default);
        var secret = await provider.CreateSecretAsync(client.Id, default);
        // The full secret begins with its prefix. The listing is then matched by prefix alone.
        Assert.StartsWith(secret.SecretPrefix, secret.Secret);
        Assert.Contains((await provider.ListClientsAsync(default)).Single(c => c.Id == client.Id).Secrets, s => s.SecretPrefix == secret.SecretPrefix);

        Assert.True(await provider.DeleteClientAsync(client.Id, default));
        Assert.DoesNotContain(await provider.ListClientsAsync(default), c => c.Id == client.Id);
    }

    [Fact]
    public async Task NewApiClientIsSavedFromItsSettingsScreen()
    {
        var settings = app.Get<IApiClientSettingsViewModel>();
        await settings.LoadCommand.ExecuteAsync(null);
        // Adding a new client creates an unsaved entry whose Id is the empty string, which is how
        // the next line finds it.
        settings.AddNewCommand.Execute(null);
        var client = settings.ApiClients.Single(c => c.Id == "");
        client.Name = "Field reports";
        await client.SaveCommand.ExecuteAsync(null);

        // Saving must replace the empty Id with one assigned by the backend. The provider's
        // listing then confirms the client exists under that id and name.
        Assert.NotEqual("", client.Id);
        Assert.Contains(await app.Get<IApiClientWebProvider>().ListClientsAsync(default), c => c.Id == client.Id && c.Name == "Field reports");
    }
}
