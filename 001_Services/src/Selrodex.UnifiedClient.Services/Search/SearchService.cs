/*
 * Runs user searches against several back ends (mail, knowledge collections, workspace content,
 * SharePoint drive files, contacts and doc links) and returns page-shaped results. Each search
 * first awaits the shared RequestDelay task and then sends its requests under the shared
 * CancellationTokenSource. CancelSearches replaces both of these, so calling it before a new query
 * aborts requests still running and holds the new query back by a short delay. Whether each source
 * is available comes from the Microsoft identity scopes or from a non-empty workspace session id.
 * Selected-sites drive searches page through a cached list tied to the last term. Most failures
 * become empty results plus a source-specific error notification.
 */
namespace Selrodex.UnifiedClient.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.Email;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.Search;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;

public class SearchService : ServiceBase<SearchServiceNotificationCode>, ISearchService
{
    /// <summary>
    /// Delay in milliseconds that CancelSearches starts on RequestDelay; a search issued within
    /// this window waits it out before calling any provider.
    /// </summary>
    private const int REQUEST_DELAY = 700;
    /// <summary>
    /// Number of items asked of the drive provider per request, independent of the caller's page
    /// size; folders are filtered out afterwards, so a fetched page can yield fewer entries.
    /// </summary>
    private const int SHAREPOINT_DRIVE_PAGE_SIZE = 50;

    private readonly IWorkspaceContentWebProvider workspaceContentWebProvider;
    private readonly IGraphSearchWebProvider graphSearchWebProvider;
    private readonly IGraphDriveWebProvider graphDriveWebProvider;
    private readonly IKnowledgeCollectionWebProvider knowledgeCollectionWebProvider;
    private readonly IDocLinkProvider docLinkProvider;
    private readonly IContactsServiceSingleton contactsServiceSingleton;
    private readonly IIdentityService identityService;
    private readonly IAuthService authService;
    private readonly IDocumentSearchService cognitiveSearchService;
    private readonly IAppConfigurationService appConfigurationService;
    private readonly ILogger logger;
    /// <summary>
    /// Null until the first CancelSearches call. After that it is a delay bound to the current
    /// token. If a later CancelSearches cancels that token, every search still awaiting it gets a
    /// TaskCanceledException, which its catch turns into an empty result. For example, with a
    /// cancel at 0 ms and another at 300 ms, a search started at 100 ms returns empty, and only the
    /// search after the second cancel reaches the provider.
    /// </summary>
    private Task? RequestDelay { get; set; }

    /// <summary>
    /// Read by IsWorkSpaceEnabled and passed to every workspace call; a 401 from the workspace
    /// search clears it.
    /// </summary>
    private string OpmSessionId { get; set; } = string.Empty;

    /// <summary>
    /// Replaced by CancelSearches. Each search reads Token only after awaiting RequestDelay, so a
    /// search that waited through a cancel runs under the new source.
    /// </summary>
    public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

    /// <summary>
    /// Cache for selected-sites drive paging: the term these results belong to, the non-folder
    /// results downloaded so far, and the provider URL for the next page (empty when there is none
    /// or nothing was fetched yet).
    /// </summary>
    private string _lastDriveSearchTerm = string.Empty;
    private readonly List<ContentSearchResult> _lastDriveSearchResults = new();
    private string _lastDriveSearchNextPageUrl = string.Empty;

    public SearchService(IBaseServices baseServices, ILogger<SearchService> logger,
        IGraphSearchWebProvider graphSearchWebProvider, IGraphDriveWebProvider graphDriveWebProvider,
        IKnowledgeCollectionWebProvider knowledgeCollectionWebProvider, IWorkspaceContentWebProvider workspaceContentWebProvider,
        IDocLinkProvider docLinkProvider, IContactsServiceSingleton contactsServiceSingleton, 
        IAuthService authService, IIdentityService identityService, IDocumentSearchService cognitiveSearchService, IAppConfigurationService appConfigurationService) : base(baseServices)
    {
        this.logger = logger;

        this.graphSearchWebProvider = graphSearchWebProvider;
        this.graphDriveWebProvider = graphDriveWebProvider;
        this.knowledgeCollectionWebProvider = knowledgeCollectionWebProvider;
        this.workspaceContentWebProvider = workspaceContentWebProvider;
        this.docLinkProvider = docLinkProvider;
        this.contactsServiceSingleton = contactsServiceSingleton;
        this.identityService = identityService;
        this.authService = authService;

        this.cognitiveSearchService = cognitiveSearchService;

        this.appConfigurationService = appConfigurationService;

        
        // When the signed-in identities change, the scope-derived flags are re-raised so bound
        // views re-read them. IsWorkSpaceEnabled does not depend on identities and is raised
        // separately when the session id is cleared.
        identityService.RegisterPropertyChangedCallback(nameof(identityService.Identities), () => {
            OnPropertyChanged(nameof(IsSharepointEnabled));
            OnPropertyChanged(nameof(IsEmailEnabled));
        });

        MessengerService.RegisterAll(this);
    }

    public virtual bool IsWorkSpaceEnabled
    {
        get
        {
            // Workspace searches and thumbnails run only while a session id is held.
            return !string.IsNullOrEmpty(OpmSessionId);
        }
    }

    public virtual bool IsSharepointEnabled
    {
        get
        { 
            // Any one of the three scopes enables drive search. Sites.Selected alone also makes
            // SearchSelectedSitesOnly true, which routes searches through the paged drive listing
            // instead of Graph search.
            return identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new string[] { "Files.ReadWrite.All" })
                || identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new string[] { "Files.Read.All" })
                || identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new string[] { "Sites.Selected" });   
        }
    }

    public virtual bool IsEmailEnabled
    {
        get
        {
            return identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new string[] { "Mail.Read" });
        }
    }

    public virtual bool SearchSelectedSitesOnly
    {
        get
        {
            // True when neither tenant-wide files scope is granted. For example, a token with only
            // Sites.Selected gives true here and true for IsSharepointEnabled.
            return !identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new string[] { "Files.ReadWrite.All" })
                && !identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new string[] { "Files.Read.All" });
        }
    }

    public async Task<SearchResults<EmailSearchResult>> GetEmailAsync(string searchTerm, int page, int pageSize)
    {
        // Stays None until after the delay, so a WebException thrown before that point never
        // matches the cancellation filter below.
        var ct = CancellationToken.None;
        // Zero total pages with no entries is the empty answer returned on every early exit and
        // failure.
        var results = new SearchResults<EmailSearchResult> { CurrentPage = page, TotalPages = 0, PageSize = pageSize };

        if (!IsEmailEnabled)
        { 
            return results;
        }
        try
        {
            if (RequestDelay != null) await RequestDelay;
            var API_searchTerm = searchTerm.Trim();

            ct = CancellationTokenSource.Token;
            // A term that is blank after trimming returns the empty page without a request.
            return string.IsNullOrEmpty(API_searchTerm) ? results : await graphSearchWebProvider.SearchEmailsAsync(API_searchTerm, page, pageSize, ct);
            
        }
        catch (TaskCanceledException)
        {
            return results;
        }
        catch (OperationCanceledException)
        {
            return results;
        }
        catch (WebException ex) when (ct.IsCancellationRequested)
        {
            logger.LogDebug(ex, "WebException occurred when canceled: {Message}", ex.Message);
            return results;
        }
        catch (HttpRequestException httpExc)
        {
            logger.LogError (httpExc, "HttpRequestException occurred: {Message}", httpExc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.OutlookNetworkError, exception: httpExc);

            return results;
        }
        catch (Exception exc)
        {
            logger.LogCritical (exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.OutlookGenericError, exception: exc);

            return results;
        }
    }

    public async Task<SearchResults<KnowledgeCollectionSearchResult>> GetKnowledgeCollectionAsync(string searchTerm, int page,
        int pageSize)
    {
        // The feature flag is read before the try block, so a failure here reaches the caller.
        bool searchFeature = await appConfigurationService.IsEnabledAsync("CognitiveSearch");

        var results = new SearchResults<KnowledgeCollectionSearchResult> { CurrentPage = page, TotalPages = 0, PageSize = pageSize };

        // Only TaskCanceledException is turned into an empty result here. No token is passed to
        // the providers, and any other exception reaches the caller.
        try
        {
            if (RequestDelay != null) await RequestDelay;
            string API_searchTerm = searchTerm.Trim();

            // If searchTerm is null or empty give back a blank result list.
            if (String.IsNullOrEmpty(API_searchTerm)) return results;

            if (searchFeature)
                return await cognitiveSearchService.SearchKnowledgeCollectionsAsync(API_searchTerm, page, pageSize);
            else
                return await knowledgeCollectionWebProvider.SearchKnowledgeCollectionsAsync(API_searchTerm, page, pageSize);
        }
        catch (TaskCanceledException)
        {
            return results;
        }
    }

    public async Task<SearchResults<ContentSearchResult>> GetContentAsync(string searchTerm, int page, int pageSize,
        ContentSearchSource searchSource, ContentSearchTypes searchTypes)
    {
        // Any source other than SharePointDrive, including Workspace, goes to the workspace
        // search.
        if (searchSource == ContentSearchSource.SharePointDrive)
        {
            return await GetDriveContentAsync(searchTerm, page, pageSize, searchTypes);

        }
        else
        {
            return await GetWorkspaceContentAsync(searchTerm, page, pageSize, searchTypes);
        }
    }

    private async Task<SearchResults<ContentSearchResult>> GetWorkspaceContentAsync(string searchTerm, int page, int pageSize,
        ContentSearchTypes searchTypes)
    {
        var ct = CancellationToken.None;
        var results = new SearchResults<ContentSearchResult> { CurrentPage = page, TotalPages = 0, PageSize = pageSize };

        if (!IsWorkSpaceEnabled) { 
            return results;
        }

        try
        {
            if (RequestDelay != null) await RequestDelay;
            var API_searchTerm = searchTerm.Trim();
            if (string.IsNullOrEmpty(API_searchTerm)) return results;

            ct = CancellationTokenSource.Token;
            // Calls selects the call search; every other search type uses the file search.
            return searchTypes == ContentSearchTypes.Calls ?
                await workspaceContentWebProvider.SearchCallsAsync(API_searchTerm, page, pageSize, OpmSessionId, ct) :
                await workspaceContentWebProvider.SearchFilesAsync(API_searchTerm, page, pageSize, OpmSessionId, ct);
        }
        catch (TaskCanceledException)
        {
            return results;
        }
        catch (OperationCanceledException)
        {
            return results;
        }
        catch (WebException ex) when (ct.IsCancellationRequested)
        {
            logger.LogDebug(ex, "WebException occurred when canceled: {Message}", ex.Message);
            return results;
        }
        catch (HttpRequestException httpExc)
        {
            // A 401 means the session is no longer valid. The id is cleared, which switches
            // IsWorkSpaceEnabled off and notifies listeners, and the method returns an empty page
            // without raising an error notification.
            if(httpExc.StatusCode == HttpStatusCode.Unauthorized)
            {
                OpmSessionId = string.Empty;
                OnPropertyChanged(nameof(IsWorkSpaceEnabled));
                return results;
            }

            logger.LogError (httpExc, "HttpRequestException occurred: {Message}", httpExc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.WorkspaceNetworkError, exception: httpExc);

            return results;
        }
        catch (Exception exc)
        {
            logger.LogCritical (exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.WorkspaceGenericError, exception: exc);

            return results;
        }
    }

    private async Task<SearchResults<ContentSearchResult>> GetDriveContentAsync(string searchTerm, int page, int pageSize,
        ContentSearchTypes searchTypes)
    {
        var ct = CancellationToken.None;
        var results = new SearchResults<ContentSearchResult> { CurrentPage = page, TotalPages = 0, PageSize = pageSize };

        if(!IsSharepointEnabled)
            return results;

        try
        {
            // This throw lands in the generic catch below, so a Calls request yields a
            // DriveGenericError notification and an empty page.
            if(searchTypes == ContentSearchTypes.Calls)
                throw new NotImplementedException("SharePoint drive implementation does not support calls search types");
            
            if (RequestDelay != null) await RequestDelay;
            var API_searchTerm = searchTerm.Trim();

            ct = CancellationTokenSource.Token;
            if(string.IsNullOrEmpty(API_searchTerm)) return results;

            // With only Sites.Selected, results come from the cached, paged drive listing.
            // Otherwise a single Graph search call answers the page.
            return SearchSelectedSitesOnly ? 
                await SearchSharePointDriveAsync(API_searchTerm, page, pageSize, ct)
                : await graphSearchWebProvider.SearchFilesAsync(API_searchTerm, page, pageSize, ct);
        }
        catch (TaskCanceledException)
        {
            return results;
        }
        catch (OperationCanceledException)
        {
            return results;
        }
        catch (WebException ex) when (ct.IsCancellationRequested)
        {
            logger.LogDebug(ex, "WebException occurred when canceled: {Message}", ex.Message);
            return results;
        }
        catch (HttpRequestException httpExc)
        {
            logger.LogError (httpExc, "HttpRequestException occurred: {Message}", httpExc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.DriveNetworkError, exception: httpExc);

            return results;
        }
        catch (Exception exc)
        {
            logger.LogError (exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.DriveGenericError, exception: exc);

            return results;
        }
    }

    /// <summary>
    /// Takes a zero-based page and reuses downloaded results across calls with the same term, so
    /// moving from page 0 to page 1 fetches only what is still missing.
    /// </summary>
    private async Task<SearchResults<ContentSearchResult>> SearchSharePointDriveAsync(string searchTerm, int page, int pageSize, CancellationToken ct)
    {
        bool searchFirstPage = false;
        // A new term discards the cache. The stored term is cleared and set again only after a
        // fetch succeeds, so a fetch that throws leaves no half-valid cache and the next call
        // starts over.
        if(_lastDriveSearchTerm != searchTerm)
        {
            searchFirstPage = true;

            _lastDriveSearchResults.Clear();
            _lastDriveSearchTerm = string.Empty;
            _lastDriveSearchNextPageUrl = string.Empty;
        }

        // download the necessary number of pages to get enough results to fill the requested page
        while(_lastDriveSearchResults.Count < (page + 1) * pageSize &&
            (searchFirstPage || !string.IsNullOrEmpty(_lastDriveSearchNextPageUrl)))
        {
            var driveSearchResult = await graphDriveWebProvider.SearchFilesAsync(searchTerm, SHAREPOINT_DRIVE_PAGE_SIZE, _lastDriveSearchNextPageUrl, ct);
            _lastDriveSearchResults.AddRange(driveSearchResult.Items.Where(item => !item.IsFolder)
                    .Select(item => new ContentSearchResult
                    {
                        Id = item.DriveId,
                        Name = item.Name,
                        Type = "File",
                        Author = item.Author,
                        ModifiedTime = item.ModifiedTime
                    }));
            
            // An empty next-page URL ends the loop and marks the listing as complete.
            _lastDriveSearchNextPageUrl = driveSearchResult.NextPageRequestUrl;
            searchFirstPage = false;
            _lastDriveSearchTerm = searchTerm;
        }

        // The start index is clamped to the last cached entry so GetRange stays in range. With an
        // empty cache it is 0 and entryCount is 0, which gives an empty page. With 60 cached
        // entries, page 1 and pageSize 20, the page covers entries 20 to 39.
        var resultCount = _lastDriveSearchResults.Count > 0 ? Math.Min(page * pageSize, _lastDriveSearchResults.Count - 1) : 0;
        var entryCount = Math.Min(pageSize, _lastDriveSearchResults.Count - resultCount);

        return new SearchResults<ContentSearchResult>
        {
            CurrentPage = page,
            PageSize = pageSize,
            TotalPages = string.IsNullOrEmpty(_lastDriveSearchNextPageUrl)
                ? (_lastDriveSearchResults.Count + pageSize - 1) / pageSize
                : int.MaxValue,
            Entries = _lastDriveSearchResults.GetRange(resultCount, entryCount)
        };
    }

    /// <summary>
    /// Workspace items get a thumbnail, and the result may be null. Drive items fetch the thumbnail
    /// and URL at the same time and return the item if either fetch succeeded, otherwise null. When
    /// the source is disabled or does not match, the input is returned unchanged without a request.
    /// </summary>
    public async Task<ContentSearchResult> UpdateContentAsync(ContentSearchResult contentSearchResult, ContentSearchSource searchSource)
    {
        if(IsWorkSpaceEnabled && searchSource == ContentSearchSource.Workspace)
        {
            return await UpdateWorkspaceThumbnailAsync(contentSearchResult);
        }
        else if(IsSharepointEnabled && searchSource == ContentSearchSource.SharePointDrive)
        {
            var driveContentSearchResult = contentSearchResult;
            var changes = false;
            // Each continuation copies its field onto the shared item and sets changes only when
            // its helper returned non-null. A helper returns null on cancellation or failure.
            var thumbnailTask = UpdateDriveThumbnailAsync(driveContentSearchResult)
                .ContinueWith(async task => 
                {
                    var result = await task;
                    if(result != null)
                    {
                        driveContentSearchResult.Thumbnail = result.Thumbnail;
                        changes = true;
                    }
                });
            var urlTask = UpdateDriveUrlAsync(driveContentSearchResult)
                .ContinueWith(async task => 
                {
                    var result = await task;
                    if(result != null)
                    {
                        driveContentSearchResult.Url = result.Url;
                        changes = true;
                    }
                });
            await Task.WhenAll(thumbnailTask, urlTask);

            return changes ? driveContentSearchResult : null;
        }
        else
            return contentSearchResult;
    }

    /// <summary>
    /// Uses the current token but does not wait on RequestDelay. A cancellation or HTTP failure
    /// only returns null, with at most a debug log. Any other error raises DriveGenericError.
    /// </summary>
    private async Task<ContentSearchResult?> UpdateDriveThumbnailAsync(ContentSearchResult contentSearchResult)
    {
        var ct = CancellationToken.None;
        var result = contentSearchResult;

        try
        {
            ct = CancellationTokenSource.Token;
            result.Thumbnail = await graphDriveWebProvider.GetThumbnailAsync(result.Id, ct);
            return result;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (WebException ex) when (ct.IsCancellationRequested)
        {
            logger.LogDebug(ex, "WebException occurred when canceled: {Message}", ex.Message);
            return null;
        }
        catch (HttpRequestException httpExc)
        {
            logger.LogDebug(httpExc, "HttpRequestException occurred: {Message}", httpExc.Message);
            return null;
        }
        catch (Exception exc)
        {
            logger.LogCritical (exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.DriveGenericError, exception: exc);

            return null;
        }
    }

    /// <summary>
    /// Same pattern as the thumbnail fetch, but it fills Url. HTTP failures are logged at debug
    /// level and no notification is shown.
    /// </summary>
    private async Task<ContentSearchResult?> UpdateDriveUrlAsync(ContentSearchResult contentSearchResult)
    {
        var ct = CancellationToken.None;
        var result = contentSearchResult;

        try
        {
            ct = CancellationTokenSource.Token;
            result.Url = await graphDriveWebProvider.GetUrlAsync(result.Id, ct);
            return result;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (WebException ex) when (ct.IsCancellationRequested)
        {
            logger.LogDebug(ex, "WebException occurred when canceled: {Message}", ex.Message);
            return null;
        }
        catch (HttpRequestException httpExc)
        {
            logger.LogDebug(httpExc, "Exception occurred: {Message}", httpExc.Message);
            return null;
        }
        catch (Exception exc)
        {
            logger.LogCritical (exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.DriveGenericError, exception: exc);

            return null;
        }
    }

    public async Task<ContentSearchResult?> UpdateWorkspaceThumbnailAsync(ContentSearchResult contentSearchResult)
    {
        // Unlike the drive helpers, this one is public and is also reached directly from
        // UpdateContentAsync.
        var ct = CancellationToken.None;
        // Set thumbnail to blank  This may be changed by visual element when loaded.
        var result = contentSearchResult;
        // The thumbnail is emptied before the type check, so Audio and File items come back null
        // but still have their thumbnail cleared on the passed object.
        result.Thumbnail = [];

        if (result.Type == "Audio" || result.Type == "File") return null;

        try
        {
            ct = CancellationTokenSource.Token;
            result.Thumbnail = await workspaceContentWebProvider.GetThumbnailAsync(contentSearchResult.Id, OpmSessionId, ct);
            return result;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (WebException ex) when (ct.IsCancellationRequested)
        {
            logger.LogDebug(ex, "WebException occurred when canceled: {Message}", ex.Message);
            return null;
        }
        catch (HttpRequestException httpExc)
        {
            logger.LogDebug(httpExc, "HttpRequestException occurred: {Message}", httpExc.Message);
            return null;
        }
        catch (Exception exc)
        {
            logger.LogError (exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.WorkspaceGenericError, exception: exc);

            return null;
        }
    }

    /// <summary>
    /// Filters the already-loaded contact list in memory and sends no request. The only
    /// cancellation point is the wait on RequestDelay, which returns an empty list when a newer
    /// CancelSearches supersedes this search.
    /// </summary>
    public async Task<List<Contact>> GetContactsAsync(string searchTerm)
    {
        try
        {
            if (RequestDelay != null) await RequestDelay;

            if(contactsServiceSingleton.Instance.State != ContactsServiceState.Active)
                return [];    // returns an empty list of contacts until loading has been completed.

            // Blankness is tested on the trimmed term, but the match below uses the term
            // untrimmed. For example, " ann" matches only names or principal names that contain a
            // space followed by "ann".
            if(string.IsNullOrEmpty(searchTerm.Trim()))
                return []; // Blank results if blank search.

            // Leaves out the signed-in user's own contact; with no user, the comparison is against
            // null.
            var found = contactsServiceSingleton.Instance.AllContacts.Where(x => x.UserId != authService.User?.UserId).ToList();

            // Case-insensitive substring match; a null name or principal name is treated as empty
            // and fails any non-empty term.
            var match = (string? text) => (text ?? string.Empty).Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
            return found.Where(x => match(x.UserPrincipalName) || match(x.Name)).ToList();
        }
        catch (TaskCanceledException)
        {
            return [];
        }
        catch (OperationCanceledException)
        {
            return [];
        }
        catch (Exception exc)
        {
            logger.LogError (exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.ContactGenericError, exception: exc);

            return [];
        }
    }

    /// <summary>
    /// Returns null for a blank term as well as on cancellation or failure. There is no separate
    /// HTTP branch, so network errors raise DocLinkGenericError.
    /// </summary>
    public async Task<DoclinkResult?> GetDocLinkAsync(string searchTerm)
    {
        var ct = CancellationToken.None;
        try
        {
            if (RequestDelay != null) await RequestDelay;
            var API_searchTerm = searchTerm.Trim();

            ct = CancellationTokenSource.Token;
            return string.IsNullOrEmpty(API_searchTerm) ? null : await docLinkProvider.GetDocLinkInfoAsync(API_searchTerm, ct);
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (WebException ex) when (ct.IsCancellationRequested)
        {
            logger.LogDebug(ex, "WebException occurred when canceled: {Message}", ex.Message);
            return null;
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "Exception occurred: {Message}", exc.Message);
            NotificationHelper.RaiseError(SearchServiceNotificationCode.DocLinkGenericError, exception: exc);

            return null;
        }
    }

    /// <summary>
    /// Intended to be called before each new query. It cancels and disposes the current source
    /// unless a cancel was already requested, then installs a new source and starts a delay bound
    /// to it. Searches that later read CancellationTokenSource.Token get the new token, and
    /// searches waiting on the old delay end empty.
    /// </summary>
    public void CancelSearches()
    {
        if (!CancellationTokenSource.IsCancellationRequested)
        {
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Dispose();
        }
        CancellationTokenSource = new CancellationTokenSource();
        RequestDelay = Task.Delay(REQUEST_DELAY, CancellationTokenSource.Token);
    }
}
