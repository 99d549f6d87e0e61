/*
 * Wraps a knowledge-collections REST API. Each public method builds a path relative to the
 * "knowledgecollections" base path and, where needed, a JSON body serialized with Newtonsoft.
 * Every call goes through SendRequestAsync, which creates the named HttpClient, attaches the
 * bearer token last stored by SetBearerToken, and packs the deserialized body and status into a
 * KCApiResult. SendRequestAsync catches HttpRequestException and other request exceptions instead
 * of rethrowing, so callers see failure as a null ResultObj and a non-OK or null status. Public
 * methods then unwrap ResultObj, reduce the status to a bool, or return the whole result, and the
 * search method maps its DTO into paged SearchResults.
 */
using CommunityToolkit.Diagnostics;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Utility.Extensions;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Pairs a response body with the HTTP status so callers can tell a failed call from an empty one;
/// SendRequestAsync fills both, overwriting StatusCode only on failure.
/// </summary>
public class KCApiResult<T>
{
    public T ResultObj { get; set; }
    /// <summary>
    /// Starts as OK and stays OK on success. A null value marks a failure that produced no HTTP
    /// status, such as a connection error, a cancelled request or a body that could not be
    /// deserialized.
    /// </summary>
    public HttpStatusCode? StatusCode { get; set; } = HttpStatusCode.OK;

    public KCApiResult() { }

    public KCApiResult(T? resultObj, HttpStatusCode? statusCode) : this()
    {
        this.ResultObj = resultObj;
        this.StatusCode = statusCode;
    }
}

public class KnowledgeCollectionWebProvider : IKnowledgeCollectionWebProvider
{
    private const string BasePath = "knowledgecollections";

    private readonly IHttpClientFactory httpClientFactory;
    /// <summary>
    /// Shared by every later request from this instance; while empty, SendRequestAsync adds no
    /// Authorization header, so SetBearerToken must run before any call that needs authentication.
    /// </summary>
    private string bearerToken = string.Empty;

    public KnowledgeCollectionWebProvider(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public void SetBearerToken(string bearerToken)
    {
        this.bearerToken = bearerToken;
    }

    public async Task<KnowledgeCollection> GetKnowledgeCollectionAsync(string knowledgeCollectionId)
    {
        // Only ResultObj is returned, which is null for any failure because T is a reference type
        // left at its default.
        var rsp = await this.SendRequestAsync<KnowledgeCollection>(HttpMethod.Get, null, $"/{knowledgeCollectionId}", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<KnowledgeCollectionsResult> GetMyKnowledgeCollectionsAsync(KnowledgeCollectionQueryFilter queryFilter)
    {
        var rsp = await this.SendRequestAsync<KnowledgeCollectionsResult>(HttpMethod.Get, null, $"/v2/my?{queryFilter.ToQueryString()}", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<KnowledgeCollectionsResult> GetNextPageAsync(string nextUrl)
    {
        // Paging links may arrive with the base path already in them, and SendRequestAsync
        // prepends it again. Stripping avoids doubling it: "/knowledgecollections/v2/my?page=2"
        // loses its first 21 characters (BasePath's 20 plus the slash), leaving "/v2/my?page=2",
        // which is then sent as "knowledgecollections/v2/my?page=2".
        string nextRequestUrl = nextUrl.StartsWith($"/{BasePath}") ? nextUrl.Remove(0, BasePath.Length + 1) : nextUrl;
        var rsp = await this.SendRequestAsync<KnowledgeCollectionsResult>(HttpMethod.Get, null, nextRequestUrl, CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<KCApiResult<KnowledgeCollection>> CreateKnowledgeCollectionAsync(KnowledgeCollection knowledgeCollection)
    {
        var content = new StringContent(JsonConvert.SerializeObject(knowledgeCollection), Encoding.UTF8, "application/json");
        // The empty action posts to the base path itself. The whole result is returned, so the
        // caller can read the status as well as the created collection.
        var rsp = await this.SendRequestAsync<KnowledgeCollection>(HttpMethod.Post, content, string.Empty, CancellationToken.None);
        return rsp;
    }

    public async Task<KnowledgeCollection> UpdateKnowledgeCollectionAsync(string id, KnowledgeCollection knowledgeCollection)
    {
        var content = new StringContent(JsonConvert.SerializeObject(knowledgeCollection), Encoding.UTF8, "application/json");
        var rsp = await this.SendRequestAsync<KnowledgeCollection>(HttpMethod.Put, content, $"/{id}", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<bool> DeleteKnowledgeCollectionAsync(string knowledgeCollectionId)
    {
        var rsp = await this.SendRequestAsync<KnowledgeCollection>(HttpMethod.Delete, null, $"/{knowledgeCollectionId}", CancellationToken.None);
        // Any body is deserialized as KnowledgeCollection but discarded; the returned bool depends
        // only on the status code.
        return rsp.StatusCode.IsSuccessStatusCode();
    }

    public async Task<bool> AddCollaboratorToKnowledgeCollectionAsync(string knowledgeCollectionId, string userId)
    {
        // Passing string as T makes SendRequestAsync return the raw body text without JSON
        // parsing, so an empty or non-JSON body does not fail the call.
        var rsp = await this.SendRequestAsync<string>(HttpMethod.Post, null, $"/{knowledgeCollectionId}/collaborators/{userId}", CancellationToken.None);
        return rsp.StatusCode.IsSuccessStatusCode();
    }

    public async Task<bool> RemoveCollaboratorFromKnowledgeCollectionAsync(string knowledgeCollectionId, string userId)
    {
        var rsp = await this.SendRequestAsync<string>(HttpMethod.Delete, null, $"/{knowledgeCollectionId}/collaborators/{userId}", CancellationToken.None);
        return rsp.StatusCode.IsSuccessStatusCode();
    }

    public async Task<KCApiResult<KnowledgeItem>> CreateKnowledgeCollectionItemAsync(string knowledgeCollectionId, KnowledgeItem knowledgeItem)
    {
        var content = new StringContent(JsonConvert.SerializeObject(knowledgeItem), Encoding.UTF8, "application/json");
        var rsp = await this.SendRequestAsync<KnowledgeItem>(HttpMethod.Post, content, $"/{knowledgeCollectionId}/items", CancellationToken.None);
        return rsp;
    }

    public async Task<List<CallDetails>> GetKnowledgeCollectionCallsAsync(string knowledgeCollectionId)
    {
        var rsp = await this.SendRequestAsync<List<CallDetails>>(HttpMethod.Get, null, $"/{knowledgeCollectionId}/calls", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<KnowledgeCollection> FindKnowledgeCollectionForItemAsync(KnowledgeItemType itemType, string itemReferenceId)
    {
        // The item reference is escaped because it goes into the query string. The enum is
        // interpolated through its ToString, which gives the member name for defined values.
        var rsp = await this.SendRequestAsync<KnowledgeCollection>(HttpMethod.Get, null, $"/findbyitem?itemType={itemType}&itemIdentifier={Uri.EscapeDataString(itemReferenceId)}", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<EndOfCallNotesResult> GetCurrentEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId)
    {
        var rsp = await this.SendRequestAsync<EndOfCallNotesResult>(HttpMethod.Get, null, $"/{knowledgeCollectionId}/calls/{serverCallId}/summary", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<EndOfCallNotesResult> CheckoutEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId)
    {
        // If the server answers 423 Locked, SendRequestAsync still parses that body into
        // EndOfCallNotesResult. Because only ResultObj is returned, the caller gets the server's
        // lock payload in the same shape as a normal result.
        var rsp = await this.SendRequestAsync<EndOfCallNotesResult>(HttpMethod.Post, null, $"/{knowledgeCollectionId}/calls/{serverCallId}/summary/checkout", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<EndOfCallNotesResult> ExpireEndOfCallNotesLockAsync(string knowledgeCollectionId, string serverCallId)
    {
        var rsp = await this.SendRequestAsync<EndOfCallNotesResult>(HttpMethod.Post, null, $"/{knowledgeCollectionId}/calls/{serverCallId}/summary/expire", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<bool> SubmitEndOfCallNotesResultAsync(string knowledgeCollectionId, string serverCallId, string summary)
    {
        var summaryRequest = new EndOfCallNotesRequest() { Summary = summary };
        var content = new StringContent(JsonConvert.SerializeObject(summaryRequest), Encoding.UTF8, "application/json");
        // The summary is wrapped in EndOfCallNotesRequest so it is sent as a JSON object with a
        // Summary property; success is judged only by the status code.
        var rsp = await this.SendRequestAsync<KnowledgeCollection>(HttpMethod.Put, content, $"/{knowledgeCollectionId}/calls/{serverCallId}/summary/commit", CancellationToken.None);
        return rsp.StatusCode.IsSuccessStatusCode();
    }

    public async Task<KnowledgeCollection> GetCollectionForPendingCall(string pendingCallId)
    {
        var rsp = await this.SendRequestAsync<KnowledgeCollection>(HttpMethod.Get, null, $"/pendingcalls/{pendingCallId}", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task SetCollectionForPendingCall(string pendingCallId, string knowledgeCollectionId)
    {
        // The result is discarded, so a failed call is visible only through the console message
        // written by SendRequestAsync.
        await this.SendRequestAsync<string>(HttpMethod.Post, null, $"/pendingcalls/{pendingCallId}?knowledgeCollectionId={Uri.EscapeDataString(knowledgeCollectionId)}", CancellationToken.None);
    }

    public async Task<KCApiResult<KnowledgeItem>> UpdateItemInCollection(string knowledgeCollectionId, KnowledgeItem item)
    {
        var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
        // The item's own Id selects the path, so the item must already carry the Id of an existing
        // entry; the full item is also sent as the PATCH body.
        var rsp = await this.SendRequestAsync<KnowledgeItem>(HttpMethod.Patch, content, $"/{knowledgeCollectionId}/items/{item.Id}", CancellationToken.None);
        return rsp;
    }

    public async Task<bool> DeleteItemFromCollection(string knowledgeCollectionId, string itemId)
    {
        var rsp = await this.SendRequestAsync<string>(HttpMethod.Delete, null, $"/{knowledgeCollectionId}/items/{itemId}", CancellationToken.None);
        return rsp.StatusCode.IsSuccessStatusCode();
    }

    public async Task<GraphUploadSession> CreateUploadSessionForCollection(string knowledgeCollectionId, string fileName, string requestedByDisplayName, KnowledgeItemType knowledgeItemType)
    {
        var sessionRequest = new GraphUploadSessionRequest() { FileName = fileName, RequestedByDisplayName = requestedByDisplayName, ItemType = knowledgeItemType };
        var content = new StringContent(JsonConvert.SerializeObject(sessionRequest), Encoding.UTF8, "application/json");
        var rsp = await this.SendRequestAsync<GraphUploadSessionResponse>(HttpMethod.Post, content, $"/{knowledgeCollectionId}/uploadsessions", CancellationToken.None);
        // SendRequestAsync always returns a result object, so the null-conditionals matter only
        // for ResultObj. On any failure ResultObj is null, and so is the returned session.
        return rsp?.ResultObj?.UploadSession;
    }

    public async Task<GraphUploadSession> CreateUploadSessionForCall(string serverCallId, string fileName, string guestToken, string requestedByDisplayName, KnowledgeItemType knowledgeItemType)
    {
        var sessionRequest = new GraphUploadSessionRequest() { ServerCallId = serverCallId, FileName = fileName, GuestToken = guestToken, RequestedByDisplayName = requestedByDisplayName, ItemType = knowledgeItemType };
        var content = new StringContent(JsonConvert.SerializeObject(sessionRequest), Encoding.UTF8, "application/json");
        // The session is keyed by call rather than by collection; the server call id and guest
        // token travel in the body, not in the path.
        var rsp = await this.SendRequestAsync<GraphUploadSessionResponse>(HttpMethod.Post, content, $"/callsharing/uploadsessions", CancellationToken.None);
        return rsp?.ResultObj?.UploadSession;
    }

    public async Task<string> GetGuestTokenForCallAsync(string serverCallId, bool createAccess, string requestedByDisplayName, string guestAcsId = "", string driveId = "")
    {
        // Omitted optional arguments are sent as empty strings in the JSON rather than as nulls or
        // missing properties.
        var request = new GuestTokenRequest() { ServerCallId = serverCallId, CreateAccess = createAccess, GuestAcsId = guestAcsId, RequestedByDisplayName = requestedByDisplayName, DriveId = driveId };
        var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        var rsp = await this.SendRequestAsync<string>(HttpMethod.Post, content, $"/callsharing/guesttoken", CancellationToken.None);
        // The token is the raw response body, because T is string; no JSON unquoting is applied.
        return rsp.ResultObj;
    }

    public async Task<List<ManagedMetadataCategory>> GetManagedCategoriesAsync(string knowledgeCollectionId, string knowledgeItemId)
    {
        var rsp = await this.SendRequestAsync<List<ManagedMetadataCategory>>(HttpMethod.Get, null, $"/{knowledgeCollectionId}/items/{knowledgeItemId}/managedmetadata/categories", CancellationToken.None);
        // A failed request yields null, which is replaced by an empty list so callers can
        // enumerate without a null check.
        return rsp.ResultObj ?? new List<ManagedMetadataCategory>();
    }

    public async Task<List<ManagedMetadataTag>> GetManagedTagsAsync(string knowledgeCollectionId, string knowledgeItemId)
    {
        var rsp = await this.SendRequestAsync<List<ManagedMetadataTag>>(HttpMethod.Get, null, $"/{knowledgeCollectionId}/items/{knowledgeItemId}/managedmetadata/tags", CancellationToken.None);
        return rsp.ResultObj ?? new List<ManagedMetadataTag>();
    }

    public async Task<UpdateManagedMetadataCategoryValuesResponse> UpdateManagedCategoryValuesAsync(string knowledgeCollectionId, string knowledgeItemId, ManagedMetadataCategoryValue categoryValue, bool adding)
    {
        var request = new UpdateManagedMetadataCategoryValuesRequest() { CategoryValue = categoryValue, Adding = adding };
        var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        // CategoryId is read before any request is built, so a null categoryValue throws here
        // instead of being caught by SendRequestAsync; the value also travels in the body.
        var rsp = await this.SendRequestAsync<UpdateManagedMetadataCategoryValuesResponse>(HttpMethod.Patch, content, $"/{knowledgeCollectionId}/items/{knowledgeItemId}/managedmetadata/categories/{categoryValue.CategoryId.ToString()}/values", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<UpdateManagedMetadataTagsResponse> UpdateManagedTagsAsync(string knowledgeCollectionId, string knowledgeItemId, List<ManagedMetadataTag> tagsToAdd, List<ManagedMetadataTag> tagsToRemove)
    {
        var request = new UpdateManagedMetadataTagsRequest() { TagsToAdd = tagsToAdd, TagsToRemove = tagsToRemove };
        var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        var rsp = await this.SendRequestAsync<UpdateManagedMetadataTagsResponse>(HttpMethod.Patch, content, $"/{knowledgeCollectionId}/items/{knowledgeItemId}/managedmetadata/tags", CancellationToken.None);
        return rsp.ResultObj;
    }

    public async Task<List<ManagedMetadataCategory>> SearchMetadataCategoriesAsync(string knowledgeCollectionId, string knowledgeItemId, string searchTerm, List<string> categoryIds, CancellationToken cancellationToken)
    {
        // For example, ["a","b"] becomes "a,b" and is then escaped to "a%2Cb" in the query. A null
        // list throws from string.Join before any request is sent.
        var strArray = string.Join(",", categoryIds);
        // Cancellation through the token surfaces as an OperationCanceledException, which
        // SendRequestAsync's general catch absorbs, so a cancelled search returns an empty list
        // rather than throwing.
        var rsp = await this.SendRequestAsync<List<ManagedMetadataCategory>>(HttpMethod.Get, null, $"/{knowledgeCollectionId}/items/{knowledgeItemId}/managedmetadata/categories/search?searchTerm={Uri.EscapeDataString(searchTerm)}&categoryIdsStrArray={Uri.EscapeDataString(strArray)}", cancellationToken);
        return rsp.ResultObj ?? new List<ManagedMetadataCategory>();
    }

    public async Task<List<ManagedMetadataTag>> SearchMetadataTagsAsync(string knowledgeCollectionId, string knowledgeItemId, string searchTerm, CancellationToken cancellationToken)
    {
        var rsp = await this.SendRequestAsync<List<ManagedMetadataTag>>(HttpMethod.Get, null, $"/{knowledgeCollectionId}/items/{knowledgeItemId}/managedmetadata/tags/search?searchTerm={Uri.EscapeDataString(searchTerm)}", cancellationToken);
        return rsp.ResultObj ?? new List<ManagedMetadataTag>();
    }

    public async Task CopyManagedMetadataAsync(string knowledgeCollectionId, string knowledgeItemId, string sourceKnowledgeItemId, bool includeTags, bool includeCategories)
    {
        // The bools are interpolated as "True" or "False". The response is not checked, so
        // failures are visible only through the console log.
        var response = await this.SendRequestAsync<string>(HttpMethod.Patch, null, $"/{knowledgeCollectionId}/items/{knowledgeItemId}/managedmetadata/copy?sourceItemId={sourceKnowledgeItemId}&includeTags={includeTags}&includeCategories={includeCategories}", CancellationToken.None);
    }

    #region HTTP Client

    /// <summary>
    /// Central request path. It builds the relative URI, sends the request, and deserializes the
    /// body into T (raw text when T is string). HTTP errors are turned into a status on the
    /// returned result instead of an exception, and only 423 Locked keeps an error body.
    /// </summary>
    private async Task<KCApiResult<T>> SendRequestAsync<T>(HttpMethod method, HttpContent? content, string action, CancellationToken cancellationToken) where T : class
    {
        KCApiResult<T> result = new();
        HttpResponseMessage? response = null;
        try
        {
            // The request URI is relative, so the named client must have a BaseAddress. Without
            // one, SendAsync throws InvalidOperationException, which the general catch turns into
            // a null status.
            var httpClient = httpClientFactory.CreateClient("KNOWLEDGE_COLLECTIONS_REST_API");
            if (!string.IsNullOrEmpty(bearerToken))
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);

            var request = new HttpRequestMessage
            {
                Method = method,
                RequestUri = new Uri(BasePath + action, UriKind.Relative),
                Content = content
            };

            response = await httpClient.SendAsync(request, cancellationToken);
            // For a non-success status this throws HttpRequestException carrying that StatusCode.
            // Control then jumps to the catch with response still assigned, so the 423 branch can
            // read its body.
            response.EnsureSuccessStatusCode();

            var returnStr = await response.Content.ReadAsStringAsync(cancellationToken);
            // A plain-text body is not valid JSON for a string target, so string results bypass
            // the deserializer and keep the text as is.
            if (typeof(T) == typeof(string))
            {
                result.ResultObj = returnStr as T;
            }
            else
            {
                result.ResultObj = JsonConvert.DeserializeObject<T>(returnStr);
            }
        }
        catch (HttpRequestException e)
        {
            // response is non-null only when SendAsync completed and the status check threw. A 423
            // Locked body is parsed as T so callers get the server's lock details; other error
            // bodies are dropped.
            if (response != null && e.StatusCode == HttpStatusCode.Locked)
            {
                var returnStr = await response.Content.ReadAsStringAsync(cancellationToken);
                var errorResult = JsonConvert.DeserializeObject<T>(returnStr);
                result.ResultObj = errorResult;
            }
            else
            {
                System.Console.WriteLine("KnowledgeCollectionWebProvider::SendRequestAsync: " + e.Message);
            }

            // Set for both branches; the exception's StatusCode is null when no response was
            // received, so the result then reports a null status.
            result.StatusCode = e.StatusCode;
        }
        catch (Exception e)
        {
            System.Console.WriteLine("KnowledgeCollectionWebProvider::SendRequestAsync: " + e.Message);
            // Covers deserialization errors, cancellation and URI or client setup failures.
            // ResultObj keeps whatever it had, which is null unless deserialization had already
            // succeeded.
            result.StatusCode = null;
        }
        return result;

    }
    #endregion

    #region Search API

    public async Task<SearchResults<KnowledgeCollectionSearchResult>> SearchKnowledgeCollectionsAsync(string searchTerm, int page, int pageSize)
    {
        // These guards throw before any request is made, and nothing in this method catches them,
        // unlike failures inside SendRequestAsync.
        Guard.IsNotNullOrEmpty(searchTerm);
        Guard.IsGreaterThan(pageSize, 0);
        Guard.IsGreaterThanOrEqualTo(page, 0);

        var rsp = await this.SendRequestAsync<KnowledgeCollectionSearchResultDto>(HttpMethod.Get, null, $"/search?searchTerm={Uri.EscapeDataString(searchTerm)}&page={page}&pageSize={pageSize}", CancellationToken.None);
        // A failed request or a payload without a collection list yields an empty SearchResults,
        // not null.
        if (rsp.ResultObj != null && rsp.ResultObj.KnowledgeCollections != null)
        {
            var knowledgeCollections = rsp.ResultObj.KnowledgeCollections;
            var totalItems = rsp.ResultObj.TotalCount;

            return new SearchResults<KnowledgeCollectionSearchResult>()
            {
                CurrentPage = page,
                PageSize = pageSize,
                TotalPages = (int)Math.Ceiling(totalItems / (decimal)pageSize),
                Entries = knowledgeCollections.Select(x => new KnowledgeCollectionSearchResult()
                {
                    Url = "/collections/" + x.Id,
                    Name = x.Name,
                    Tags = x.Tags,
                    Author = x.Author,
                    StartTime = x.StartTime,
                    Description = x.Description,
                    ThumbnailUrl = x.Images.Find(i => i.ItemType == KnowledgeItemType.Image)?.Thumbnail.ThumbnailUrl ?? string.Empty,
                    KnowledgeIntegrationId = x.Integration?.Id ?? string.Empty
                }).ToList()
            };
        }
        return new SearchResults<KnowledgeCollectionSearchResult>();
    }
    #endregion

    #region HTTP Client Models
    /// <summary>
    /// Request and response shapes serialized by Newtonsoft. String properties default to empty, so
    /// any field a caller leaves unset is sent as "" rather than null.
    /// </summary>
    internal class EndOfCallNotesRequest
    {
        public string Summary { get; set; } = string.Empty;
    }

    internal class GraphUploadSessionRequest
    {
        public string GuestToken { get; set; } = string.Empty;
        public string ServerCallId { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string RequestedByDisplayName { get; set; } = string.Empty;
        /// <summary>
        /// Both upload-session methods set ItemType explicitly, so this default applies only to
        /// instances built elsewhere.
        /// </summary>
        public KnowledgeItemType ItemType { get; set; } = KnowledgeItemType.Image;

    }

    internal class GraphUploadSessionResponse
    {
        /// <summary>
        /// Envelope the upload-session endpoints return; the provider methods unwrap UploadSession
        /// and discard the rest.
        /// </summary>
        public GraphUploadSession UploadSession { get; set; }
    }

    internal class GuestTokenRequest
    {
        public bool CreateAccess { get; set; }
        public string ServerCallId { get; set; } = string.Empty;
        public string GuestAcsId { get; set; } = string.Empty;
        public string RequestedByDisplayName { get; set; } = string.Empty;
        public string DriveId { get; set; } = string.Empty;
    }

    internal class UpdateManagedMetadataCategoryValuesRequest
    {
        public ManagedMetadataCategoryValue CategoryValue { get; set; }
        public bool Adding { get; set; }
    }

    internal class UpdateManagedMetadataTagsRequest
    {
        /// <summary>
        /// These defaults are replaced by the caller's lists in UpdateManagedTagsAsync, so a null
        /// argument is serialized as null, not as an empty array.
        /// </summary>
        public List<ManagedMetadataTag> TagsToAdd { get; set; } = new List<ManagedMetadataTag>();
        public List<ManagedMetadataTag> TagsToRemove { get; set; } = new List<ManagedMetadataTag>();
    }

    #endregion
}
