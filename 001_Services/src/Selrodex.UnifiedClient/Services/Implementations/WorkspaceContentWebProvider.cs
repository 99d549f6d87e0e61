/*
 * Talks to a workspace server through the HTTP client named "WORKSPACE_REST_API" to run paged
 * full-text searches for files or calls, download thumbnails, and fetch user or tag suggestions.
 * Each request takes the server base URL from the settings provider and sends the caller's token
 * in an X-Session-Token header. A search builds its query from anonymous objects, appends a
 * content-type filter, and serializes the result with WorkspaceSearchContractResolver. It then
 * maps the hits into SearchResults with titles, browse URLs and joined highlight text. Failed
 * searches and thumbnail downloads throw HttpRequestException with a status code, and suggestions
 * return an empty list when Helpers.Try around the argument guards reports false.
 */
using System.Net;
using System.Text;
using CommunityToolkit.Diagnostics;
using Selrodex.UnifiedClient.Services.Models.Content;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using Selrodex.UnifiedClient.Utility.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Selrodex.UnifiedClient.Services;

public class WorkspaceContentWebProvider : IWorkspaceContentWebProvider
{
    /// <summary>
    /// Header name that carries the caller's session token on every request sent by this class.
    /// </summary>
    private const string X_SESSION_TOKEN = "X-Session-Token";
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ISettingsProvider settingsProvider;

    public WorkspaceContentWebProvider(ISettingsProvider settingsProvider, IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
        this.settingsProvider = settingsProvider;
    }

    /// <summary>
    /// Appends a trailing "*" only to terms that contain no '/', '.' or '\\'. For example, "report"
    /// becomes "report*", while "a.pdf" and "dir/x" are sent unchanged. A null or empty term is
    /// returned as is.
    /// </summary>
    private static string CreateQueryTerm(string term)
    {
        if (string.IsNullOrEmpty(term))
        {
            return term;
        }
        return !term.Contains('/') && !term.Contains('.') && !term.Contains('\\')
            ? term + "*"
            : term;
    }

    /// <summary>
    /// Returns clauses that SearchAsync appends to the query's must list. Calls add two separate
    /// must clauses, so a hit needs both a transcript start time and type Audio. Files add one
    /// should-group, and any other value adds a should-group over the four types.
    /// </summary>
    private static object[] CreateContentTypeFilter(ContentSearchTypes type)
    {
        return type switch
        {
            ContentSearchTypes.Files => [new
            {
                // A document matches the Files filter if it is a File, Picture or Video, or if it
                // has no transcript start time and is not Audio.
                __bool = new
                {
                    should = new object[]
                    {
                        new { term = new { type = "File" } },
                        new { term = new { type = "Picture" } },
                        new { term = new { type = "Video" } },
                        new
                        {
                            __bool = new
                            {
                                must_not = new object[]
                                {
                                    new { __bool = new { must = new { exists = new { field = "ls-transcript:start_time" } } } },
                                    new { term = new { type = "Audio" } }
                                }
                            }
                        }
                    }
                }
            }],
            ContentSearchTypes.Calls =>
            [
                new { exists = new { field = "ls-transcript:start_time" } },
                new { term = new { type = "Audio" } }
            ],
            _ =>
            [
                new
                {
                    // Default filter accepts any of File, Picture, Video or Audio.
                    __bool = new
                    {
                        should = new object[]
                        {
                            new { term = new { type = "File" } },
                            new { term = new { type = "Picture" } },
                            new { term = new { type = "Video" } },
                            new { term = new { type = "Audio" } }
                        }
                    }
                }
            ]
        };
    }

    /// <summary>
    /// TotalPages is a ceiling division: a total of 45 with pageSize 20 gives 2 + 1 = 3, and a
    /// total of 40 gives exactly 2. SearchAsync guarantees pageSize is positive, and currentPage is
    /// the zero-based page passed in.
    /// </summary>
    private SearchResults<ContentSearchResult> CreateContentSearchResult(WorkspaceElasticsearchDtoResponse obj, int pageSize, int currentPage, ContentSearchTypes type)
    {
        var total = obj.Hits.Total;
        return new SearchResults<ContentSearchResult>
        {
            Entries = [.. obj.Hits.HitArray.Select(hit => CreateContentSearchResultEntry(hit, type))],
            PageSize = pageSize,
            CurrentPage = currentPage,
            TotalPages = total / pageSize + (total % pageSize != 0 ? 1 : 0)
        };
    }

    /// <summary>
    /// Builds one result row. The browse URL is the workspace base URL plus "/ui/#!/browse" and the
    /// document path.
    /// </summary>
    private ContentSearchResult CreateContentSearchResultEntry(Hit hit, ContentSearchTypes type)
    {
        // A hit without a source or highlights is treated as empty instead of failing, so its
        // fields come out as defaults.
        var source = hit.Source ?? new Source();
        var callTranscriptionTitle = !string.IsNullOrEmpty(source.Participants)
            ? Resources.Strings.CallWith + " " + source.Participants
            : (Resources.Strings.Call ?? "");

        // Call results are titled with the localized "call with" text followed by the
        // participants, falling back to the plain call text when there are none. Other result
        // types use the document name.
        var title = type == ContentSearchTypes.Calls ? callTranscriptionTitle : source.Name;
        return new ContentSearchResult
        {
            Id = source.Id,
            Name = title,
            Url = (settingsProvider.WorkspaceSettings.Url ?? string.Empty) + "/ui/#!/browse" + source.Path,
            Type = source.Type,
            ModifiedTime = source.ModifiedTime,
            Participants = source.Participants,
            Author = source.Author,
            Highlights = CreateContentHighlights(hit.Highlights ?? new Highlight())
        };
    }

    /// <summary>
    /// Turns each non-empty highlight list into one entry labeled with a localized field name, in
    /// the fixed order given below. Tags are joined with ", " and the other lists with "... ", so
    /// Name ["a","b"] becomes "a... b".
    /// </summary>
    private static List<ContentHighlights> CreateContentHighlights(Highlight contentHighlights)
    {
        var highlightConfigs = new List<(List<string> items, string separator, string field)>
        {
            (contentHighlights.Name, "... ", Resources.Strings.Title),
            (contentHighlights.BinaryText, "... ", Resources.Strings.Content),
            (contentHighlights.Description, "... ", Resources.Strings.Description),
            (contentHighlights.Text, "... ", Resources.Strings.Text),
            (contentHighlights.Tag, ", ", Resources.Strings.Tags),
            (contentHighlights.ImportedMetadata, "... ", Resources.Strings.ImportedMetadata)
        };

        return [.. highlightConfigs
            .Where(config => config.items.Count > 0)
            .Select(config => new ContentHighlights
            {
                Field = config.field,
                Segments = string.Join(config.separator, config.items)
            })];
    }

    /// <summary>
    /// Searches call transcripts using the Calls type filter.
    /// </summary>
    public Task<SearchResults<ContentSearchResult>> SearchCallsAsync(string searchTerm, int page, int pageSize, string token, CancellationToken cancellationToken)
    {
        return SearchAsync(searchTerm, page, pageSize, token, ContentSearchTypes.Calls, cancellationToken);
    }

    /// <summary>
    /// Searches files using the Files type filter.
    /// </summary>
    public Task<SearchResults<ContentSearchResult>> SearchFilesAsync(string searchTerm, int page, int pageSize, string token, CancellationToken cancellationToken)
    {
        return SearchAsync(searchTerm, page, pageSize, token, ContentSearchTypes.Files, cancellationToken);
    }

    private async Task<SearchResults<ContentSearchResult>> SearchAsync(string searchTerm, int page, int pageSize, string token, ContentSearchTypes contentTypes, CancellationToken cancellationToken)
    {
        // These guards throw before any request is sent when the base URL or token is empty, the
        // term is null, pageSize is below 1, or page is negative.
        Guard.IsNotNullOrEmpty(settingsProvider.WorkspaceSettings.Url, nameof(settingsProvider.WorkspaceSettings.Url));
        Guard.IsNotNullOrEmpty(token, nameof(token));
        Guard.IsNotNull(searchTerm, nameof(searchTerm));
        Guard.IsGreaterThan(pageSize, 0, nameof(pageSize));
        Guard.IsGreaterThanOrEqualTo(page, 0, nameof(page));

        var size = pageSize;
        // Pages are zero-based: page 2 with pageSize 20 skips the first 40 hits.
        var from = page * pageSize;

        // The query requires every term to match ("and") in all_field, excludes trashed documents
        // and documents whose deleted field is "deleted", highlights several fields, and sorts by
        // modified time ascending.
        var payload = new
        {
            size,
            from,
            highlight = new
            {
                require_field_match = false,
                fields = new
                {
                    name = new { },
                    binaryText = new { },
                    description = new { },
                    text = new { },
                    tag = new { },
                    importedMetadata = new { },
                    participants = new { }
                }
            },
            query = new
            {
                __bool = new
                {
                    must = new List<object>
                    {
                        new
                        {
                            multi_match = new
                            {
                                query = CreateQueryTerm(searchTerm),
                                fields = new[] { "all_field^1.0" },
                                type = "fulltext",
                                slop = -1,
                                @operator = "and",
                                fuzzy_transpositions = false,
                                lenient = false,
                                boost = 1.0
                            }
                        },
                        new
                        {
                            term = new
                            {
                                isTrashed = false
                            }
                        }
                    },
                    must_not = new List<object>
                    {
                        new
                        {
                            term = new
                            {
                                deleted = "deleted"
                            }
                        }
                    }
                }
            },
            sort = new List<object>
            {
                new { modified = new { order = "asc", missing = "date" } }
            }
        };

        // The must list is a mutable List<object>, so the type filter can be appended after the
        // anonymous payload is built.
        payload.query.__bool.must.AddRange(CreateContentTypeFilter(contentTypes));

        var jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new WorkspaceJsonHelper.WorkspaceSearchContractResolver()
        };
        // Despite its name, this holds the serialized request body.
        var jsonResponse = JsonConvert.SerializeObject(payload, jsonSettings);

        var request = new HttpRequestMessage(HttpMethod.Post, settingsProvider.WorkspaceSettings.Url + "/site/es/onsight/_search");
        request.Headers.Add(X_SESSION_TOKEN, token);
        request.Content = new StringContent(jsonResponse, Encoding.UTF8, "application/json");
        // Replaces the "application/json; charset=utf-8" type that StringContent sets, leaving
        // plain "application/json" without the charset parameter.
        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

        var client = httpClientFactory.CreateClient("WORKSPACE_REST_API");
        // The response is disposed when the method exits, after its body has been read.
        using var response = await client.SendAsync(request, cancellationToken);

        // A 2xx status does not by itself mean success, because the body is inspected next for
        // hits or an error.
        if (response.IsSuccessStatusCode)
        {
            var jObject = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
            if (jObject["hits"] != null)
            {
                // Re-serializes the parsed object and deserializes it into the typed DTO, with an
                // empty DTO as a fallback for a null result.
                var responseData = JsonConvert.DeserializeObject<WorkspaceElasticsearchDtoResponse>(jObject.ToString()) ?? new WorkspaceElasticsearchDtoResponse();
                return CreateContentSearchResult(responseData, pageSize, page, contentTypes);
            }

            if (jObject["error"] != null || jObject["status"] != null)
            {
                // Uses the body's numeric "status" field when present, otherwise 400. For example,
                // {"error":{...},"status":404} throws with 404.
                HttpStatusCode statusCode = (HttpStatusCode?)(int?)jObject["status"] ?? HttpStatusCode.BadRequest;
                // The message prefers error.reason and falls back to the whole response body.
                throw new HttpRequestException(
                    "SearchAsync failed due to an error: " + (jObject["error"]?["reason"]?.ToString() ?? jObject.ToString()),
                    null,
                    statusCode: statusCode);
            }

            // A 2xx body with neither hits nor error or status fields is reported as 500.
            throw new HttpRequestException(
                $"SearchAsync failed due to unknown error: " + jObject.ToString(),
                null,
                statusCode: HttpStatusCode.InternalServerError);
        }
        else
        {
            // Non-success HTTP statuses are rethrown with the same status code.
            throw new HttpRequestException(
                $"SearchAsync failed due to HTTP error {response.StatusCode}",
                null,
                statusCode: response.StatusCode);
        }
    }

    /// <summary>
    /// Downloads a document's thumbnail rendition as raw bytes, and throws HttpRequestException
    /// with the HTTP status when the response is not successful.
    /// </summary>
    public async Task<byte[]> GetThumbnailAsync(string doc, string token, CancellationToken cancellationToken)
    {
        Guard.IsNotNullOrEmpty(settingsProvider.WorkspaceSettings.Url, nameof(settingsProvider.WorkspaceSettings.Url));
        Guard.IsNotNullOrEmpty(token, nameof(token));
        // The doc value is only checked for null, so an empty string still produces a request with
        // an empty id segment.
        Guard.IsNotNull(doc, nameof(doc));

        var request = new HttpRequestMessage(HttpMethod.Get, settingsProvider.WorkspaceSettings.Url + "/api/v1/repo/default/id/" + doc + "/@rendition/thumbnail");
        request.Headers.Add(X_SESSION_TOKEN, token);
        request.Headers.Add("Accept", "*/*");

        var client = httpClientFactory.CreateClient("WORKSPACE_REST_API");
        using var response = await client.SendAsync(request, cancellationToken);

        return response.IsSuccessStatusCode
            ? await response.Content.ReadAsByteArrayAsync(cancellationToken)
            : throw new HttpRequestException(
                $"GetThumbnailAsync failed due to HTTP error {response.StatusCode}",
                null,
                statusCode: response.StatusCode);
    }

    public async Task<IList<ContentSuggestion>> GetSuggestionAsync(string token, string suggestionType, string searchTerm, CancellationToken cancellationToken)
    {
        // The guards run inside Helpers.Try. When it reports false, the method returns an empty
        // list without sending any request.
        if (!Helpers.Try(() =>
        {
            Guard.IsNotNullOrEmpty(settingsProvider.WorkspaceSettings.Url, nameof(settingsProvider.WorkspaceSettings.Url));
            Guard.IsNotNullOrEmpty(token, nameof(token));
            Guard.IsNotNullOrEmpty(suggestionType, nameof(suggestionType));
            Guard.IsNotNull(searchTerm, nameof(searchTerm));
        }))
        {
            return [];
        }

        var payload = new
        {
            searchTerm = new
            {
                querySearchTerm = searchTerm
            },
            context = new { }
        };

        var jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new WorkspaceJsonHelper.WorkspaceSearchContractResolver()
        };
        var jsonResponse = JsonConvert.SerializeObject(payload, jsonSettings);

        // The operation name is suggestionType followed by ".Suggestion", so "Tag" posts to
        // "/api/v1/automation/Tag.Suggestion".
        var request = new HttpRequestMessage(HttpMethod.Post, settingsProvider.WorkspaceSettings.Url + "/api/v1/automation/" + suggestionType + ".Suggestion");
        request.Headers.Add(X_SESSION_TOKEN, token);
        request.Headers.Add("Accept", "application/json");
        request.Content = new StringContent(jsonResponse, Encoding.UTF8, "application/json+nxrequest");
        // Resets the content type to exactly "application/json+nxrequest", dropping the charset
        // parameter that StringContent adds.
        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json+nxrequest");

        var client = httpClientFactory.CreateClient("WORKSPACE_REST_API");
        using var response = await client.SendAsync(request, cancellationToken);

        // Parses the body as a JSON array and maps each element's displayLabel to Label and id to
        // Value. A missing field yields a null string despite the null-forgiving operator.
        return response.IsSuccessStatusCode
           ? [.. JArray.Parse(await response.Content.ReadAsStringAsync(cancellationToken))
           .Select(j => new ContentSuggestion
           {
               Label = (string)j["displayLabel"]!,
               Value = (string)j["id"]!
           })]
           : throw new HttpRequestException(
               $"GetSuggestionAsync failed due to HTTP error {response.StatusCode}",
               null,
               statusCode: response.StatusCode);
    }

    /// <summary>
    /// Fetches user and group suggestions through the "UserGroup" operation.
    /// </summary>
    public async Task<IList<ContentSuggestion>> GetUsers(string token, string searchTerm, CancellationToken cancellationToken)
    {
        return await GetSuggestionAsync(token, "UserGroup", searchTerm, cancellationToken);
    }

    /// <summary>
    /// Fetches tag suggestions through the "Tag" operation.
    /// </summary>
    public async Task<IList<ContentSuggestion>> GetTags(string token, string searchTerm, CancellationToken cancellationToken)
    {
        return await GetSuggestionAsync(token, "Tag", searchTerm, cancellationToken);
    }
}
