/*
 * Builds the search results page from the injected ISearchViewModel: an optional dismissible
 * alert, then one section per result category. Each section is rendered only when it has hits and
 * either its own filter flag is on or no filters are set. Paged categories read their page number
 * from the view model and write a newly picked page straight back to it. A collection pick in the
 * knowledge section is passed up through OnCollectionSelected. Alerts arrive through an
 * AlertNotificationHelper that OnInitialized subscribes to the view model's NotificationRaised
 * event and Dispose unsubscribes.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Services.Models.Search;
using Selrodex.UnifiedClient.Utility.Notification;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search;

public class SearchResults : NowComponent, IDisposable
{
    /// <summary>
    /// Holds the alert state the render reads: Visible decides whether the MudAlert appears, and
    /// Severity and Text fill it. It is fed by the view model's NotificationRaised event and
    /// cleared through Reset when the close icon is clicked.
    /// </summary>
    private AlertNotificationHelper notification = new AlertNotificationHelper();

    /// <summary>
    /// Raised after the KnowledgeCollectionsSearchResults child reports a collection pick, by way
    /// of OnCollectionSelectedHandler.
    /// </summary>
    [Parameter] public EventCallback OnCollectionSelected { get; set; }

    [Inject] private NavigationManager navigationManager { get; set; } = null!;

    [Inject] private ISearchViewModel searchViewModel { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            // A null helper is treated the same as a hidden one.
            if (notification?.Visible ?? false)
            {
                content.OpenComponent<MudAlert>(2);
                content.AddComponentParameter(3, "Severity", notification.Severity);
                content.AddComponentParameter(4, "Variant", Variant.Filled);
                content.AddComponentParameter(5, "ShowCloseIcon", true);
                // Closing the alert calls Reset on the helper, with this component as the
                // callback's receiver.
                content.AddComponentParameter(6, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => notification.Reset()));
                content.AddAttribute(7, "ChildContent", (RenderFragment)(alert => alert.AddContent(8, notification?.Text)));
                content.CloseComponent();
            }

            // The same view model object, used here only to read IsBusy, which is passed to each
            // paged section.
            IViewModelBase viewModelBase = searchViewModel;

            // Every category uses this visibility rule. With no filters set, each non-empty
            // category is shown. Once any filter is set, only categories whose own flag is on
            // appear: enabling just the email filter hides the doc link, collections, drive,
            // files, calls and contacts even when they have hits. DocLink is checked for null
            // instead of an entry count.
            if (searchViewModel.DocLink is not null
                && (searchViewModel.IsDocLinkFilterEnabled || !searchViewModel.HasFilters))
            {
                content.OpenComponent<DocLinkSearchResults>(9);
                content.AddComponentParameter(10, "Result", searchViewModel.DocLink);
                content.CloseComponent();
            }

            if (searchViewModel.Emails.Entries.Count > 0
                && (searchViewModel.IsEmailsFilterEnabled || !searchViewModel.HasFilters))
            {
                content.OpenComponent<EmailSearchResults>(11);
                content.AddComponentParameter(12, "Title", Strings.Email);
                content.AddComponentParameter(13, "Results", searchViewModel.Emails);
                content.AddComponentParameter(14, "IsBusy", viewModelBase.IsBusy);
                content.AddComponentParameter(15, "TotalPages", searchViewModel.Emails.TotalPages);
                content.AddComponentParameter(16, "SelectedPage", searchViewModel.EmailsSelectedPage);
                // A page picked in the email section is written back to EmailsSelectedPage; the
                // paged sections below follow the same pattern, each with its own property.
                content.AddComponentParameter(17, "SelectedPageChanged", EventCallback.Factory.Create<int>(this, value => searchViewModel.EmailsSelectedPage = value));
                content.CloseComponent();
            }

            if (searchViewModel.KnowledgeCollections.Entries.Count > 0
                && (searchViewModel.IsKnowledgeCollectionsFilterEnabled || !searchViewModel.HasFilters))
            {
                content.OpenComponent<KnowledgeCollectionsSearchResults>(18);
                content.AddComponentParameter(19, "Title", Strings.Collections);
                content.AddComponentParameter(20, "Results", searchViewModel.KnowledgeCollections);
                content.AddComponentParameter(21, "IsBusy", viewModelBase.IsBusy);
                content.AddComponentParameter(22, "TotalPages", searchViewModel.KnowledgeCollections.TotalPages);
                // Collections also get a selection callback, which runs through
                // OnCollectionSelectedHandler to this component's OnCollectionSelected parameter.
                content.AddComponentParameter(23, "OnCollectionSelected", EventCallback.Factory.Create(this, OnCollectionSelectedHandler));
                content.AddComponentParameter(24, "SelectedPage", searchViewModel.KnowledgeCollectionsSelectedPage);
                content.AddComponentParameter(25, "SelectedPageChanged", EventCallback.Factory.Create<int>(this, value => searchViewModel.KnowledgeCollectionsSelectedPage = value));
                content.CloseComponent();
            }

            if (searchViewModel.Drive.Entries.Count > 0
                && (searchViewModel.IsDriveFilterEnabled || !searchViewModel.HasFilters))
            {
                // Drive, files and calls share ContentSearchResults but use separate sequence
                // numbers, so the renderer keeps the three instances apart when some are shown and
                // others hidden.
                content.OpenComponent<ContentSearchResults>(26);
                content.AddComponentParameter(27, "Title", Strings.SharePoint);
                content.AddComponentParameter(28, "Results", searchViewModel.Drive);
                content.AddComponentParameter(29, "IsBusy", viewModelBase.IsBusy);
                content.AddComponentParameter(30, "TotalPages", searchViewModel.Drive.TotalPages);
                content.AddComponentParameter(31, "SelectedPage", searchViewModel.DriveSelectedPage);
                content.AddComponentParameter(32, "SelectedPageChanged", EventCallback.Factory.Create<int>(this, value => searchViewModel.DriveSelectedPage = value));
                content.CloseComponent();
            }

            if (searchViewModel.Files.Entries.Count > 0
                && (searchViewModel.IsFilesFilterEnabled || !searchViewModel.HasFilters))
            {
                content.OpenComponent<ContentSearchResults>(33);
                content.AddComponentParameter(34, "Title", Strings.Files);
                content.AddComponentParameter(35, "Results", searchViewModel.Files);
                content.AddComponentParameter(36, "IsBusy", viewModelBase.IsBusy);
                content.AddComponentParameter(37, "TotalPages", searchViewModel.Files.TotalPages);
                content.AddComponentParameter(38, "SelectedPage", searchViewModel.FilesSelectedPage);
                content.AddComponentParameter(39, "SelectedPageChanged", EventCallback.Factory.Create<int>(this, value => searchViewModel.FilesSelectedPage = value));
                content.CloseComponent();
            }

            if (searchViewModel.Calls.Entries.Count > 0
                && (searchViewModel.IsCallsFilterEnabled || !searchViewModel.HasFilters))
            {
                content.OpenComponent<ContentSearchResults>(40);
                content.AddComponentParameter(41, "Title", Strings.Calls);
                content.AddComponentParameter(42, "Results", searchViewModel.Calls);
                content.AddComponentParameter(43, "IsBusy", viewModelBase.IsBusy);
                content.AddComponentParameter(44, "TotalPages", searchViewModel.Calls.TotalPages);
                content.AddComponentParameter(45, "SelectedPage", searchViewModel.CallsSelectedPage);
                content.AddComponentParameter(46, "SelectedPageChanged", EventCallback.Factory.Create<int>(this, value => searchViewModel.CallsSelectedPage = value));
                content.CloseComponent();
            }

            // Contacts are a plain list with no paging: a heading, then one nav link per contact
            // wrapping a Contact view.
            if (searchViewModel.Contacts.Count > 0
                && (searchViewModel.IsContactFilterEnabled || !searchViewModel.HasFilters))
            {
                content.OpenComponent<MudText>(47);
                content.AddComponentParameter(48, "id", BuildId("contactResults"));
                content.AddAttribute(49, "ChildContent", (RenderFragment)(title => title.AddContent(50, Strings.Contacts)));
                content.CloseComponent();

                foreach (ContactDM contact in searchViewModel.Contacts)
                {
                    content.OpenComponent<MudNavLink>(51);
                    content.AddAttribute(52, "ChildContent", (RenderFragment)(link =>
                    {
                        link.OpenComponent<Contact>(53);
                        link.AddComponentParameter(54, "ContactDM", contact);
                        link.CloseComponent();
                    }));
                    content.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("search", "results");

        SetBindingContext(searchViewModel);

        // Dispose removes exactly this handler, so the subscription here and the removal there
        // must stay paired if either changes.
        searchViewModel.NotificationRaised += notification.NotificationRaisedHandler;
    }

    /// <summary>
    /// Detaches the helper's handler before calling the base Dispose; left attached, the view model
    /// would keep a reference to the helper and keep invoking it after this component is gone.
    /// </summary>
    public void Dispose()
    {
        if (notification is not null)
        {
            searchViewModel.NotificationRaised -= notification.NotificationRaisedHandler;
        }
        base.Dispose();
    }

    /// <summary>
    /// Forwards the collection pick to the parent; when no parent set OnCollectionSelected,
    /// InvokeAsync completes without doing anything.
    /// </summary>
    private async Task OnCollectionSelectedHandler()
    {
        await OnCollectionSelected.InvokeAsync();
    }
}
