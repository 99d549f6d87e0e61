/*
 * Runs one search term against several sources at once (workspace files, workspace calls,
 * SharePoint drive, contacts, a doc link, Outlook email and knowledge collections) and holds one
 * page of results for each, along with per-source filter toggles and search-bar settings. Changing
 * SearchTerm runs SearchCommand, which clears every result set, cancels the service's pending
 * searches and starts every source search in parallel while IsBusy is set. Each paged source also
 * has a selected-page property. Changing it queries that source again for the new page and refills
 * the same results object, which doubles as the lock shared with ClearAll. Constructor callbacks
 * from the search service, the ask-Ida service and the settings provider keep the availability and
 * search-bar flags current, and search-service notifications are turned into resource-string
 * messages and raised again.
 */
using CommunityToolkit.Mvvm.Input;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.Email;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Search;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.Utility.Extensions;
using System.Collections.ObjectModel;
using System.Net.Http;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class SearchViewModel : ViewModelBase<SearchServiceNotificationCodeDM>, ISearchViewModel
{
    /// <summary>
    /// Holds the arguments for one SearchContentAsync call: a 1-based page, the results object to
    /// refill (also locked on), the source and type filters, and whether the call came from a page
    /// change.
    /// </summary>
    public class SearchContentParams
    {
        public int Page { get; set; } = 1;
        public SearchResultsDM<ContentSearchResultDM> Results { get; set; } = new();
        public ContentSearchSource SearchSource { get; set; } = default;
        public ContentSearchTypes SearchTypes { get; set; } = default;
        /// <summary>
        /// When true, SearchContentAsync sets IsBusy around its update. Page handlers pass !IsBusy,
        /// so a page reload that runs during a full search leaves IsBusy alone and cannot clear it
        /// before SearchAsync finishes.
        /// </summary>
        public bool PageChanged { get; init; } = false;
    }

    /// <summary>
    /// Arguments for SearchEmailsAsync, with the same page and PageChanged rules as
    /// SearchContentParams but no source or type.
    /// </summary>
    public class SearchEmailParams
    {
        public int Page { get; set; } = 1;
        public SearchResultsDM<EmailSearchResultDM> Results { get; set; } = new();
        public bool PageChanged { get; init; } = false;
    }

    /// <summary>
    /// Arguments for SearchKnowledgeCollectionAsync, with the same page and PageChanged rules as
    /// SearchContentParams.
    /// </summary>
    public class SearchKnowledgeCollectionParams
    {
        public int Page { get; set; } = 1;
        public SearchResultsDM<KnowledgeCollectionSearchResultDM> Results { get; set; } = new();
        public bool PageChanged { get; init; } = false;
    }

    /// <summary>
    /// Mirrors the ask-Ida service's HasIda value and is refreshed by
    /// HandleAskIdaServiceHasIdaChanged.
    /// </summary>
    [ObservableProperty]
    private bool isIdaAvailable;

    /// <summary>
    /// True only when the search-bar setting allows ask-Ida and the service reports HasIda.
    /// </summary>
    [ObservableProperty]
    private bool isIdaEnabledInSearchBar;

    [ObservableProperty]
    private bool isSearchEnabledInSearchBar = true;

    [ObservableProperty]
    private bool isIdaPrimaryInSearchBar = true;

    /// <summary>
    /// Cached value of the "askIda" search-bar entry from the homepage settings. It is not
    /// observable because it only feeds IsIdaEnabledInSearchBar.
    /// </summary>
    private bool isAskIdaSearchSettingEnabled = false;

    [ObservableProperty]
    private string searchTerm = String.Empty;

    /// <summary>
    /// Pages are 1-based in this view model; every service call passes Page - 1 and adds 1 back to
    /// the returned CurrentPage.
    /// </summary>
    protected const int FIRST_PAGE = 1;
    protected const int PAGE_SIZE = 5;

    // Naming as defined in Services > Services > SearchService
    [ObservableProperty]
    private int filesSelectedPage = FIRST_PAGE;

    [ObservableProperty]
    private int callsSelectedPage = FIRST_PAGE;

    [ObservableProperty]
    private int driveSelectedPage = FIRST_PAGE;

    [ObservableProperty]
    private int emailsSelectedPage = FIRST_PAGE;

    [ObservableProperty]
    private int knowledgeCollectionsSelectedPage = FIRST_PAGE;

    /// <summary>
    /// Searches clear and refill these result instances in place rather than assigning new ones,
    /// and each instance is the lock object for its own updates.
    /// </summary>
    [ObservableProperty]
    private SearchResultsDM<ContentSearchResultDM> files = new();

    [ObservableProperty]
    private SearchResultsDM<ContentSearchResultDM> calls = new();

    [ObservableProperty]
    private SearchResultsDM<ContentSearchResultDM> drive = new();

    [ObservableProperty]
    private SearchResultsDM<EmailSearchResultDM> emails = new();

    [ObservableProperty]
    private SearchResultsDM<KnowledgeCollectionSearchResultDM> knowledgeCollections = new();

    /// <summary>
    /// Unlike the paged result sets, SearchContactsAsync replaces this collection outright with a
    /// freshly mapped one.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ContactDM> contacts = new();

    [ObservableProperty]
    private DoclinkResultDM? docLink;

    /// <summary>
    /// Set from the search service's IsWorkSpaceEnabled callback; files and calls share that one
    /// flag.
    /// </summary>
    [ObservableProperty]
    private bool isFilesAvailable = false;

    [ObservableProperty]
    private bool isFilesFilterEnabled = false;

    [ObservableProperty]
    private bool isCallsAvailable = false;

    [ObservableProperty]
    private bool isCallsFilterEnabled = false;

    [ObservableProperty]
    private bool isDriveAvailable = false;

    [ObservableProperty]
    private bool isDriveFilterEnabled = false;

    [ObservableProperty]
    private bool isContactFilterEnabled = false;

    [ObservableProperty]
    private bool isDocLinkFilterEnabled = false;

    [ObservableProperty]
    private bool isEmailsAvailable = false;

    [ObservableProperty]
    private bool isEmailsFilterEnabled = false;

    /// <summary>
    /// Starts true, and no callback in this class changes it.
    /// </summary>
    [ObservableProperty]
    private bool isKnowledgeCollectionsAvailable = true;

    [ObservableProperty]
    private bool isKnowledgeCollectionsFilterEnabled = false;

    /// <summary>
    /// Each Toggle command flips one filter flag; HasFilters combines these flags with source
    /// availability.
    /// </summary>
    [RelayCommand]
    private void ToggleFiles()
    {
        IsFilesFilterEnabled = !IsFilesFilterEnabled;
    }

    [RelayCommand]
    private void ToggleCalls()
    {
        IsCallsFilterEnabled = !IsCallsFilterEnabled;
    }

    [RelayCommand]
    private void ToggleDrive()
    {
        IsDriveFilterEnabled = !IsDriveFilterEnabled;
    }

    [RelayCommand]
    private void ToggleContact()
    {
        IsContactFilterEnabled = !IsContactFilterEnabled;
    }

    [RelayCommand]
    private void ToggleDocLink()
    {
        IsDocLinkFilterEnabled = !IsDocLinkFilterEnabled;
    }

    [RelayCommand]
    private void ToggleEmails()
    {
        IsEmailsFilterEnabled = !IsEmailsFilterEnabled;
    }

    [RelayCommand]
    private void ToggleKnowledgeCollections()
    {
        IsKnowledgeCollectionsFilterEnabled = !IsKnowledgeCollectionsFilterEnabled;
    }

    /// <summary>
    /// Passes straight through to SearchTerm, so setting it starts a search just as the bound
    /// property does.
    /// </summary>
    public string TestSearchTerm
    {
        get { return SearchTerm; }
        set { SearchTerm = value; }
    }

    /// <summary>
    /// Counts every loaded item, and a non-null DocLink counts as one; for example, 2 files and
    /// nothing else gives 2 &gt; 0, so it is true.
    /// </summary>
    public bool HasResults => (Files.Entries.Count + Calls.Entries.Count + Contacts.Count + Drive.Entries.Count + Emails.Entries.Count + KnowledgeCollections.Entries.Count + (DocLink != null ? 1 : 0)) > 0;
    /// <summary>
    /// True when at least one source is both usable and filtered on. Contacts and doc link use
    /// IsContactsEnabled and IsDocLinkEnabled, while the rest use the Is...Available flags. For
    /// example, IsEmailsAvailable and IsEmailsFilterEnabled both true make that clause false, so
    /// the whole AND is false and HasFilters is true.
    /// </summary>
    public bool HasFilters => !((!IsContactsEnabled || !IsContactFilterEnabled) && (!IsDocLinkEnabled || !IsDocLinkFilterEnabled) && (!IsFilesAvailable || !IsFilesFilterEnabled) 
        && (!IsCallsAvailable || !IsCallsFilterEnabled) && (!IsDriveAvailable || !IsDriveFilterEnabled) && (!IsEmailsAvailable || !IsEmailsFilterEnabled) && (!IsKnowledgeCollectionsAvailable || !IsKnowledgeCollectionsFilterEnabled));

    /// <summary>
    /// Plain properties with no change notification. When false, SearchContactsAsync and
    /// SearchDocLinkAsync return without calling the service.
    /// </summary>
    public bool IsContactsEnabled { get; set; } = false;
    public bool IsDocLinkEnabled { get; set; } = false;

    /// <summary>
    /// Maps the search service's result models to the DM types shown in the view.
    /// </summary>
    public readonly IMapper mapper;
    private readonly ISearchService searchService;
    private readonly IAskIdaService _askIdaService;
    private readonly ISettingsProvider _settingsProvider;

    /// <summary>
    /// Wires the availability flags to the matching search-service properties, subscribes to
    /// service notifications, and hooks the ask-Ida and homepage-settings changes.
    /// </summary>
    public SearchViewModel(ISearchService searchService, IAskIdaService askIdaService, ISettingsProvider settingsProvider, IMapper mapper)
    {
        this.searchService = searchService;
        _askIdaService = askIdaService;
        _settingsProvider = settingsProvider;

        // One workspace switch controls both the files and calls sources.
        searchService.RegisterPropertyChangedCallback(nameof(searchService.IsWorkSpaceEnabled), () => 
        { 
            IsCallsAvailable = searchService.IsWorkSpaceEnabled;
            IsFilesAvailable = searchService.IsWorkSpaceEnabled; 
        });

        searchService.RegisterPropertyChangedCallback(nameof(searchService.IsSharepointEnabled), () => { IsDriveAvailable = searchService.IsSharepointEnabled; });

        searchService.RegisterPropertyChangedCallback(nameof(searchService.IsEmailEnabled), () => { IsEmailsAvailable = searchService.IsEmailEnabled; });

        this.mapper = mapper;

        searchService.NotificationRaised += SearchService_NotificationRaised;
        // A change in HasIda recomputes IsIdaAvailable and the combined search-bar flag.
        askIdaService.RegisterPropertyChangedCallback(s => s.HasIda, HandleAskIdaServiceHasIdaChanged);

        // Homepage customization JSON changes reload the search-bar entries and the ask-Ida
        // primary flag.
        settingsProvider.RegisterPropertyChangedCallback(s => s.HomepageCustomizationJson, HandleCustomizationSettingsChanged);
    }

    /// <summary>
    /// Backs the generated SearchCommand. IsBusy is set before the page resets inside the
    /// per-source searches, so the page-change handlers they trigger see IsBusy and pass
    /// PageChanged false.
    /// </summary>
    [RelayCommand]
    public async Task SearchAsync()
    {
        IsBusy = true;

        // Results are cleared even for an empty term, so clearing the box leaves every source
        // empty.
        ClearAll();

        // Asks the service to stop earlier searches, whose results would otherwise land after this
        // search's results.
        searchService.CancelSearches();

        if (!string.IsNullOrEmpty(SearchTerm))
        {
            // Every search starts before anything is awaited, so the sources are queried
            // concurrently and each fills its own results object as soon as it returns.
            var waitTasks = new List<Task>();

            waitTasks.Add(SearchWorkspaceFilesAsync());
            waitTasks.Add(SearchWorkspaceCallsAsync());
            waitTasks.Add(SearchSharePointDriveAsync());
            waitTasks.Add(SearchContactsAsync());
            waitTasks.Add(SearchDocLinkAsync());
            waitTasks.Add(SearchOutlookEmailsAsync());
            waitTasks.Add(SearchKnowledgeCollectionsAsync());

            await Task.WhenAll(waitTasks);
        }

        IsBusy = false;
    }

    /// <summary>
    /// Requests five results for the 0-based page: Page 3 asks for page 2, and Page 0 or a negative
    /// page asks for page 0. The await sits outside the lock because C# does not allow await inside
    /// a lock block.
    /// </summary>
    private async Task SearchEmailsAsync(SearchEmailParams searchParams)
    {
        var search_emails_result = await searchService.GetEmailAsync(SearchTerm, (searchParams.Page > 0 ? searchParams.Page - 1 : 0), 5);

        // The lock keeps this refill from interleaving with ClearAll or another page load writing
        // to the same Emails instance.
        lock (searchParams.Results)
        {
            if (searchParams.PageChanged)
            {
                IsBusy = true;
            }

            searchParams.Results.Clear();

            foreach (EmailSearchResult email in search_emails_result.Entries)
            {
                var emailResult = mapper.Map<EmailSearchResultDM>(email);

                searchParams.Results.Entries.Add(emailResult);
            }

            searchParams.Results.PageSize = search_emails_result.PageSize;
            searchParams.Results.TotalPages = search_emails_result.TotalPages;
            // Converts the service's 0-based page back to 1-based, so a returned page 0 is shown
            // as page 1.
            searchParams.Results.CurrentPage = search_emails_result.CurrentPage + 1;

            if (searchParams.PageChanged)
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Same flow as SearchEmailsAsync: fetch five results for Page - 1, then clear, map and refill
    /// the shared results under its lock, storing CurrentPage as 1-based.
    /// </summary>
    private async Task SearchKnowledgeCollectionAsync(SearchKnowledgeCollectionParams searchParams)
    {
        var search_knowledgeCollection_result = await searchService.GetKnowledgeCollectionAsync(SearchTerm, (searchParams.Page > 0 ? searchParams.Page - 1 : 0), 5);

        lock (searchParams.Results)
        {
            if (searchParams.PageChanged)
            {
                IsBusy = true;
            }

            searchParams.Results.Clear();

            foreach (KnowledgeCollectionSearchResult knowledgeCollection in search_knowledgeCollection_result.Entries)
            {
                var knowledgeCollectionResult = mapper.Map<KnowledgeCollectionSearchResultDM>(knowledgeCollection);

                searchParams.Results.Entries.Add(knowledgeCollectionResult);
            }

            searchParams.Results.PageSize = search_knowledgeCollection_result.PageSize;
            searchParams.Results.TotalPages = search_knowledgeCollection_result.TotalPages;
            searchParams.Results.CurrentPage = search_knowledgeCollection_result.CurrentPage + 1;

            if (searchParams.PageChanged)
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Loads one page of content for the given source and types. Each mapped entry is added at
    /// once, and a background task then asks the service for updated details and patches that same
    /// item in place. The tasks are collected inside the lock but awaited after it is released, so
    /// the list appears before the updates finish.
    /// </summary>
    private async Task SearchContentAsync(SearchContentParams searchParams)
    {
        // Uses the same page conversion as the other loaders: Page 1 asks for page 0, and Page 0
        // or below also asks for page 0.
        var results = await searchService.GetContentAsync(SearchTerm, (searchParams.Page > 0 ? searchParams.Page - 1 : 0), 5, searchParams.SearchSource, searchParams.SearchTypes);

        List<Task> updateAwaitTasks = new();
        lock (searchParams.Results)
        {
            if (searchParams.PageChanged)
            {
                IsBusy = true;
            }

            searchParams.Results.Clear();
            foreach (var entry in results.Entries)
            {
                var searchResult = mapper.Map<ContentSearchResultDM>(entry);

                searchParams.Results.Entries.Add(searchResult);

                // The closure captures both the service entry and the DM already in the list, so
                // the update changes the visible item rather than adding a new one.
                updateAwaitTasks.Add(Task.Run(async () =>
                {
                    var updatedSearchResult = await searchService.UpdateContentAsync(entry, searchParams.SearchSource);

                    // A null update leaves the initially mapped values in place.
                    if (updatedSearchResult != null)
                    {
                        searchResult.Update(mapper.Map<ContentSearchResultDM>(updatedSearchResult));
                    }
                }));
            }
            searchParams.Results.PageSize = results.PageSize;
            searchParams.Results.TotalPages = results.TotalPages;
            searchParams.Results.CurrentPage = results.CurrentPage + 1;

            if (searchParams.PageChanged)
            {
                IsBusy = false;
            }
        }

        await Task.WhenAll(updateAwaitTasks);
    }

    /// <summary>
    /// Takes each result object's lock so a clear cannot run in the middle of a refill. Setting
    /// DocLink to null goes through the generated property and raises its change notification.
    /// </summary>
    private void ClearAll()
    {
        // Calling OnPropertyChanged is intentionally avoided when clearing/updating the lists below
        // The SearchResultDM has the callbacks set for property changed and would end up clearing
        // the list and adding it back during each clear. This is especially harmful during search because
        // the results are likely to return out of order and would result in a show of 1, 3, 2 results for a search.

        lock (Files)
        {
            Files.Clear();
        }

        lock (Calls)
        {
            Calls.Clear();
        }

        lock (Drive)
        {
            Drive.Clear();
        }

        lock (Contacts)
        {
            Contacts.Clear();
        }

        lock (Emails)
        {
            Emails.Clear();
        }

        lock (KnowledgeCollections)
        {
            KnowledgeCollections.Clear();
        }

        DocLink = null;
    }

    /// <summary>
    /// When disabled, the search returns at once and Contacts stays as ClearAll left it, which is
    /// empty.
    /// </summary>
    private async Task SearchContactsAsync()
    {
        if (IsContactsEnabled)
        {
            var contact_results = await searchService.GetContactsAsync(SearchTerm);

            // A null response also leaves the cleared collection in place.
            if (contact_results == null)
            {
                return;
            }

            // Assigning the property replaces the instance and raises change notification. The
            // lock is taken on the instance that was current before the assignment.
            lock (Contacts)
            {
                Contacts = mapper.Map<ObservableCollection<ContactDM>>(contact_results);
            }
        }
    }

    /// <summary>
    /// Resets the selected page and then loads page 1 of workspace files into the shared Files
    /// object.
    /// </summary>
    private async Task SearchWorkspaceFilesAsync()
    {
		// If the page was not already 1, this assignment also fires OnFilesSelectedPageChanged,
		// which queries page 1 with PageChanged false because IsBusy is set. The same applies to
		// the other four paged sources.
		FilesSelectedPage = FIRST_PAGE;

        var search_params = new SearchContentParams
		{
			Page = FIRST_PAGE,
			SearchSource = ContentSearchSource.Workspace,
			SearchTypes = ContentSearchTypes.File,
			Results = Files,
			PageChanged = false,
		};

        await SearchContentAsync(search_params);
    }

    /// <summary>
    /// Same as the files search, but for workspace calls.
    /// </summary>
    private async Task SearchWorkspaceCallsAsync()
    {
        CallsSelectedPage = FIRST_PAGE;

        var search_params = new SearchContentParams
        {
            Page = FIRST_PAGE,
            SearchSource = ContentSearchSource.Workspace,
            SearchTypes = ContentSearchTypes.Call,
            Results = Calls,
            PageChanged = false,
        };

        await SearchContentAsync(search_params);
    }

    /// <summary>
    /// Same as the files search, but for the drive source.
    /// </summary>
    private async Task SearchSharePointDriveAsync()
    {
        DriveSelectedPage = FIRST_PAGE;

        var search_params = new SearchContentParams
        {
            Page = FIRST_PAGE,
            SearchSource = ContentSearchSource.Drive,
            SearchTypes = ContentSearchTypes.File,
            Results = Drive,
            PageChanged = false,
        };

        await SearchContentAsync(search_params);
    }

    /// <summary>
    /// Resets the email page and loads page 1 into Emails.
    /// </summary>
    private async Task SearchOutlookEmailsAsync()
    {
        EmailsSelectedPage = FIRST_PAGE;

        var search_emails_params = new SearchEmailParams
        {
            Page = FIRST_PAGE,
            Results = Emails,
            PageChanged = false,
        };

        await SearchEmailsAsync(search_emails_params);
    }

    /// <summary>
    /// Resets the knowledge-collection page and loads page 1 into KnowledgeCollections.
    /// </summary>
    private async Task SearchKnowledgeCollectionsAsync()
    {
        KnowledgeCollectionsSelectedPage = FIRST_PAGE;

        var search_KnowledgeCollection_params = new SearchKnowledgeCollectionParams
        {
            Page = FIRST_PAGE,
            Results = KnowledgeCollections,
            PageChanged = false,
        };

        await SearchKnowledgeCollectionAsync(search_KnowledgeCollection_params);
    }

    /// <summary>
    /// Skipped when IsDocLinkEnabled is false. A null result leaves DocLink at the null that
    /// ClearAll set.
    /// </summary>
    private async Task SearchDocLinkAsync()
    {
        if (IsDocLinkEnabled)
        {
            var search_doclink_result = await searchService.GetDocLinkAsync(SearchTerm);
            if (search_doclink_result != null)
            {
                DocLink = mapper.Map<DoclinkResultDM>(search_doclink_result);
            }
        }
    }

    /// <summary>
    /// Every distinct change of the term starts a new full search; earlier in-flight searches are
    /// stopped through CancelSearches.
    /// </summary>
    partial void OnSearchTermChanged(string value)
    {
        SearchCommand.Execute(null);
    }

    /// <summary>
    /// Runs only when the page value actually changes. For example, moving from page 1 to 2 while
    /// idle passes PageChanged true, so IsBusy is shown during the refill of Files.
    /// </summary>
    async partial void OnFilesSelectedPageChanged(int value)
    {
        var search_params = new SearchContentParams
        {
            Page = value,
            SearchSource = ContentSearchSource.Workspace,
            SearchTypes = ContentSearchTypes.File,
            Results = Files,
            PageChanged = !IsBusy,
        };

        await SearchContentAsync(search_params);
    }

    /// <summary>
    /// Same as the files page handler, for workspace calls.
    /// </summary>
    async partial void OnCallsSelectedPageChanged(int value)
    {
        var search_params = new SearchContentParams
        {
            Page = value,
            SearchSource = ContentSearchSource.Workspace,
            SearchTypes = ContentSearchTypes.Call,
            Results = Calls,
            PageChanged = !IsBusy,
        };

        await SearchContentAsync(search_params);
    }

    /// <summary>
    /// Same as the files page handler, for the drive source.
    /// </summary>
    async partial void OnDriveSelectedPageChanged(int value)
    {
        var search_params = new SearchContentParams
        {
            Page = value,
            SearchSource = ContentSearchSource.Drive,
            SearchTypes = ContentSearchTypes.File,
            Results = Drive,
            PageChanged = !IsBusy,
        };

        await SearchContentAsync(search_params);
    }

    /// <summary>
    /// Reloads Emails for the new page, using the same IsBusy rule as the content handlers.
    /// </summary>
    async partial void OnEmailsSelectedPageChanged(int value)
    {
        var searchParams = new SearchEmailParams
        {
            Page = value,
            Results = Emails,
            PageChanged = !IsBusy
        };

        await SearchEmailsAsync(searchParams);
    }

    /// <summary>
    /// Reloads KnowledgeCollections for the new page, using the same IsBusy rule.
    /// </summary>
    async partial void OnKnowledgeCollectionsSelectedPageChanged(int value)
    {
        var searchParams = new SearchKnowledgeCollectionParams
        {
            Page = value,
            Results = KnowledgeCollections,
            PageChanged = !IsBusy
        };

        await SearchKnowledgeCollectionAsync(searchParams);
    }

    /// <summary>
    /// Converts a search-service notification into a resource-string message and raises it again
    /// with the original severity.
    /// </summary>
    private void SearchService_NotificationRaised(NotificationArgs<SearchServiceNotificationCode, object>? args)
    {
        if (args != null)
        {
            var severity = args.Severity;
            var message = string.Empty;
            // Casts the service code to the view-model enum by its numeric value.
            var code = (SearchServiceNotificationCodeDM)args.Code;

            switch (code)
            {
                case SearchServiceNotificationCodeDM.DriveNetworkError:
                    // Network errors insert the HTTP status code from the payload. If the payload
                    // is not an HttpRequestException, the argument is null and string.Format
                    // leaves that placeholder empty.
                    message = string.Format(Strings.SharePointNetworkErrorPartial, (args.Payload as HttpRequestException)?.StatusCode);
                    break;
                case SearchServiceNotificationCodeDM.OutlookNetworkError:
                    message = string.Format(Strings.OutlookNetworkErrorPartial, (args.Payload as HttpRequestException)?.StatusCode);
                    break;
                case SearchServiceNotificationCodeDM.WorkspaceNetworkError:
                    message = string.Format(Strings.WorkspaceNetworkErrorPartial, (args.Payload as HttpRequestException)?.StatusCode);
                    break;
                case SearchServiceNotificationCodeDM.KnowledgeCollectionNetworkError:
                    message = string.Format(Strings.KnowledgeCollectionNetworkErrorPartial, (args.Payload as HttpRequestException)?.StatusCode);
                    break;
                case SearchServiceNotificationCodeDM.DriveGenericError:
                    message = Strings.SharePointGenericError;
                    break;
                case SearchServiceNotificationCodeDM.OutlookGenericError:
                    message = Strings.OutlookGenericError;
                    break;
                case SearchServiceNotificationCodeDM.WorkspaceGenericError:
                    message = Strings.ContentGenericError;
                    break;
                case SearchServiceNotificationCodeDM.DocLinkGenericError:
                    message = Strings.DocumentLinkGenericError;
                    break;
                case SearchServiceNotificationCodeDM.KnowledgeCollectionGenericError:
                    message = Strings.KnowledgeCollectionGenericError;
                    break;
                // Codes with no case keep an empty message but are still raised.
                default:
                    break;
            }

            NotificationHelper.Raise(severity, code, message);
        }
    }

    /// <summary>
    /// Search-bar entries missing from the settings default to enabled. The ask-Ida flag is
    /// recomputed right after the setting is cached so IsIdaEnabledInSearchBar uses the new value.
    /// </summary>
    private void HandleCustomizationSettingsChanged()
    {
        var settings = HomePageCustomizationSettingsDM.FromJson(_settingsProvider.HomepageCustomizationJson);

        isAskIdaSearchSettingEnabled = settings.SearchBar.Find(a => a.Name == "askIda")?.Enabled ?? true;
        HandleAskIdaServiceHasIdaChanged();

        IsSearchEnabledInSearchBar = settings.SearchBar.Find(a => a.Name == "search")?.Enabled ?? true;
        IsIdaPrimaryInSearchBar = settings.AskIdaPrimary;
    }

    /// <summary>
    /// Combines service availability with the cached setting; either one being false hides ask-Ida
    /// in the search bar.
    /// </summary>
    private void HandleAskIdaServiceHasIdaChanged()
    {
        IsIdaAvailable = _askIdaService.HasIda;
        IsIdaEnabledInSearchBar = isAskIdaSearchSettingEnabled && IsIdaAvailable;
    }
}
