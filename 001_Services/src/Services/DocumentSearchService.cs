/*
 * Searches knowledge collections through the index API and maps the raw hits into one page of
 * display results. Arguments are checked first. The URL-encoded term, page, page size and
 * KnowledgeCollections mode then form the query string of a GET to api/search.
 */
using System.Net.Http.Json;
using System.Web;

using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;

using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.SearchResults;

namespace Selrodex.UnifiedClient.Services;

public class DocumentSearchService : IDocumentSearchService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DocumentSearchService> _logger;

    public DocumentSearchService(IHttpClientFactory httpClientFactory, ILogger<DocumentSearchService> logger)
    {
        _httpClient = httpClientFactory.CreateClient("INDEX_API");
        _logger = logger;
    }

    public async Task<SearchResults<KnowledgeCollectionSearchResult>> SearchKnowledgeCollectionsAsync(string searchTerm, int page, int pageSize)
    {
        Guard.IsNotNullOrEmpty(searchTerm);
        // Page may be 0; page size must be positive, which also keeps the TotalPages division
        // defined.
        Guard.IsGreaterThanOrEqualTo(page, 0);
        Guard.IsGreaterThan(pageSize, 0);

        // Starts as an empty result so that an HTTP error or a null body returns an empty page
        // instead of null.
        SearchResults<KnowledgeCollectionSearchResult> results = new();

        // Construct endpoint with query params
        var endpoint = $"api/search?searchText={HttpUtility.UrlEncode(searchTerm)}&page={page}&pageSize={pageSize}&type={IndexerMode.KnowledgeCollections}";

        SearchResultDto result = new();
        try
        {
            // Send a GET request to the endpoint
            var response = await _httpClient.GetAsync(endpoint);
            response.EnsureSuccessStatusCode();

            result = await response.Content.ReadFromJsonAsync<SearchResultDto>();

            if(result != null)
            {
                results = new SearchResults<KnowledgeCollectionSearchResult>
                {
                    CurrentPage = page,
                    PageSize = pageSize,
                    TotalPages = (int)Math.Ceiling(result.TotalCount / (double)pageSize),
                    Entries = result.SearchResults.Select(x =>
                    {
                        return new KnowledgeCollectionSearchResult
                        {
                            Url = $"/collections/{x.Document.Id}",
                            Name = x.Document.Name,
                            Tags = x.Document.Tags,
                            Author = x.Document.Author.DisplayName ?? "",
                            StartTime = x.Document.StartDate,
                            Description = x.Document.Content
                        };
                    }).ToList(),
                };
            }
        }
        catch (HttpRequestException ex)
        {
            // HTTP failures, including non-success status codes from EnsureSuccessStatusCode, are
            // logged as warnings and the empty result is returned; any other exception is logged,
            // written to the console and rethrown.
            _logger.LogWarning(ex, "{Method}: Error searching knowledge collections: {Message}", nameof(SearchKnowledgeCollectionsAsync), ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Method}: Error searching knowledge collections: {Message}", nameof(SearchKnowledgeCollectionsAsync), ex.Message);
            // Handle any other exceptions (log, rethrow, etc.)
            Console.WriteLine("SearchKnowledgeCollectionsAsync: Error searching knowledge collections: " + ex.Message);
            throw;
        }

        return results;
    }
}
