/*
 * Gets a preview URL for a drive item by POSTing to the Graph preview action on that item. The
 * first attempt goes through the injected Graph HTTP provider. A second attempt, if allowed, goes
 * through the "KNOWLEDGE_COLLECTIONS_REST_API" client with a different path prefix. Nothing is
 * thrown to the caller: every outcome is a VideoProviderResult coded Success, NotFound or
 * BadRequest, and failures are logged.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Newtonsoft.Json.Linq;


namespace Selrodex.UnifiedClient.Services;

public class GraphVideoProvider : IGraphVideoProvider
{
    private readonly IHttpProvider _graphHttpProvider;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<GraphVideoProvider> _logger;

    public GraphVideoProvider(IHttpProvider graphHttpProvider, IHttpClientFactory httpClientFactory, ILogger<GraphVideoProvider> logger)
    {
        _graphHttpProvider = graphHttpProvider;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// The second attempt runs only when the first one did not succeed and the caller allowed it.
    /// Both attempts use CancellationToken.None, so neither can be cancelled.
    /// </summary>
    public async Task<VideoProviderResult> GetVideoAsync(string itemDriveId, bool tryApplicationTokenOnFailure)
    {
        VideoProviderResult result = await GetVideoInternalAsync(itemDriveId, false, CancellationToken.None);
        if (!result.IsSuccess && tryApplicationTokenOnFailure)
        {
            result = await GetVideoInternalAsync(itemDriveId, true, CancellationToken.None);
        }

        return result;
    }

    private async Task<VideoProviderResult> GetVideoInternalAsync(string itemDriveId, bool useKnowledgeApi, CancellationToken cancellationToken)
    {
        // BadRequest is the starting code, so invalid input and any exception other than
        // HttpRequestException end with it.
        var result = new VideoProviderResult
        {
            ResultCode = VideoProviderResultCode.BadRequest,
        };

        if (string.IsNullOrWhiteSpace(itemDriveId))
        {
            _logger.LogError("GetVideoAsync: invalid driveId");
            return result;
        }

        DriveIdentifier? driveIdentifier = DriveIdentifier.Parse(itemDriveId);
        // The combined identifier must parse into both a drive id and an item id; otherwise no
        // request is sent.
        if (driveIdentifier == null || string.IsNullOrWhiteSpace(driveIdentifier.DriveId) || string.IsNullOrWhiteSpace(driveIdentifier.ItemId))
        {
            _logger.LogError("GraphVideoProvider.GetVideoAsync: invalid driveId");
            return result;
        }

        try
        {
            HttpMethod httpMethod = HttpMethod.Post;
            // For drive "d" and item "i", the first attempt builds
            // "v1.0/drives/d/items/i/microsoft.graph.preview" and the second
            // "graph/drives/d/items/i/microsoft.graph.preview". Both paths are relative to the
            // base address of whichever client sends them.
            var url = $"{(useKnowledgeApi ? "graph" : "v1.0")}/drives/{driveIdentifier.DriveId}/items/{driveIdentifier.ItemId}/microsoft.graph.preview";
            using HttpRequestMessage itemPreviewRequest = new(httpMethod, url) { Headers = { { "Accept", "application/json" } } };

            HttpResponseMessage resp;

            if (useKnowledgeApi)
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient("KNOWLEDGE_COLLECTIONS_REST_API");
                resp = await httpClient.SendAsync(itemPreviewRequest, HttpCompletionOption.ResponseContentRead, cancellationToken);
            }
            else
            {
                resp = await _graphHttpProvider.SendAsync(itemPreviewRequest, HttpCompletionOption.ResponseContentRead, cancellationToken);
            }

            string? embedUrl = null;
            // A non-success status is not thrown here; it leaves embedUrl null and ends as
            // NotFound, not BadRequest.
            if (resp.IsSuccessStatusCode)
            {
                var responseContent = await resp.Content.ReadAsStringAsync(CancellationToken.None);
                var jsonObject = JObject.Parse(responseContent);

                // A missing "getUrl" property yields an empty string and therefore NotFound. A
                // body that is not a JSON object makes Parse throw, which is caught below and
                // keeps BadRequest.
                embedUrl = jsonObject.GetValue("getUrl")?.ToString() ?? string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(embedUrl))
            {
                result.VideoEmbedUrl = embedUrl;
                result.ResultCode = VideoProviderResultCode.Success;
            }
            else
            {
                _logger.LogError("GetVideoAsync - NOT retrieved.");
                result.ResultCode = VideoProviderResultCode.NotFound;
            }
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "GetVideoAsync exception: {StatusCode} {Message}", ex.StatusCode, ex.Message);
            result.ResultCode = VideoProviderResultCode.BadRequest;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetVideoAsync exception: {Message}", ex.Message);
        }

        return result;
    }
}

/// <summary>
/// IsSuccess is derived only from ResultCode; VideoEmbedUrl is set only together with Success.
/// </summary>
public class VideoProviderResult
{
    public VideoProviderResultCode ResultCode { get; set; }
    public string? VideoEmbedUrl { get; set; }
    public bool IsSuccess => ResultCode == VideoProviderResultCode.Success;
}
