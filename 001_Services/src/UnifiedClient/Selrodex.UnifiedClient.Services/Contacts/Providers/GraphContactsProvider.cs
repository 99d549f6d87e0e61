/*
 * Looks up directory users through Microsoft Graph and turns them into Contact objects in three
 * ways: one user at a time, many users in one JSON batch, or as a paged, filtered search. All
 * paths share the user-credential GraphServiceClient taken in the constructor. When that client is
 * null, the methods return an empty contact, an empty list or null instead of calling out.
 * SearchUsersAsync clears and then sets the next-page request field, and SearchUsersNextPageAsync
 * uses and replaces it, so paging continues only the most recent search. Every Contact is built by
 * CreateContactFromUser, which keeps only the part of the user id before any '@'.
 */
using System.Net;
using System.Net.Http.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Contact = Selrodex.UnifiedClient.Services.Models.Contacts.Contact;

namespace Selrodex.UnifiedClient.Services;

public class GraphContactsProvider : ObservableObject, IGraphContactsProvider
{
    /// <summary>
    /// Select list used by the batch load and by searches; the single-user load at 40 asks for a
    /// shorter list without given name, surname or mail.
    /// </summary>
    public const string UserSelectFields = "id,displayName,givenName,surName,mail,userPrincipalName";

    private readonly GraphServiceClient? _graphClient;
    /// <summary>
    /// Paging cursor: null after each new search starts, then set from the last page received, and
    /// null again once a page has no next link.
    /// </summary>
    private IGraphServiceUsersCollectionRequest? _userSearchNextPageRequest;
    private readonly ILogger<GraphContactsProvider> _logger;

    /// <summary>
    /// Fixed at 20; nothing in this class checks externalIds against it.
    /// </summary>
    public int MaxBatchSize => 20;

    public GraphContactsProvider(IGraphServiceClientFactory gscf, ILogger<GraphContactsProvider> logger)
    {
        _graphClient = gscf.GetClient(IGraphServiceClientFactory.ClientType.UserCredential);
        _logger = logger;
    }

    /// <inheritdoc/>
    public async Task<Contact> LoadInfoForExternalIdAsync(string externalId, CancellationToken cancellationToken)
    {
        // Returned as an empty Contact when the client is null, the user comes back null,
        // cancellation is requested, or any exception is thrown and logged at 54.
        Contact newContact = new();

        try
        {
            IUserRequest? userLoadRequest = _graphClient?.Users[externalId].Request();

            if (userLoadRequest != null)
            {
                userLoadRequest.Select("id,displayName,userPrincipalName");

                User user = await userLoadRequest.GetAsync(cancellationToken);

                if (user != null && !cancellationToken.IsCancellationRequested)
                {
                    newContact = GraphContactsProvider.CreateContactFromUser(user);

                    userLoadRequest.QueryOptions.Clear();
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "LoadInfoForExternalIdAsync - {ExceptionMessage}", ex.Message);
        }

        return newContact;
    }

    /// <inheritdoc/>
    public async Task<List<Contact>> LoadInfoForExternalIdsAsync(HashSet<string> externalIds, CancellationToken cancellationToken)
    {
        List<Contact> contacts = new();

        if (_graphClient is not null)
        {
            try
            {
                BatchRequestContent batchRequest = new();

                foreach (string externalId in externalIds)
                {
                    // The regular request builder is used only to produce the relative path and
                    // $select query for the batch step. The step id is the external id itself, so
                    // responses at 86 come back keyed by it and failures can be logged with it.
                    Uri? requestUri = _graphClient.Users[externalId].Request().Select(UserSelectFields).GetHttpRequestMessage().RequestUri;

                    if (requestUri != null)
                    {
                        // the graph client uses "/graph/" on the PATH. The batch API does not support that - remove it.
                        UriBuilder builder = new(requestUri);
                        // Replaces every "/graph" in the path, e.g. "/graph/v1.0/users/abc"
                        // becomes "/v1.0/users/abc".
                        builder.Path = builder.Path.Replace("/graph", ""); // remove "/graph"

                        batchRequest.AddBatchRequestStep(new BatchRequestStep(externalId, new HttpRequestMessage(HttpMethod.Get, builder.Uri)));
                    }
                }

                BatchResponseContent batchResponse = await _graphClient.Batch.Request().PostAsync(batchRequest);
                Dictionary<string, HttpResponseMessage> responses = await batchResponse.GetResponsesAsync();

                // Contacts are added in the order of the response dictionary, and users that
                // failed or were cancelled are left out, so the list can be shorter than
                // externalIds.
                foreach (KeyValuePair<string, HttpResponseMessage> response in responses)
                {
                    if (response.Value.IsSuccessStatusCode)
                    {
                        User? user = await response.Value.Content.ReadFromJsonAsync<User>(cancellationToken);

                        if (user != null && !cancellationToken.IsCancellationRequested)
                        {
                            contacts.Add(GraphContactsProvider.CreateContactFromUser(user));
                        }
                    }
                    else
                    {
                        // A 404 means the id no longer resolves; it is skipped without logging.
                        if (response.Value.StatusCode != HttpStatusCode.NotFound)
                        {
                            _logger.LogError("LoadInfoForExternalIdsAsync - {Username} NOT retrieved. ErrorCode = {StatusCode}", response.Key, response.Value.StatusCode);
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "LoadInfoForExternalIdsAsync exception: {StatusCode} {Message}", ex.StatusCode, ex.Message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LoadInfoForExternalIdsAsync exception: {Message}", ex.Message);
            }
        }

        return contacts;
    }

    /// <inheritdoc/>
    public async Task<List<Contact>> SearchUsersAsync(string searchText, int pageSize, CancellationToken cancellationToken)
    {
        List<Contact> searchResults = new();

        _userSearchNextPageRequest = null;

        // Doubles single quotes for the OData string literal, e.g. O'Brien becomes O''Brien. A
        // null or empty searchText makes 131 drop the name clause, leaving only the required
        // filter.
        string escapedSearchText = searchText?.Replace("'", "''") ?? string.Empty;
        // Always applied: only enabled member accounts that have a mail address.
        string requiredFilter = @"userType eq 'member' and accountEnabled eq true and mail ne null";
        string optionalSearchFilter = $"and (startswith(displayName, '{escapedSearchText}') or startswith(givenName, '{escapedSearchText}') or startswith(surname, '{escapedSearchText}'))";
        string filter = !string.IsNullOrEmpty(searchText) ? $"{requiredFilter} {optionalSearchFilter}" : $"{requiredFilter}";

        try
        {
            // Graph client is not available unless user is logged in
            IGraphServiceUsersCollectionRequest? userSearchRequest = _graphClient?.Users.Request();

            if (userSearchRequest != null)
            {
                /*
                    Searching with Graph API: 
                    https://learn.microsoft.com/en-us/graph/aad-advanced-queries?tabs=acom1%2Cpowershell
                     - Advanced queries require the eventual consistency header and the $count=true query param.
                        - "ConsistencyLevel=eventual query paramater" does not work. Search raises bad request.
                     - All attribute filters are available for "startsWith" for advanced queries (contains is NOT).

                     IMPORTANT: 
                     - Filtering needs to be supported by the tenant indexes.
                     - Tenant specific custom attribute FILTERING is NOT supported (i.e., License)
                */

                // Add eventual consistency header required for advanced queries ($count=true / $fitler= "startsWith")
                userSearchRequest.QueryOptions.Add(new QueryOption("$count", "true"));

                // Note: don't use the ConsistencyLevel query string param - use the eventual header instead
                HeaderHelper.Header(userSearchRequest, "ConsistencyLevel", "eventual");

                userSearchRequest.Filter(filter);
                userSearchRequest.Select(UserSelectFields);
                userSearchRequest.OrderBy("displayName");    // you must specify in the hint the desired ordering to get the results lexicographically sorted

                // pageSize goes out as $top.
                userSearchRequest.Top(pageSize);

                IGraphServiceUsersCollectionPage userSearchPage = await userSearchRequest.GetAsync(cancellationToken);

                // The cursor is set only when a page arrives; after a caught exception it stays
                // null from 126, so a later next-page call returns null.
                if (!cancellationToken.IsCancellationRequested && userSearchPage != null)
                {
                    ProcessUserPage(userSearchPage, searchResults);

                    BuildNextPageRequest(userSearchPage);
                }
            }
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "SearchUserAsync - {ExceptionMessage}", ex.Message);
        }
        catch (TaskCanceledException)
        {
            // if cancelled, return empty list
            searchResults = new();
        }

        return searchResults;
    }

    /// <inheritdoc/>
    public async Task<List<Contact>?> SearchUsersNextPageAsync(CancellationToken cancellationToken)
    {
        // Stays null when no cursor exists, cancellation is requested, the page is null, or a
        // caught exception occurs. An empty but non-null list means the page held no usable users.
        List<Contact>? searchResults = null;

        try
        {
            if (_userSearchNextPageRequest != null)
            {
                IGraphServiceUsersCollectionPage userSearchPage = await _userSearchNextPageRequest.GetAsync(cancellationToken);

                if (!cancellationToken.IsCancellationRequested && userSearchPage != null)
                {
                    searchResults = new();

                    ProcessUserPage(userSearchPage, searchResults);

                    BuildNextPageRequest(userSearchPage);
                }
            }
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "SearchUserAsync - {ExceptionMessage}", ex.Message);
        }
        catch (TaskCanceledException ex)
        {
            _logger.LogError(ex, "SearchUserAsync - {TaskCancelledException}", ex.Message);
        }

        return searchResults;
    }

    private void BuildNextPageRequest(IGraphServiceUsersCollectionPage page)
    {
        try
        {
            if (OperatingSystem.IsBrowser() && page.NextPageRequest != null)
            {
                // We need this for Blazor WebAssembly - NextPageRequest is not available
 
                Uri baseUri = new Uri(_graphClient!.BaseUrl);
                HttpRequestMessage requestMessage = page.NextPageRequest.GetHttpRequestMessage();
                Uri uri = new Uri(baseUri, "/graph" + requestMessage.RequestUri?.PathAndQuery);
                page.InitializeNextPageRequest((IBaseClient)_graphClient!, uri.AbsoluteUri);
            }

            // Stored whether or not it was rewritten; a null value ends paging.
            _userSearchNextPageRequest = page.NextPageRequest;
        }
        catch (Exception ex) when (ex is ArgumentNullException or UriFormatException or ArgumentOutOfRangeException)
        {
            // When one of these exceptions is caught, 234 is skipped and the cursor keeps whatever
            // it held before this call.
            _logger.LogError(ex, "Exception in BuildNextPageRequest.");
        }
    }

    private static void ProcessUserPage(IGraphServiceUsersCollectionPage userSearchPage, List<Contact> newContacts)
    {
        foreach (User user in userSearchPage)
        {
            string cleanedExternalId = GraphContactsProvider.RemoveTenantIdFromExternalId(user.Id);

            // Skips users without a user principal name, and users whose cleaned id is already in
            // newContacts. The check only covers this list, so a user repeated across pages
            // appears in each page's result.
            if (!string.IsNullOrWhiteSpace(user.UserPrincipalName) && newContacts.Find(c => c.ExternalId == cleanedExternalId) == null)
            {
                newContacts.Add(GraphContactsProvider.CreateContactFromUser(user));
            }
        }
    }

    public static Contact CreateContactFromUser(User user)
    {
        string cleanedExternalId = GraphContactsProvider.RemoveTenantIdFromExternalId(user.Id);

        // Email comes from Mail, and ExternalId has any tenant suffix removed.
        Contact newContact = new()
        {
            DisplayName = user.DisplayName,
            SurName = user.Surname,
            GivenName = user.GivenName,
            UserPrincipalName = user.UserPrincipalName,
            Email = user.Mail,
            ExternalId = cleanedExternalId
        };

        return newContact;
    }

    public static string RemoveTenantIdFromExternalId(string externalId)
    {
        // remove delimited string after the @ - i.e., "00000000-0000-0000-0000-000000000000@tenant.example"
        int pos = externalId.IndexOf('@');

        if (pos >= 0)
        {
            externalId = externalId.Substring(0, pos);
        }

        return externalId;
    }
}
