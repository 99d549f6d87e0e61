/*
 * Renders a contact browser from an injected contacts view model, building its render tree in code
 * instead of markup. When directory search is enabled, a two-item toggle group switches the view
 * model between contacts and directory mode and reruns its search command. Below the toggle, a
 * paper shows one of two layouts. The first is favourites plus either a flat infinite-scroll list
 * or grouped panels. The second is a single infinite-scroll directory panel. Every list goes
 * through the optional ContactsFilter and draws items with the caller's ItemTemplate. Placeholder
 * texts are read through lambdas at render time, so they follow the view model's loading and busy
 * flags.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using AsyncAwaitBestPractices;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Selrodex.UnifiedClient.SharedUI.Shared;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Contacts;

    /// <summary>
    /// Binds to the view model once in OnInitialized. Dispose hides the base member with new and
    /// forwards to it, so a call made through this type reaches base.Dispose.
    /// </summary>
    public class ContactsList : NowComponent, IDisposable
    {
        #region Parameters
        /// <summary>
        /// When null, lists are shown unfiltered. It is applied on every render by
        /// GetFilteredContacts.
        /// </summary>
        [Parameter]
        public Func<ContactDM, bool> ContactsFilter { get; set; }

        /// <summary>
        /// ContactTemplate invokes this for each contact. Nothing checks it at runtime, so it must
        /// be set before any list renders.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public RenderFragment<ContactDM> ItemTemplate { get; set; }
        #endregion

        #region Services
        [Inject] private IJSRuntime JS { get; set; }

        [Inject] private IContactsViewModel contactsViewModel { get; set; }
        #endregion

        #region Text
        /// <summary>
        /// Loading takes precedence. Otherwise a blank search term means there are simply no
        /// favourites, and any other term means the search matched nothing.
        /// </summary>
        private string FavouritesNothingToShowText
        {
            get
            {
                if (contactsViewModel.IsLoadingFavourites)
                    return Resources.Strings.Loading;

                return string.IsNullOrWhiteSpace(contactsViewModel.SearchTerm)
                    ? Resources.Strings.NoFavoriteContacts
                    : Resources.Strings.SearchResultsNotFound;
            }
        }

        /// <summary>
        /// Shows the searching message while a global search is running, and the not-found message
        /// once it has finished.
        /// </summary>
        private string ContactsNothingToShowText
        {
            get
            {
                return contactsViewModel.IsGlobalSearchBusy
                    ? Resources.Strings.SearchingContacts
                    : Resources.Strings.SearchResultsNotFound;
            }
        }

        private string DirectoryNothingToShowText
        {
            get
            {
                return contactsViewModel.IsGlobalSearchBusy
                    ? Resources.Strings.SearchingGlobalDirectory
                    : Resources.Strings.SearchResultsNotFound;
            }
        }
        #endregion

        #region Layout
        /// <summary>
        /// Emitted before the toggle group so that the group's SelectedClass "selected-style" has a
        /// matching rule.
        /// </summary>
        private const string SelectedStyleMarkup =
            "<style>\r\n    .selected-style {\r\n        background-color: var(--mud-palette-primary-hover);\r\n        color: var(--mud-palette-primary);\r\n        border-bottom: 2px solid var(--mud-palette-primary);\r\n    }\r\n</style>";

        private const string PanelHeaderClass = "ma-0 header-px-0 expand-panel-header";

        /// <summary>
        /// SVG path markup used as the toggle item's icon, for both the selected and unselected
        /// states.
        /// </summary>
        private const string ContactsIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.5 12c1.38 0 2.49-1.12 2.49-2.5S17.88 7 16.5 7C15.12 7 14 8.12 14 9.5s1.12 2.5 2.5 2.5zM9 11c1.66 0 2.99-1.34 2.99-3S10.66 5 9 5C7.34 5 6 6.34 6 8s1.34 3 3 3zm7.5 3c-1.83 0-5.5.92-5.5 2.75V19h11v-2.25c0-1.83-3.67-2.75-5.5-2.75zM9 13c-2.33 0-7 1.17-7 3.5V19h7v-2.25c0-.85.33-2.34 2.37-3.47C10.5 13.1 9.66 13 9 13z\"/>";

        private const string DirectoryIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

        /// <summary>
        /// Sequence numbers are fixed per source position. The toggle group uses 1–12 and is
        /// skipped when directory search is disabled, while the paper always stays at 13, so
        /// diffing keeps matching the same paper.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, SelectedStyleMarkup);

            if (contactsViewModel.DirectorySearchEnabled)
            {
                builder.OpenComponent<MudToggleGroup<bool>>(1);
                builder.AddComponentParameter(2, "Class", "mt-2 mx-4");
                builder.AddComponentParameter(3, "Style", "overflow: initial");
                builder.AddComponentParameter(4, "Outlined", false);
                builder.AddComponentParameter(5, "Rounded", false);
                builder.AddComponentParameter(6, "Delimiters", false);
                builder.AddComponentParameter(7, "Color", Color.Default);
                builder.AddComponentParameter(8, "SelectedClass", "selected-style");
                builder.AddComponentParameter(9, "CheckMark", true);
                // false means contacts and true means directory, matching the Value of the two
                // items built in BuildSearchModeToggles.
                builder.AddComponentParameter(10, "Value", contactsViewModel.IsDirectorySearch);
                // Creating the callback with this as the receiver makes the component re-render
                // after OnSearchModeChanged completes.
                builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnSearchModeChanged));
                builder.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildSearchModeToggles);
                builder.CloseComponent();
            }

            builder.OpenComponent<MudPaper>(13);
            builder.AddComponentParameter(14, "id", BuildId("contactsPaper"));
            builder.AddComponentParameter(15, "Class", "flex-grow-1 overflow-auto px-4");
            builder.AddComponentParameter(16, "Outlined", false);
            builder.AddComponentParameter(17, "Elevation", 0);
            builder.AddComponentParameter(18, "ChildContent", (RenderFragment)BuildPaperContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// The mode is set before the search runs, so SearchCommand executes against the newly
        /// chosen mode.
        /// </summary>
        private async Task OnSearchModeChanged(bool isDirectorySearch)
        {
            contactsViewModel.IsDirectorySearch = isDirectorySearch;
            await contactsViewModel.SearchCommand.ExecuteAsync(null);
        }

        private void BuildSearchModeToggles(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudToggleItem<bool>>(0);
            builder.AddComponentParameter(1, "UnselectedIcon", ContactsIcon);
            builder.AddComponentParameter(2, "SelectedIcon", ContactsIcon);
            builder.AddComponentParameter(3, "Value", false);
            builder.AddComponentParameter(4, "Style", "font-weight: 500");
            builder.AddComponentParameter(5, "Text", Resources.Strings.Contacts);
            builder.CloseComponent();

            builder.OpenComponent<MudToggleItem<bool>>(6);
            builder.AddComponentParameter(7, "UnselectedIcon", DirectoryIcon);
            builder.AddComponentParameter(8, "SelectedIcon", DirectoryIcon);
            builder.AddComponentParameter(9, "Value", true);
            builder.AddComponentParameter(10, "Style", "font-weight: 500");
            builder.AddComponentParameter(11, "Text", Resources.Strings.Directory);
            builder.CloseComponent();
        }

        private void BuildPaperContent(RenderTreeBuilder builder)
        {
            // Contacts show whenever directory mode is off or the feature is disabled, so a
            // leftover IsDirectorySearch of true is ignored when the toggle is hidden. The two
            // branches use different sequence numbers (0 and 6), so switching modes swaps the
            // panels component instead of diffing one into the other.
            if (!contactsViewModel.IsDirectorySearch || !contactsViewModel.DirectorySearchEnabled)
            {
                builder.OpenComponent<MudExpansionPanels>(0);
                builder.AddComponentParameter(1, "MultiExpansion", true);
                builder.AddComponentParameter(2, "Outlined", false);
                builder.AddComponentParameter(3, "Elevation", 0);
                builder.AddComponentParameter(4, "Gutters", false);
                builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildContactPanels);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudExpansionPanels>(6);
            builder.AddComponentParameter(7, "MultiExpansion", true);
            builder.AddComponentParameter(8, "Outlined", false);
            builder.AddComponentParameter(9, "Elevation", 0);
            builder.AddComponentParameter(10, "Gutters", false);
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)BuildDirectoryPanels);
            builder.CloseComponent();
        }

        private void BuildContactPanels(RenderTreeBuilder builder)
        {
            // Favourites only appear while no group filter is active.
            if (!contactsViewModel.FilteredGroupIds.Any())
            {
                AddExpansionPanel(builder, 0, Resources.Strings.Favorites, null,
                    ContactCollection(contactsViewModel.Favourites, () => FavouritesNothingToShowText));
            }

            // Flat mode replaces the group panels with one infinite-scroll list and returns before
            // the group loop.
            if (contactsViewModel.IsFlatContactsList)
            {
                AddExpansionPanel(builder, 1, Resources.Strings.Contacts, null,
                    InfiniteContactCollection(() => ContactsNothingToShowText));
                return;
            }

            // Groups with no contacts are skipped. Every group panel shares sequence 2, and
            // AddExpansionPanel's region keeps their inner sequences separate.
            foreach (var contactGroup in _groupsToDisplay)
            {
                if (contactGroup.Contacts.Count > 0)
                {
                    AddExpansionPanel(builder, 2, contactGroup.Name, "word-break: break-word",
                        ContactCollection(contactGroup.Contacts, null));
                }
            }
        }

        private void BuildDirectoryPanels(RenderTreeBuilder builder)
        {
            AddExpansionPanel(builder, 0, Resources.Strings.Directory, null,
                InfiniteContactCollection(() => DirectoryNothingToShowText));
        }

        /// <summary>
        /// OpenRegion gives each panel its own sequence space, so the inner 0–6 numbering can
        /// repeat across panels. The Style parameter is omitted when style is null, leaving the
        /// panel's default.
        /// </summary>
        private static void AddExpansionPanel(RenderTreeBuilder builder, int sequence, string text, string style, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudExpansionPanel>(0);
            builder.AddComponentParameter(1, "Text", text);
            builder.AddComponentParameter(2, "Class", PanelHeaderClass);
            if (style != null)
                builder.AddComponentParameter(3, "Style", style);
            builder.AddComponentParameter(4, "Gutters", false);
            builder.AddComponentParameter(5, "Expanded", true);
            builder.AddComponentParameter(6, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A null emptyText adds no EmptyResults parameter, which is how group panels are built.
        /// Filtering runs each time the fragment renders, not when it is created.
        /// </summary>
        private RenderFragment ContactCollection(List<ContactDM> contacts, Func<string> emptyText) => builder =>
        {
            builder.OpenComponent<Collection<ContactDM>>(0);
            builder.AddComponentParameter(1, "Items", (IEnumerable<ContactDM>)GetFilteredContacts(contacts));
            builder.AddComponentParameter(2, "Spacing", 0);
            if (emptyText != null)
                builder.AddComponentParameter(3, "EmptyResults", MessageText("mt-10", emptyText));
            builder.AddComponentParameter(4, "ItemTemplate", ContactTemplate());
            builder.CloseComponent();
        };

        /// <summary>
        /// Items come from ContactSearchResults, and GetNextPage is handed over as the provider for
        /// further pages. EmptyResults is always set here, unlike ContactCollection.
        /// </summary>
        private RenderFragment InfiniteContactCollection(Func<string> emptyText) => builder =>
        {
            builder.OpenComponent<InfiniteScrollCollection<ContactDM>>(0);
            builder.AddComponentParameter(1, "Items", (IEnumerable<ContactDM>)GetFilteredContacts(contactsViewModel.ContactSearchResults));
            builder.AddComponentParameter(2, "InfiniteScrollItemsProvider", new InfiniteScrollCollection<ContactDM>.InfiniteScrollItemsProviderDelegate(GetNextPage));
            builder.AddComponentParameter(3, "InfiniteScrollMoreItems", true);
            builder.AddComponentParameter(4, "Spacing", 0);
            builder.AddComponentParameter(5, "EmptyResults", MessageText("mt-10", emptyText));
            builder.AddComponentParameter(6, "ItemTemplate", ContactTemplate());
            builder.AddComponentParameter(7, "InfiniteScrollLoadingTemplate", MessageText("my-10", () => Resources.Strings.Loading));
            builder.CloseComponent();
        };

        /// <summary>
        /// Wraps ItemTemplate so that both collection types receive a
        /// RenderFragment&lt;ContactDM&gt; that defers to the parent's template.
        /// </summary>
        private RenderFragment<ContactDM> ContactTemplate() => contact => builder =>
        {
            builder.AddContent(0, ItemTemplate.Invoke(contact));
        };

        /// <summary>
        /// text() is called only when MudText renders its child content, so the message reflects
        /// the state at that moment rather than when the fragment was built.
        /// </summary>
        private static RenderFragment MessageText(string cssClass, Func<string> text) => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Class", cssClass);
            builder.AddComponentParameter(2, "Align", Align.Center);
            builder.AddComponentParameter(3, "Typo", Typo.h5);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text())));
            builder.CloseComponent();
        };
        #endregion
        
        /// <summary>
        /// Re-evaluated on every access. Non-empty FilteredGroups win; otherwise all ContactGroups
        /// are shown.
        /// </summary>
        private List<ContactGroupDM> _groupsToDisplay => contactsViewModel.FilteredGroups.Count > 0 ? contactsViewModel.FilteredGroups : contactsViewModel.ContactGroups;
        /// <summary>
        /// Runs once before the first render, so the view model is bound before any list is built.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("contacts", "list");

            SetBindingContext(contactsViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Forwards to the view model and hands its boolean result back to the infinite scroll
        /// collection.
        /// </summary>
        protected async Task<bool> GetNextPage()
        {
            return await contactsViewModel.SearchGetNextPageAsync();
        }
        
        /// <summary>
        /// Returns a new list when a filter is set and the same instance otherwise. For example, a
        /// null contacts makes Where throw ArgumentNullException, which is caught, so null is
        /// returned. An ArgumentNullException thrown from inside the filter is caught the same way
        /// and yields the unfiltered list.
        /// </summary>
        public List<ContactDM> GetFilteredContacts(List<ContactDM> contacts)
        {

            if (ContactsFilter != null)
            {
                try
                {
                    return contacts.Where(ContactsFilter).ToList();
                }
                catch (ArgumentNullException)
                {
                    return contacts;
                }
                
            }
            return contacts;
        }
    }
