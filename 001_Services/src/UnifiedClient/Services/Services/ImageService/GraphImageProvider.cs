/*
 * Fetches profile photos, drive item images and thumbnails from Microsoft Graph and wraps each
 * outcome in an ImageProviderResult. Signed-in calls use a user-credential GraphServiceClient. The
 * guest variants use a named HttpClient that carries a guest token header and builds paths under
 * "graph/". Every public method starts each result as BadRequest, then overwrites it with Success
 * or with the code GetErrorResultCode maps from the HTTP status. Exceptions are caught and logged
 * rather than thrown. Image bytes are returned as data URLs, while thumbnails return only the URL
 * parsed from the JSON body.
 */
using System.Net;

using CommunityToolkit.Mvvm.ComponentModel;

using Selrodex.UnifiedClient.Services.Models.Graph;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Utility.Helpers;

using Microsoft.Extensions.Logging;

using Microsoft.Graph;

using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services;

public class GraphImageProvider : ObservableObject, IGraphImageProvider
{
    /// <summary>
    /// Name of the header that carries the guest access token; the guest methods add it to each
    /// client they create from the factory.
    /// </summary>
    private const string GuestTokenHeader = @"OnsightNOW-CallContent-GuestToken";
    /// <summary>
    /// GetProfilePictureAsync accepts a response body only when it begins with these three bytes. A
    /// 200 response that starts any other way keeps the BadRequest code.
    /// </summary>
    private static byte[] JpegMarkerCode = [0xFF, 0xD8, 0xFF];

    private readonly GraphServiceClient _graphClient;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<ImageService> _logger;
    /// <summary>
    /// A fixed limit of 20; GetProfilePicturesAsync does not split a larger set on its own.
    /// </summary>
    public int MaxBatchSize => 20;

    public GraphImageProvider(IGraphServiceClientFactory gscf, IHttpClientFactory httpClientFactory, ILogger<ImageService> logger)
    {
        // Every Graph call in this class runs on this single user-credential client.
        _graphClient = gscf.GetClient(IGraphServiceClientFactory.ClientType.UserCredential);
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Returns one user's photo as a data URL. Status mapping: 200 with JPEG bytes gives Success,
    /// 404 gives NotFound without an error log, 401 or 403 gives AccessDenied.
    /// </summary>
    public async Task<ImageProviderResult> GetProfilePictureAsync(string? username)
    {
        var result = new ImageProviderResult() { ResultCode = ImageProviderResultCode.BadRequest };
        try
        {
            // A null or empty username targets the signed-in user (/me) instead of a named user.
            var req = string.IsNullOrEmpty(username)
                ? _graphClient.Me.Photo.Content.Request()
                : _graphClient.Users[username].Photo.Content.Request();

            if (req != null)
            {
                var response = await req.GetResponseAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var buffer = await response.Content.ReadAsByteArrayAsync();
                    // Needs at least three bytes, so a shorter body cannot throw on the range
                    // slice and simply leaves BadRequest.
                    if (buffer.Length >= 3 && buffer[..3].SequenceEqual(JpegMarkerCode))
                    {
                        result.ImageBase64 = Helpers.ImageByteArrayToDataUrl(buffer);
                        result.ResultCode = ImageProviderResultCode.Success;
                    }
                }
                else
                {
                    if (response.StatusCode != HttpStatusCode.NotFound)
                    {
                        _logger.LogError("GetProfilePictureAsync - NOT retrieved. ErrorCode = {StatusCode}", response.StatusCode);
                    }
                    result.ResultCode = GetErrorResultCode(response.StatusCode);
                }
            }
        }
        catch (HttpRequestException requestError)
        {
            const string message = "GetProfilePictureAsync exception: {StatusCode} {Message}";
            _logger.LogError(requestError, message, requestError.StatusCode, requestError.Message);
            // When the exception has no status code, BadRequest is substituted, which maps back to
            // BadRequest.
            result.ResultCode = GetErrorResultCode(requestError.StatusCode ?? HttpStatusCode.BadRequest);
        }
        catch (Exception e)
        {
            // Any other exception leaves the initial BadRequest code in place.
            _logger.LogError(e, "GetProfilePictureAsync exception: {Message}", e.Message);
        }
        return result;
    }

    /// <summary>
    /// Fetches many photos in one Graph batch and returns an entry for every requested username.
    /// Entries the batch never answers, or every entry when the batch call throws, keep BadRequest.
    /// </summary>
    public async Task<Dictionary<string, ImageProviderResult>> GetProfilePicturesAsync(HashSet<string> usernames)
    {
        var results = new Dictionary<string, ImageProviderResult>();
        foreach (var user in usernames)
        {
            // Seeding all keys first means the indexer writes below always hit an existing result
            // object.
            results[user] = new ImageProviderResult() { ResultCode = ImageProviderResultCode.BadRequest };
        }
        try
        {
            // The empty username (the current user) cannot serve as a batch step id, so it gets a
            // generated GUID id that is mapped back to "" when responses are read.
            var meRequestId = Guid.NewGuid().ToString();
            var batchContent = new BatchRequestContent();
            foreach (var user in usernames)
            {
                // The request builders are used only to produce the endpoint URI; each step sends
                // its own plain GET message.
                var uri = (string.IsNullOrEmpty(user)
                              ? _graphClient.Me.Photo.Content.Request()
                              : _graphClient.Users[user].Photo.Content.Request()
                    ).GetHttpRequestMessage().RequestUri;

                // These rest endpoints do not include the "/graph"
                if (uri != null)
                {
                    var builder = new UriBuilder(uri);
                    // Removes every "/graph" occurrence in the path, not only a leading one.
                    builder.Path = builder.Path.Replace("/graph", "");

                    batchContent.AddBatchRequestStep(new BatchRequestStep(
                        string.IsNullOrEmpty(user) ? meRequestId : user,
                        new HttpRequestMessage(HttpMethod.Get, builder.Uri)));
                }
            }

            // All steps go out in one POST. Their responses come back keyed by step id, which is
            // the username or meRequestId.
            var batchResponse = await _graphClient.Batch.Request().PostAsync(batchContent);

            var userResponses = await batchResponse.GetResponsesAsync();

            foreach (var userResponse in userResponses)
            {
                // Turns the generated id back into "", so the result lands under the key the
                // caller passed for the current user.
                var username = userResponse.Key == meRequestId ? "" : userResponse.Key;

                if (userResponse.Value.IsSuccessStatusCode)
                {
                    // The step's body text is used directly as the base64 payload of the data URL.
                    var base64 = await userResponse.Value.Content.ReadAsStringAsync();
                    var mediaType = userResponse.Value.Content.Headers.ContentType?.MediaType ?? string.Empty;
                    // When the content type is missing, a body starting with "/9j/" is labelled
                    // image/jpeg. With no media type at all, a successful step still stays
                    // BadRequest.
                    if (string.IsNullOrEmpty(mediaType) && base64.StartsWith("/9j/"))
                    {
                        mediaType = "image/jpeg";
                    }

                    if (!string.IsNullOrEmpty(mediaType))
                    {
                        results[username].ImageBase64 = "data:" + mediaType + ";base64," + base64;
                        results[username].ResultCode = ImageProviderResultCode.Success;
                    }
                }
                else
                {
                    if (userResponse.Value.StatusCode != HttpStatusCode.NotFound)
                    {
                        _logger.LogError("GetProfilePicturesAsync - '{Username}' NOT retrieved. ErrorCode = {StatusCode}", username, userResponse.Value.StatusCode);
                    }
                    results[username].ResultCode = GetErrorResultCode(userResponse.Value.StatusCode);
                }
            }
        }
        catch (HttpRequestException requestError)
        {
            const string message = "GetProfilePicturesAsync exception: {StatusCode} {Message}";
            _logger.LogError(requestError, message, requestError.StatusCode, requestError.Message);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "GetProfilePicturesAsync exception: {Message}", e.Message);
        }
        return results;
    }

    /// <summary>
    /// Loads a drive item's full content as a data URL. The id must parse into both a drive id and
    /// an item id, or BadRequest is returned without any call.
    /// </summary>
    public async Task<ImageProviderResult> GetImageAsync(string? id)
    {
        var result = new ImageProviderResult { ResultCode = ImageProviderResultCode.BadRequest };
        Console.WriteLine($"+GraphImageProvider.GetImageAsync: {id}");
        if (string.IsNullOrEmpty(id))
        {
            _logger.LogError("GetImageAsync: invalid driveId");
            return result;
        }
        var di = DriveIdentifier.Parse(id);
        if (di is null || string.IsNullOrEmpty(di.DriveId) || string.IsNullOrEmpty(di.ItemId))
        {
            Console.WriteLine($"GraphImageProvider.GetImageAsync: invalid driveId");
            return result;
        }
        try
        {
            var response = await _graphClient
                .Drives[di.DriveId]
                .Items[di.ItemId]
                .Content
                .Request()
                .GetResponseAsync();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var buffer = await response.Content.ReadAsByteArrayAsync();
                // Unlike the profile photo path, there is no JPEG byte check here, so any 200 body
                // is converted.
                result.ImageBase64 = Helpers.ImageByteArrayToDataUrl(buffer);
                result.ResultCode = ImageProviderResultCode.Success;
            }
            else
            {
                _logger.LogError("GetImageAsync - NOT retrieved. ErrorCode = {StatusCode}", response.StatusCode);
                result.ResultCode = GetErrorResultCode(response.StatusCode);
            }
        }
        catch (HttpRequestException requestError)
        {
            const string message = "GetImageAsync exception: {StatusCode} {Message}";
            _logger.LogError(requestError, message, requestError.StatusCode, requestError.Message);
            result.ResultCode = GetErrorResultCode(requestError.StatusCode ?? HttpStatusCode.BadRequest);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "GetImageAsync exception: {Message}", e.Message);
        }
        Console.WriteLine($"-GraphImageProvider.GetImageAsync: {id}");
        return result;
    }

    /// <summary>
    /// Guest version of GetImageAsync that goes through the REST API with a guest token rather than
    /// the Graph client. Only a null parse result is rejected before the call.
    /// </summary>
    public async Task<ImageProviderResult> GetImageAsGuestAsync(string driveId, string guestAccessToken)
    {
        var result = new ImageProviderResult { ResultCode = ImageProviderResultCode.BadRequest };
        try
        {
            var di = DriveIdentifier.Parse(driveId);
            if (di == null)
            {
                _logger.LogError("GetImageAsGuestAsync exception: Invalid drive id {DriveId}", driveId);
                return result;
            }
            // A fresh named client is created and disposed per call, so the guest header added
            // below applies to this request only.
            using (var httpClient = _httpClientFactory.CreateClient("KNOWLEDGE_COLLECTIONS_REST_API"))
            {
                httpClient.DefaultRequestHeaders.Add(GuestTokenHeader, guestAccessToken); ;

                // The URL is BaseAddress followed directly by "graph/drives/...", so the base
                // address supplies the separating slash.
                var response = await httpClient.GetAsync($"{httpClient.BaseAddress}graph/drives/{di?.DriveId}/items/{di?.ItemId}/content");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var buffer = await response.Content.ReadAsByteArrayAsync();

                    result.ImageBase64 = Helpers.ImageByteArrayToDataUrl(buffer);
                    result.ResultCode = ImageProviderResultCode.Success;
                }
                else
                {
                    _logger.LogError("GetImageAsGuestAsync - NOT retrieved. ErrorCode = {StatusCode}", response.StatusCode);
                    result.ResultCode = GetErrorResultCode(response.StatusCode);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "GetImageAsGuestAsync exception: {Message}", e.Message);
        }
        return result;
    }

    /// <summary>
    /// Returns the URL of the item's first medium thumbnail, not image bytes. ImageBase64 stays
    /// null.
    /// </summary>
    public async Task<ImageProviderResult> GetThumbnailAsync(string? id, CancellationToken cancellationToken)
    {
        var result = new ImageProviderResult { ResultCode = ImageProviderResultCode.BadRequest };
        Console.WriteLine($"+GetThumbnailAsync: driveId: {id}");
        if (string.IsNullOrEmpty(id))
        {
            _logger.LogError("GetThumbnailAsync: invalid driveId");
            return result;
        }
        var di = DriveIdentifier.Parse(id);
        if (di is null || string.IsNullOrEmpty(di.DriveId) || string.IsNullOrEmpty(di.ItemId))
        {
            Console.WriteLine($"-GetThumbnailAsync: invalid driveId");
            return result;
        }
        
        try
        {
            // A relative "v1.0/..." path sent through the Graph HttpProvider; thumbnails/0/medium
            // selects the first thumbnail set at medium size.
            var request = new HttpRequestMessage(HttpMethod.Get, $"v1.0/drives/{di.DriveId}/items/{di.ItemId}/thumbnails/0/medium");
            using var response = await _graphClient.HttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("GetThumbnailAsync error: {StatusCode}", response.StatusCode);
                result.ResultCode = GetErrorResultCode(response.StatusCode);
                return result;
            }

            var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

            // The body is parsed as a Thumbnail. If it parses to null, the result is still Success
            // but ImageUrl is null.
            var thumbnail = JsonConvert.DeserializeObject<Thumbnail>(responseContent);
            result.ResultCode = ImageProviderResultCode.Success;
            result.ImageUrl = thumbnail?.Url;
        } 
        catch (Exception e)
        {
            _logger.LogError(e, "GetThumbnailAsync: exception: {Message}", e.Message);
        }
        return result;
    }

    /// <summary>
    /// Guest version of GetThumbnailAsync through the REST API. It returns a URL only and rejects
    /// just a null parse of the id.
    /// </summary>
    public async Task<ImageProviderResult> GetThumbnailAsGuestAsync(string driveId, string guestAccessToken, CancellationToken cancellationToken)
    {
        var result = new ImageProviderResult { ResultCode = ImageProviderResultCode.BadRequest };
        try
        {
            var di = DriveIdentifier.Parse(driveId);
            if (di == null)
            {
                _logger.LogError("GetThumbnailAsGuestAsync exception: Invalid drive id {DriveId}", driveId);
                return result;
            }
            using (var httpClient = _httpClientFactory.CreateClient("KNOWLEDGE_COLLECTIONS_REST_API"))
            {
                httpClient.DefaultRequestHeaders.Add(GuestTokenHeader, guestAccessToken); ;

                // The cancellation token is used only when reading the body below, not for this
                // GET.
                var response = await httpClient.GetAsync($"{httpClient.BaseAddress}graph/drives/{di?.DriveId}/items/{di?.ItemId}/thumbnails/0/medium");
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogError("GetThumbnailAsGuestAsync error: {StatusCode}", response.StatusCode);
                    result.ResultCode = GetErrorResultCode(response.StatusCode);
                    return result;
                }

                var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

                var thumbnail = JsonConvert.DeserializeObject<Thumbnail>(responseContent);
                result.ResultCode = ImageProviderResultCode.Success;
                result.ImageUrl = thumbnail?.Url;

            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "GetThumbnailAsGuestAsync exception: {Message}", e.Message);
        }
        return result;
    }

    /// <summary>
    /// Collapses HTTP statuses into result codes. For example, 401 or 403 gives AccessDenied, 404
    /// gives NotFound, 400 gives BadRequest, and 500 or any other status gives UnknownError.
    /// </summary>
    private ImageProviderResultCode GetErrorResultCode(HttpStatusCode code)
    {
        return code switch
        {
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => ImageProviderResultCode.AccessDenied,
            HttpStatusCode.NotFound => ImageProviderResultCode.NotFound,
            HttpStatusCode.BadRequest => ImageProviderResultCode.BadRequest,
            _ => ImageProviderResultCode.UnknownError,
        };
    }
}
