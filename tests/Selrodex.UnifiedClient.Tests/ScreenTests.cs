/*
 * Drives the signed-in screens' view models through their commands and checks what they then
 * expose. Each test resolves a view model from the shared host and sets inputs, sometimes after
 * creating a collection through the collection provider. It then runs a command and asserts on the
 * view model's lists and flags, using Eventually for values that arrive after the command returns.
 * All tests in the "app" collection share one host, so state such as the saved theme and favourite
 * contacts carries over between tests.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>What the screens' view models show after their commands, signed in.</summary>
[Collection("app")]
public class ScreenTests(AppHost app)
{
    /// <summary>
    /// Polls up to 100 times at 50 ms, about five seconds, and stops as soon as the condition
    /// holds; the final assert evaluates it once more so a condition that never came true fails as
    /// a plain assertion.
    /// </summary>
    private static async Task Eventually(Func<bool> shown)
    {
        for (var i = 0; i < 100 && !shown(); i++) await Task.Delay(50);
        Assert.True(shown());
    }

    [Fact]
    public async Task HomeShowsFavouriteContactsAndMyCollectionsOnceTheLayoutTurnsThemOn()
    {
        // The collection is created first so the authored list has a known server-given Id to wait
        // for.
        var collection = (await app.Get<IKnowledgeCollectionWebProvider>().CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = "Home screen gantry" })).ResultObj;
        var home = app.Get<IIndexViewModel>();
        // Only the two listed widgets are enabled; the all-collections widget is absent from the
        // layout, and the next line expects it off.
        app.Get<ISettingsProvider>().HomepageCustomizationJson = """{"Widgets":[{"Name":"myCollections","Enabled":true},{"Name":"favoriteContacts","Enabled":true}]}""";

        // The flags are asserted with no wait after the setting changes, so they must reflect the
        // layout synchronously.
        Assert.True(home.ShowOpenCollectionsWidget && home.ShowFavoriteContactsWidget && !home.ShowAllCollectionsWidget);
        await Eventually(() => home.AuthoredCollections.Any(c => c.Id == collection.Id));
        // Sorting makes the check independent of the order in which favourites arrive.
        await Eventually(() => home.Favorites.Select(f => f.DisplayName).Order().SequenceEqual(["Diego Siciliani", "Megan Bowen"]));
    }

    [Fact]
    public void AboutShowsTheSignedInUserAndVersion()
    {
        var about = app.Get<IAboutViewModel>();
        Assert.Equal("alex.wilber@contoso.example", about.UserEmail);
        Assert.NotEmpty(about.TenantName);
        // Only a leading major.minor is required, so "1.4.2" or "1.4-beta" both match.
        Assert.Matches(@"^\d+\.\d+", about.AppVersion);
    }

    [Fact]
    public async Task ThemeIsSavedAndResetGoesBackToTheSavedOne()
    {
        var settings = app.Get<IUserSettingsViewModel>();
        settings.UserSettings.AppTheme = AppThemeDM.Dark;
        await settings.UpdateUserSettingsCommand.ExecuteAsync(null);
        // The theme is changed again without saving, so the reset must go back to the last saved
        // value, Dark, rather than to the unsaved Light.
        settings.UserSettings.AppTheme = AppThemeDM.Light;
        settings.ResetUserSettingsCommand.Execute(null);

        Assert.Equal(AppThemeDM.Dark, settings.UserSettings.AppTheme);
        // The service's value is compared by name, confirming the save reached the service and not
        // just the view model.
        Assert.Equal("Dark", app.Get<IUserSettingsService>().UserSettings.AppTheme.ToString());
    }

    [Fact]
    public async Task AppsAreListed()
    {
        var apps = app.Get<IAppIntegrationViewModel>();
        await apps.GetAppIntegrationsCommand.ExecuteAsync(null);
        // Passes if at least one integration with that id lists one or more apps.
        Assert.Contains(apps.AppIntegrations, a => a.Id == "msteam" && a.Apps.Count > 0);
    }

    [Fact]
    public async Task CollectionsAreSearchedAndFilteredToMineOrShared()
    {
        var provider = app.Get<IKnowledgeCollectionWebProvider>();
        var mine = (await provider.CreateKnowledgeCollectionAsync(new KnowledgeCollection { Name = "Gearbox survey" })).ResultObj;
        var collections = app.Get<IKnowledgeCollectionsViewModel>();
        // The term is lower case while the name starts with a capital, so the search must match
        // regardless of case.
        collections.SearchTerm = "gearbox";
        await collections.SearchCollectionsCommand.ExecuteAsync(null);
        Assert.Contains(collections.FilteredKnowledgeCollections!, c => c.Id == mine.Id);

        await collections.SetCollectionsFilterCommand.ExecuteAsync(KnowledgeCollectionsListFilters.Shared);
        // A collection the user created must not appear under the shared filter.
        Assert.DoesNotContain(collections.FilteredKnowledgeCollections!, c => c.Id == mine.Id);
        await collections.SetCollectionsFilterCommand.ExecuteAsync(KnowledgeCollectionsListFilters.MyCollections);
        // Exact equality relies on the search term still being set, which keeps out the home
        // test's collection that this user also authored.
        Assert.Equal([mine.Id], collections.FilteredKnowledgeCollections!.Select(c => c.Id));
    }

    [Fact]
    public async Task ContactsShowFavouritesFindTheDirectoryAndToggleAFavourite()
    {
        var contacts = app.Get<IContactsViewModel>();
        // With directory search on, the results come from the directory while the favourites list
        // narrows to the entries matching the term.
        contacts.IsDirectorySearch = true;
        contacts.SearchTerm = "Megan";
        await contacts.SearchCommand.ExecuteAsync(null);
        Assert.Equal(["Megan Bowen"], contacts.Favourites.Select(f => f.DisplayName));
        var megan = Assert.Single(contacts.ContactSearchResults);
        // The directory result is already a favourite, so it is flagged as one.
        Assert.True(megan.IsFavorite);

        // Toggling twice removes and then restores the favourite, leaving the shared host as it
        // began; each change is awaited with Eventually because the list updates after the command
        // returns.
        await contacts.ToggleFavouriteCommand.ExecuteAsync(megan);
        await Eventually(() => contacts.Favourites.All(f => f.DisplayName != "Megan Bowen"));
        await contacts.ToggleFavouriteCommand.ExecuteAsync(megan);
        await Eventually(() => contacts.Favourites.Any(f => f.DisplayName == "Megan Bowen"));
    }

    [Fact]
    public async Task AnalyticsListsThePowerBIReports()
    {
        var analytics = app.Get<IAnalyticsViewModel>();
        // Called directly rather than through a command.
        await analytics.GetEmbeddablesAsync();
        // The report must be listed with a non-empty embed token, not just by name.
        await Eventually(() => analytics.Embeddables.Any(e => e.Name == "Collections activity" && e.EmbedToken != ""));
        Assert.DoesNotContain(analytics.Embeddables, e => e.Name == "Ida usage");
    }
}
