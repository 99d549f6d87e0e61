/*
 * Sends an image to computer vision endpoints through the named HttpClient "ONSIGHT_API" and
 * parses the JSON reply. Each public method checks the url, builds a multipart POST with
 * CreateRequestWithImage, sends it and reads the body. It then throws on a non-success status, or
 * deserializes the body with Newtonsoft and returns an empty result when that gives null. Only the
 * analyze call adds a features query, which GetVisualFeaturesStr builds from the shared name
 * table.
 */
using CommunityToolkit.Diagnostics;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Services.AI.ComputerVision;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Services.AI;

public class ComputerVisionWebProvider(IHttpClientFactory httpClientFactory) : IComputerVisionWebProvider
{
    /// <summary>
    /// Maps each supported feature to the name used in the query. Features outside this table
    /// contribute no name.
    /// </summary>
    protected static readonly IReadOnlyDictionary<AnalyzeVisualFeatures, string> visualFeaturesDictionary = new Dictionary<AnalyzeVisualFeatures, string>
    {
        [AnalyzeVisualFeatures.Description] = "Description",
        [AnalyzeVisualFeatures.Tags] = "Tags",
        [AnalyzeVisualFeatures.Objects] = "Objects",
    };

    private readonly IHttpClientFactory httpClientFactory = httpClientFactory;

    /// <summary>
    /// Joins the mapped names with commas, so [Description, Tags] gives "Description,Tags". The
    /// list must not be empty, because Last() throws InvalidOperationException on an empty list.
    /// </summary>
    private static string GetVisualFeaturesStr(IList<AnalyzeVisualFeatures> visualFeatures)
    {
        var str = new System.Text.StringBuilder();
        var lastVisualFeature = visualFeatures.Last();
        foreach (var visualFeature in visualFeatures)
        {
            if (visualFeaturesDictionary.TryGetValue(visualFeature, out var visualFeatureStr))
            {
                str.Append(visualFeatureStr);
            }
            if (visualFeature != lastVisualFeature)
            {
                str.Append(',');
            }
        }
        return str.ToString();
    }

    protected static HttpRequestMessage CreateRequestWithImage(string url, string? query, byte[] imageData)
    {
        var builder = new UriBuilder(url ?? string.Empty) { Query = query };
        var urlStr = builder.Uri.PathAndQuery.TrimStart('/');
        // The image bytes go in a single multipart part named "image" with the file name "image".
        var request = new HttpRequestMessage(HttpMethod.Post, urlStr)
        {
            Content = new MultipartFormDataContent()
            {
                { new ByteArrayContent(imageData), "image", "image" },
            }
        };
        return request;
    }

    public async Task<AnalyzeResults> GetAnalyzeResultsAsync(string url, IList<AnalyzeVisualFeatures> features, byte[] imageData, CancellationToken ct)
    {
        // Throws before any request is sent when url is null or blank.
        Guard.IsNotNullOrWhiteSpace(url);

        using var request = CreateRequestWithImage(url, $"features={GetVisualFeaturesStr(features)}", imageData);
        using var response = await httpClientFactory.CreateClient("ONSIGHT_API").SendAsync(request, ct);
        // The body is read before the status check. On a failure status, EnsureSuccessStatusCode
        // throws HttpRequestException and nothing is parsed.
        var str = await response.Content.ReadAsStringAsync(ct);
        response.EnsureSuccessStatusCode();

        // A body that deserializes to null yields an empty AnalyzeResults rather than null.
        return JsonConvert.DeserializeObject<AnalyzeResults>(str ?? string.Empty) ?? new();
    }

    /// <summary>
    /// Same flow as the analyze call but with no query string. Returns an empty OcrResults when the
    /// body deserializes to null.
    /// </summary>
    public async Task<OcrResults> GetOcrResultsAsync(string url, byte[] imageData, CancellationToken ct)
    {
        Guard.IsNotNullOrWhiteSpace(url);

        using var request = CreateRequestWithImage(url, null, imageData);
        using var response = await httpClientFactory.CreateClient("ONSIGHT_API").SendAsync(request, ct);
        var str = await response.Content.ReadAsStringAsync(ct);
        response.EnsureSuccessStatusCode();

        return JsonConvert.DeserializeObject<OcrResults>(str ?? string.Empty) ?? new();
    }

    /// <summary>
    /// Same flow as the OCR call, parsing the reply into VisionResults.
    /// </summary>
    public async Task<VisionResults> GetVisionResultsAsync(string url, byte[] imageData, CancellationToken ct)
    {
        Guard.IsNotNullOrWhiteSpace(url);

        using var request = CreateRequestWithImage(url, null, imageData);
        using var response = await httpClientFactory.CreateClient("ONSIGHT_API").SendAsync(request, ct);
        var str = await response.Content.ReadAsStringAsync(ct);
        response.EnsureSuccessStatusCode();

        return JsonConvert.DeserializeObject<VisionResults>(str ?? string.Empty) ?? new();
    }
}
