/*
 * Runs Microsoft Graph search queries for emails and for document files and maps each response
 * into one page of results. The private Search method builds a single-element request array,
 * serializes it with Newtonsoft.Json and posts it to v1.0/search/query through the injected
 * IHttpProvider. Each public method checks its arguments, calls Search, throws on a non-success
 * status and deserializes the body. It then reads only the first value and its first hits
 * container. The page count it reports is estimated from the current page and the hit count rather
 * than taken from a total.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Text;
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.Email;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Selrodex.UnifiedClient.Services.Models.SearchResults;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

public class GraphSearchWebProvider : IGraphSearchWebProvider
{
    private const string ENTITY_TYPE_MESSAGE = "microsoft.graph.message";
    private const string ENTITY_TYPE_DRIVE_ITEM = "microsoft.graph.driveItem";
    private readonly IHttpProvider _graphHttpProvider;

    public GraphSearchWebProvider(IHttpProvider graphHttpProvider)
    {
        _graphHttpProvider = graphHttpProvider;
    }

    private async Task<HttpResponseMessage> Search(string searchTerm, string type, int page, int pageSize,
        CancellationToken cancellationToken)
    {
        // The body is a JSON array holding one request, and the offset is page times page size:
        // page 2 with size 10 gives From 20. EnableTopResults is true only for message searches
        // and stays null otherwise.
        var sr = new[]
        {
            new SearchRequest
            {
                EntityTypes = new[] { type },
                Query = new SearchQuery
                {
                    QueryString = searchTerm
                },
                From = page * pageSize,
                Size = pageSize,
                TrimDuplicates = true,
                EnableTopResults = type == ENTITY_TYPE_MESSAGE ? true : null
            }
        };

        var httpContent = new HttpRequestMessage(HttpMethod.Post, "v1.0/search/query")
        {
            Headers = { { "Accept", "application/json" } },
            Content = new StringContent(JsonConvert.SerializeObject(sr), Encoding.UTF8, "application/json")
        };

        // ResponseContentRead makes the returned task finish only after the response body has been
        // read.
        return await _graphHttpProvider.SendAsync(httpContent, HttpCompletionOption.ResponseContentRead,
            cancellationToken);
    }

    public async Task<SearchResults<EmailSearchResult>> SearchEmailsAsync(string searchTerm, int page, int pageSize,
        CancellationToken cancellationToken)
    {
        // Each guard throws when its check fails: on a null or empty term, on a page size of zero
        // or less, and on a negative page.
        Guard.IsNotNullOrEmpty(searchTerm);
        Guard.IsGreaterThan(pageSize, 0);
        Guard.IsGreaterThanOrEqualTo(page, 0);

        var response = await Search(searchTerm, ENTITY_TYPE_MESSAGE, page, pageSize, cancellationToken);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"SearchFilesAsync failed due to HTTP error {response.StatusCode}", null,
                response.StatusCode);

        // If the body deserializes to null, an empty response object is used instead.
        var searchResponse =
            JsonConvert.DeserializeObject<SearchDtoResponse<EmailItemResource>>(await response.Content
                .ReadAsStringAsync(cancellationToken)) ?? new SearchDtoResponse<EmailItemResource>();

        // First() throws when Value or HitsContainers is empty. The null-coalescing fallback only
        // replaces a null first element.
        var hitContainer = (searchResponse.Value.First() ?? new DriveSearchValue<EmailItemResource>()).HitsContainers
            .First() ?? new HitsContainer<EmailItemResource>();
        var hits = hitContainer.Hits;

        return new SearchResults<EmailSearchResult>
        {
            CurrentPage = page,
            PageSize = pageSize,
            TotalPages = (hitContainer.MoreResultsAvailable && hits.Count == pageSize ? page + 1 : page) + 1,
            Entries = hits.OrderBy(x => x.Rank).Select(x => x.Resource ?? new EmailItemResource()).Select(x =>
                new EmailSearchResult
                {
                    Url = x.WebLink,
                    Subject = x.Subject,
                    HasAttachments = x.HasAttachments,
                    BodyPreview = x.BodyPreview,
                    From = x.From.EmailAddress.Address,
                    SentDateTime = x.SentDateTime,
                    ReceivedDateTime = x.ReceivedDateTime
                }).ToList()
        };
    }

    public async Task<SearchResults<ContentSearchResult>> SearchFilesAsync(string searchTerm, int page, int pageSize,
        CancellationToken cancellationToken)
    {
        Guard.IsNotNullOrEmpty(searchTerm);
        Guard.IsGreaterThan(pageSize, 0);
        Guard.IsGreaterThanOrEqualTo(page, 0);

        // The appended contenttype:document term narrows the drive item search to documents.
        var response = await Search(searchTerm + " contenttype:document", ENTITY_TYPE_DRIVE_ITEM, page, pageSize,
            cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"SearchFilesAsync failed due to HTTP error {response.StatusCode}", null,
                response.StatusCode);

        var searchResponse =
            JsonConvert.DeserializeObject<SearchDtoResponse<DriveItemResource>>(await response.Content
                .ReadAsStringAsync(cancellationToken)) ?? new SearchDtoResponse<DriveItemResource>();

        var searchHit = searchResponse.Value.First() ?? new DriveSearchValue<DriveItemResource>();
        var hitContainer = searchHit.HitsContainers.First() ?? new HitsContainer<DriveItemResource>();
        var hits = hitContainer.Hits;

        return new SearchResults<ContentSearchResult>
        {
            CurrentPage = page,
            PageSize = pageSize,
            TotalPages = (hitContainer.MoreResultsAvailable && hits.Count == pageSize ? page + 1 : page) + 1,
            Entries = hits.Select(x => x.Resource ?? new DriveItemResource()).Select(x => new ContentSearchResult
            {
                Id = JsonConvert.SerializeObject(new DriveIdentifier
                    { ItemId = x.Id, DriveId = x.ParentReference.DriveId }),
                Name = x.Name,
                Type = "File",
                Author = x.CreatedBy.User.Email,
                ModifiedTime = x.LastModifiedDateTime
            }).ToList()
        };
    }

    /// <summary>
    /// These private types make up the serialized request body; their property names become the
    /// JSON keys.
    /// </summary>
    private sealed class SearchRequest
    {
        public string[] EntityTypes { get; init; }
        public SearchQuery Query { get; init; }
        public int? From { get; init; }
        public int? Size { get; init; }
        public bool? TrimDuplicates { get; init; }
        public bool? EnableTopResults { get; init; }
    }

    private sealed class SearchQuery
    {
        public string QueryString { get; init; }
    }
}
