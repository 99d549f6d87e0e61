/*
 * Wraps Microsoft Graph drive operations on SharePoint and OneDrive items: turning SharePoint URLs
 * into site and drive ids, reading thumbnails, URLs, download links and file info, renaming,
 * deleting, searching a configured drive, and uploading large files in chunks. Callers pass item
 * ids as one string, which each item method parses into a drive id and an item id before it builds
 * a relative Graph path. Most public methods try the signed-in user's delegated access first and
 * can retry with application access. Per-item calls switch between the delegated HTTP provider
 * with a "v1.0" path and a named HttpClient with a "graph" path, while URL lookups switch between
 * the user and application SDK clients. Uploads pick their client through Gsc and push slices in
 * order, and only the slice that ends at the total size returns the finished item.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Diagnostics;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selrodex.UnifiedClient.Services.Services.Graph
{
    /// <inheritdoc cref="IGraphDriveWebProvider" />
    /// Using pages from sharepoint with urls : https://docs.microsoft.com/en-us/graph/api/driveitem-get-thumbnails?view=graph-rest-1.0
    /// Need to find the driveid from sharepoint site url https://docs.microsoft.com/en-us/graph/api/sharepointsite-getbypath?view=graph-rest-1.0&tabs=http
    /// GET /sites/contoso.sharepoint.com:/sites/marketing/team1
    public partial class GraphDriveWebProvider(
        IHttpProvider graphHttpProvider,
        IHttpClientFactory httpClientFactory,
        ISettingsProvider settingsProvider,
        IIdentityService identityService,
        ILogger<GraphDriveWebProvider> logger,
        IGraphServiceClientFactory gscf)
        : IGraphDriveWebProvider
    {
        /// <summary>
        /// Delegated client for the signed-in user. The URL and drive lookups try it first, and the
        /// SharePoint document-URL download and the search path use only this client.
        /// </summary>
        private readonly GraphServiceClient _graphUserClient = gscf.GetClient(IGraphServiceClientFactory.ClientType.UserCredential);

        /// <summary>
        /// Application-credential client. The URL and drive lookups use it as their second attempt,
        /// and Gsc returns it when the user holds neither upload scope.
        /// </summary>
        private readonly GraphServiceClient _graphAppClient = gscf.GetClient(IGraphServiceClientFactory.ClientType.ClientCredendial);

        /// <summary>
        /// 5242880 bytes is 5 MiB, which is 16 × 327680, so every full slice is a multiple of 320
        /// KiB. The same size is used as the read buffer in the stream upload.
        /// </summary>
        private readonly int MAX_UPLOAD_SLICE_SIZE = 5242880;

        /// <summary>
        /// Requests the small rendition of the first thumbnail set (index 0) through the delegated
        /// HTTP provider and returns the raw bytes. There is no application fallback, and a
        /// non-success reply throws HttpRequestException carrying the status code.
        /// </summary>
        public async Task<byte[]> GetThumbnailAsync(string id, CancellationToken cancellationToken)
        {
            var driveId = DriveIdentifier.Parse(id);

            // The null-conditional lets a null parse result reach the guard, so both a null
            // identifier and an empty part throw before any request is made.
            Guard.IsNotNullOrEmpty(driveId?.DriveId);
            Guard.IsNotNullOrEmpty(driveId?.ItemId);

            using var request =
                new HttpRequestMessage(HttpMethod.Get, $"v1.0/drives/{driveId.DriveId}/items/{driveId.ItemId}/thumbnails/0/small/content")
                    { Headers = { { "Accept", "application/json" } } };

            using var response = await graphHttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
            return response.IsSuccessStatusCode
                ? await response.Content.ReadAsByteArrayAsync(cancellationToken)
                : throw new HttpRequestException($"GetThumbnailAsync failed due to HTTP error {response.StatusCode}", null, response.StatusCode);
        }

        /// <summary>
        /// Reads the "value" property from the JSON reply. A successful reply without that property
        /// returns an empty string rather than throwing.
        /// </summary>
        public async Task<string> GetUrlAsync(string id, CancellationToken cancellationToken)
        {
            var driveId = DriveIdentifier.Parse(id);

            Guard.IsNotNullOrEmpty(driveId?.DriveId);
            Guard.IsNotNullOrEmpty(driveId?.ItemId);

            using var request =
                new HttpRequestMessage(HttpMethod.Get, $"v1.0/drives/{driveId.DriveId}/items/{driveId.ItemId}/webUrl/")
                    { Headers = { { "Accept", "application/json" } } };

            using var response = await graphHttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);

            return response.IsSuccessStatusCode
                ? JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken)).GetValue("value")?.ToString() ??
                  string.Empty
                : throw new HttpRequestException($"GetUrlAsync failed due to HTTP error {response.StatusCode}", null, response.StatusCode);
        }

        public static bool GetSiteAndDocumentLibraryFromUrl(Uri url, out string site, out string documentLibrary)
        {
            site = string.Empty;
            documentLibrary = string.Empty;

            // url is of form: https://tenant.sharepoint.com/sites/mysite/mydocumentlibrary/myfile.docx
            if (!url.IsAbsoluteUri || url.Segments.Length < 1) return false;

            // Uri segments keep their trailing slash, so the markers are compared as "sites/" and
            // "teams/". Only the first match counts, and the index is -1 when neither marker
            // appears.
            var sitesIndex = Array.FindIndex(url.Segments,
                x => x.Equals("sites/", StringComparison.OrdinalIgnoreCase) || x.Equals("teams/", StringComparison.OrdinalIgnoreCase));

            // With an index of -1 the test becomes 0 >= Length, so a URL with no marker passes and
            // continues with an empty site. A marker that is the last segment fails here.
            if (sitesIndex + 1 >= url.Segments.Length) // means this doesn't have site in the URL
                return false;

            // Joins the marker and the site name, then trims and decodes them, e.g. "teams/" +
            // "Sales%20EU/" becomes "teams/Sales EU".
            site = WebUtility.UrlDecode((sitesIndex != -1 ? url.Segments[sitesIndex] + url.Segments[sitesIndex + 1] : string.Empty).TrimEnd('/'));

            //get sharepoint document library for use in retrieving the knowledge collection
            var docLibIndex = sitesIndex != -1 ? sitesIndex + 2 : 1;
            if (docLibIndex >= url.Segments.Length) return false;

            documentLibrary = WebUtility.UrlDecode(url.Segments[docLibIndex].TrimEnd('/'));

            //NOTE: in order to keep the SharepointSite seesion valid, SharepointSite FIRST connection must EXCLUDE the "Shared Documents" folder name   ***
            //Once session established, any API based file-based call must INCLUDE it
            if (documentLibrary.Equals("Shared Documents", StringComparison.OrdinalIgnoreCase))
                documentLibrary = "Documents";
            //ensure that the libary name matches spotup format for safety
            documentLibrary = documentLibrary.SharePointSiteNameSafe();
            // Success depends only on the normalized library name being non-empty; the site name
            // may still be empty.
            return !string.IsNullOrEmpty(documentLibrary);
        }

        /// <summary>
        /// Only an empty result from the user client triggers the application-client attempt. An
        /// exception from the first attempt propagates and no fallback happens.
        /// </summary>
        public async Task<string> GetDriveIdByDocumentLibraryUrlAsync(Uri url)
        {
            var driveId = await GetDriveIdByDocumentLibraryUrlInternalAsync(_graphUserClient, url);

            if (driveId.IsNullOrEmpty())
                driveId = await GetDriveIdByDocumentLibraryUrlInternalAsync(_graphAppClient, url);

            return driveId;
        }

        /// <summary>
        /// Parses the URL, looks up the site by path on the URL's host, lists that site's drives
        /// and picks the one whose normalized name equals the library name. It returns (null, null)
        /// when parsing or the site lookup fails, and (site, null) when no drive comes back or none
        /// matches.
        /// </summary>
        private async Task<(Site? Site, Drive? Drive)> GetSiteAndDriveFromUrlInternalAsync(GraphServiceClient gsc, Uri url)
        {
            if (!GetSiteAndDocumentLibraryFromUrl(url, out var siteName, out var libraryName))
            {
                logger.LogError("Failed to parse SharePoint URL {Url}", url.OriginalString);
                return (null, null);
            }

            // Each path part is form-encoded on its own so that the slashes survive, e.g.
            // "sites/my site" becomes "sites/my+site".
            var gscEncoded = string.Join('/', siteName.Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => WebUtility.UrlEncode(x))); // per ms spec
            // An empty path is sent when no site marker was found in the URL.
            var site = await gsc.Sites
                .GetByPath(!siteName.IsNullOrEmpty() ? gscEncoded : string.Empty, url.Host)
                .Request()
                .GetAsync();

            if (site?.Id == null)
            {
                logger.LogError("Failed to extract site from SharePoint URL {Url}", url.OriginalString);
                return (null, null);
            }

            var driveItems = await gsc.Sites[site.Id].Drives.Request().GetAsync();
            if (driveItems == null || driveItems.Count == 0)
            {
                logger.LogError("Failed to extract document library from SharePoint URL {Url}", url.OriginalString);
                return (site, null);
            }

            // libraryName is already normalized by GetSiteAndDocumentLibraryFromUrl, so only the
            // drive names need SharePointSiteNameSafe here. Only the drives in the page this
            // request returned are compared.
            var drive = driveItems.FirstOrDefault(x => x.Name.SharePointSiteNameSafe() == libraryName);
            return (site, drive);
        }

        /// <summary>
        /// Reduces the site and drive pair to the drive id. It returns an empty string when no
        /// drive was found, and the public caller reads that as the signal to retry with the
        /// application client.
        /// </summary>
        private async Task<string> GetDriveIdByDocumentLibraryUrlInternalAsync(GraphServiceClient gsc, Uri url)
        {
            var (_, drive) = await GetSiteAndDriveFromUrlInternalAsync(gsc, url);

            if (drive?.Id == null)
            {
                logger.LogError("Failed to extract drive id from SharePoint URL {Url}", url.OriginalString);
                return string.Empty;
            }

            return drive.Id;
        }

        /// <summary>
        /// First asks for the download URL over the delegated "v1.0" route. If that throws or
        /// yields an empty URL, and the flag allows it, it repeats the request on the "graph"
        /// route. An exception from the second attempt reaches the caller.
        /// </summary>
        public async Task<string> GetDownloadUrlFromDriveId(string id, bool tryApplicationTokenOnFailure)
        {
            var downloadUrl = string.Empty;
            try
            {
                downloadUrl = await GetDownloadUrlFromDriveIdInternalAsync(id, false);
            }
            catch (Exception ex)
            {
                // When the fallback is allowed, every exception is swallowed here, including HTTP
                // errors and guard failures, and the second attempt runs. Otherwise the original
                // exception is rethrown unchanged.
                if (!tryApplicationTokenOnFailure)
                    throw;
                //otherwise keep going and try using application token
            }

            // The second attempt also runs when the first succeeded but the reply held no download
            // URL property.
            if (string.IsNullOrEmpty(downloadUrl) && tryApplicationTokenOnFailure)
                downloadUrl = await GetDownloadUrlFromDriveIdInternalAsync(id, true);

            return downloadUrl;
        }

        /// <summary>
        /// The path prefix chooses between "graph" and "v1.0" so that it matches the sender
        /// SendHttpRequestAsync picks for the same flag. The select query limits the reply to the
        /// id and the download URL annotation.
        /// </summary>
        private async Task<string> GetDownloadUrlFromDriveIdInternalAsync(string id, bool useKnowledgeApi)
        {
            var driveId = DriveIdentifier.Parse(id);

            Guard.IsNotNullOrEmpty(driveId?.DriveId);
            Guard.IsNotNullOrEmpty(driveId?.ItemId);

            using var request =
                new HttpRequestMessage(HttpMethod.Get,
                    $"{(useKnowledgeApi ? "graph" : "v1.0")}/drives/{driveId.DriveId}/items/{driveId.ItemId}?select=id,@microsoft.graph.downloadUrl")
                    { Headers = { { "Accept", "application/json" } } };

            // No caller token is threaded through, so this request cannot be cancelled.
            using var response = await SendHttpRequestAsync(request, useKnowledgeApi, CancellationToken.None);

            return response.IsSuccessStatusCode
                ? JObject.Parse(await response.Content.ReadAsStringAsync()).GetValue("@microsoft.graph.downloadUrl")?.ToString() ??
                  string.Empty
                : throw new HttpRequestException($"Failed due to HTTP error {response.StatusCode}", null, response.StatusCode);
        }

        /// <summary>
        /// Matches runs of one or more characters outside ASCII letters and digits. It is used to
        /// split a file name into search words.
        /// </summary>
        [GeneratedRegex("[^a-zA-Z0-9]+")]
        private static partial Regex _sharePointFileNameSearchRegex();

        /// <summary>
        /// Resolves a SharePoint document URL to a download link using only the delegated client:
        /// it finds the site and drive, searches that drive for the file name, matches the hit by
        /// web URL and re-fetches that item. It returns an empty string whenever any step finds
        /// nothing.
        /// </summary>
        public async Task<string> GetDownloadUrlFromSharepointDocumentUrl(Uri url)
        {
            // NOTE: the item ID in the URL is not the same item ID that we will find in the Graph search. Therefore we need
            // to find the document name as well.
            var docFileName = WebUtility.UrlDecode(url.Segments[^1]);

            // Search for the drive and item ID given the URL
            var (site, drive) = await GetSiteAndDriveFromUrlInternalAsync(_graphUserClient, url);

            // driveId receives the site's id and itemId receives the drive's id. Below, they index
            // Sites[...] and Drives[...] in that order.
            string driveId = site?.Id ?? string.Empty;
            string itemId = drive?.Id ?? string.Empty;
            if (driveId.IsNullOrEmpty() || itemId.IsNullOrEmpty())
            {
                logger.LogError("Failed to extract info from SharePoint URL {Url}", url.OriginalString);
                return string.Empty;
            }

            // Use the driveId and itemId to query for the file
            var driveItems = await _graphUserClient.Sites[driveId]
                                    .Drives[itemId]
                                    .Search(docFileName)
                                    .Request()
                                    .GetAsync();

            // If there are no driveItems, it may be due to the hyphen being included in the document file name, which will make spotup
            // unsearchable. We do our best to mitigate this in SaveDocument by replacing the hypen with an underscore, but some editors
            // may not respect it, which will make our task more difficult. To mitigate it there, try again with a fuzzier search term
            // ONLY if there's a valid search term
            string[] originalSearchSeparated = _sharePointFileNameSearchRegex().Split(docFileName);
            // Example: "Q3-Report.docx" splits into "Q3", "Report" and "docx", giving "Q3 OR
            // Report OR docx". A name made only of separators leaves no words and falls back to
            // "*". The term is built even when the exact search succeeds.
            string? fuzzySearchTerm = originalSearchSeparated.Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .Any() ? string.Join(" OR ", originalSearchSeparated.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim())) : "*";
            // The fuzzier term is tried only when the exact file-name search returned no items.
            if (!driveItems.Any())
            {
                driveItems = await _graphUserClient.Sites[driveId]
                    .Drives[itemId]
                    .Search(fuzzySearchTerm)
                    .Request()
                    .GetAsync();
            }

            // The match is exact string equality between each hit's WebUrl and the URL as passed,
            // so differences in case or encoding give no match.
            var driveItem = driveItems.FirstOrDefault(x => x.WebUrl == url.OriginalString);
            if (driveItem == null)
            {
                logger.LogError("Failed to find document with URL {Url} in SharePoint", url.OriginalString);
                return string.Empty;
            }

            // Get the file itself
            driveItem = await _graphUserClient.Sites[driveId]
                            .Drives[itemId]
                            .Items[driveItem.Id]
                            .Request()
                            .GetAsync();

            return driveItem?.AdditionalData?["@microsoft.graph.downloadUrl"]?.ToString() ?? string.Empty;
        }


        /// <summary>
        /// Same user-then-application pattern as the drive id lookup: only an empty result moves to
        /// the application client, and exceptions propagate.
        /// </summary>
        public async Task<string> GetDocumentLibraryUrlByDriveIdAsync(string driveId)
        {
            var driveUrl = await GetDocumentLibraryUrlByDriveIdInternalAsync(_graphUserClient, driveId);

            if (driveUrl.IsNullOrEmpty())
                driveUrl = await GetDocumentLibraryUrlByDriveIdInternalAsync(_graphAppClient, driveId);

            return driveUrl;
        }

        /// <summary>
        /// Returns the drive's WebUrl, or an empty string with an error log when the SDK gives back
        /// no drive.
        /// </summary>
        private async Task<string> GetDocumentLibraryUrlByDriveIdInternalAsync(GraphServiceClient gsc, string driveId)
        {
            var drive = await gsc.Drives[driveId].Request().GetAsync();

            if (drive == null)
            {
                logger.LogError("GetDocumentLibraryUrlByDriveIdInternalAsync: Failed to extract SharePoint URL from driveId {DriveId}",
                    driveId);
                return string.Empty;
            }

            return drive.WebUrl;
        }

        /// <summary>
        /// Uploads from a stream, or from a byte array wrapped in a stream, by reading fixed-size
        /// slices and PUTting each one to an upload session. It returns Success with the item from
        /// the last slice, or UnknownError if any slice fails.
        /// </summary>
        public async Task<GraphUploadResult?> UploadLargeFileAsync(string fileName,
            string path,
            byte[]? fileBytes,
            Stream? fileStream,
            IProgress<long> progressHandler,
            GraphUploadSession? precreatedSession = null)
        {
            // A given stream takes precedence over the bytes. When neither is supplied, it returns
            // BadRequest without any network call.
            if (fileStream == null)
            {
                if (fileBytes == null)
                    return new GraphUploadResult() { ResultCode = GraphUploadResultCode.BadRequest };

                fileStream = new MemoryStream(fileBytes);
            }

            // A precreated session is copied into an SDK UploadSession so its URL can be reused.
            // Otherwise a new session is created for path/fileName under the root of the
            // configured capture drive through Gsc. Conflict behavior "fail" makes an existing
            // name come back as an error instead of replacing the file.
            var uploadSession = precreatedSession != null
                ? new UploadSession()
                {
                    UploadUrl = precreatedSession.UploadUrl,
                    ExpirationDateTime = precreatedSession.ExpirationDateTime,
                    NextExpectedRanges = precreatedSession.NextExpectedRanges
                }
                : await Gsc.Drives[settingsProvider.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId ?? string.Empty].Items["root"]
                    .ItemWithPath($"{path}/{fileName}")
                    .CreateUploadSession(new DriveItemUploadableProperties()
                    {
                        AdditionalData = new Dictionary<string, object>()
                        {
                            { "@microsoft.graph.conflictBehavior", "fail" }
                        }
                    })
                    .Request()
                    .PostAsync();

            // A session without an upload URL is reported as UnknownError, unless an "error" entry
            // in its additional data maps to a more specific code through
            // GetUploadResultFromGraphResultCode.
            if (uploadSession.UploadUrl == null)
            {
                logger.LogError("UploadLargeFileAsync: Problem creating upload session for {FilePath}",
                    (path + "/" + fileName));
                var uploadResult = new GraphUploadResult()
                    { ResultCode = GraphUploadResultCode.UnknownError };
                if (uploadSession.AdditionalData.TryGetValue("error", out var val))
                {
                    var error = System.Text.Json.JsonSerializer.Deserialize<Error>((System.Text.Json.JsonElement)val);
                    if (error != null)
                        uploadResult.ResultCode = GetUploadResultFromGraphResultCode(error.Code, error.Message, logger);
                }

                return uploadResult;
            }


            try
            {
                // The total is read once and sent as the denominator of every Content-Range
                // header. A stream that cannot report Length throws here, and the catch below
                // turns that into UnknownError.
                var fileSize = fileStream.Length;

                // One buffer is reused for every read. UploadChunkAsync copies only the first
                // sliceLength bytes when a read fills it partly.
                byte[] slice = new byte[MAX_UPLOAD_SLICE_SIZE];
                long offset = 0;
                int sliceLength;
                DriveItem? driveItem = null;
                // ReadAsync may return fewer bytes than asked. The offset advances by the actual
                // count, so each range is contiguous, and progress reports the cumulative bytes
                // sent.
                while ((sliceLength = await fileStream.ReadAsync(slice, 0, MAX_UPLOAD_SLICE_SIZE)) > 0)
                {
                    // Only the call whose range ends at fileSize returns a DriveItem, so after the
                    // loop driveItem holds the final item.
                    driveItem = await UploadChunkAsync(Gsc, uploadSession.UploadUrl, slice, sliceLength, offset, fileSize);
                    offset += sliceLength;
                    progressHandler.Report(offset);
                }

                return new GraphUploadResult()
                    { ResultCode = GraphUploadResultCode.Success, DriveItem = driveItem };
            }
            catch (Exception ex)
            {
                // Any exception, including ChunkUploadFailedException from a rejected slice, ends
                // the upload and yields UnknownError.
                logger.LogError(ex, "Error uploading {FileName}: {Message}",
                    fileName,
                    ex.Message);
                return new GraphUploadResult()
                    { ResultCode = GraphUploadResultCode.UnknownError };
            }
        }

        /// <summary>
        /// Uploads chunks produced by an async sequence whose combined length the caller states as
        /// totalBytes. Session creation and error mapping match the stream overload.
        /// </summary>
        public async Task<GraphUploadResult?> UploadLargeFileAsync(string fileName,
            string path,
            IAsyncEnumerable<byte[]> enumerable,
            long totalBytes,
            IProgress<long> progressHandler,
            GraphUploadSession? precreatedSession = null)
        {
            var uploadSession = precreatedSession != null
                ? new UploadSession()
                {
                    UploadUrl = precreatedSession.UploadUrl,
                    ExpirationDateTime = precreatedSession.ExpirationDateTime,
                    NextExpectedRanges = precreatedSession.NextExpectedRanges
                }
                : await Gsc.Drives[settingsProvider.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId ?? string.Empty].Items["root"]
                    .ItemWithPath($"{path}/{fileName}")
                    .CreateUploadSession(new DriveItemUploadableProperties()
                    {
                        AdditionalData = new Dictionary<string, object>()
                        {
                            { "@microsoft.graph.conflictBehavior", "fail" }
                        }
                    })
                    .Request()
                    .PostAsync();

            // Unlike the stream overload, a blank or whitespace upload URL is also treated as a
            // failed session here.
            if (string.IsNullOrWhiteSpace(uploadSession.UploadUrl))
            {
                logger.LogError("UploadLargeFileAsync: Problem creating upload session for {FilePath}",
                    (path + "/" + fileName));
                var uploadResult = new GraphUploadResult()
                    { ResultCode = GraphUploadResultCode.UnknownError };
                if (uploadSession.AdditionalData.TryGetValue("error", out var val))
                {
                    var error = System.Text.Json.JsonSerializer.Deserialize<Error>((System.Text.Json.JsonElement)val);
                    if (error != null)
                        uploadResult.ResultCode = GetUploadResultFromGraphResultCode(error.Code, error.Message, logger);
                }

                return uploadResult;

            }

            try
            {
                long offset = 0;
                DriveItem? driveItem = null;
                // Chunks are sent in the order they arrive, and the offset is the running sum of
                // the bytes already sent.
                await foreach (byte[] asyncEnum in enumerable)
                {
                    var chunkSize = asyncEnum.Length;
                    // Example: a 12 MiB chunk (12582912 bytes) is split into 5242880, 5242880 and
                    // 2097152 bytes, and each part is sent as its own range.
                    if (chunkSize > MAX_UPLOAD_SLICE_SIZE)
                    {
                        // Handle chunk greater than the maximum sliuce size
                        // In real-world, each chunk is probable less than the maximum slice size
                        // 10Kb ~ 30Mb
                        // If split into slices, all slices must be a multiple of 320 KiB,
                        // unless it is the final slice in the file.
                        var slices = CreateSlices(asyncEnum);
                        foreach (var slice in slices)
                        {
                            driveItem = await UploadChunkAsync(Gsc, uploadSession.UploadUrl, slice, slice.Length, offset, totalBytes);
                            offset += slice.Length;
                            progressHandler.Report(offset);
                        }
                    }
                    else
                    {
                        // A chunk at or under the limit is passed whole, so its length equals the
                        // array length and UploadChunkAsync sends the array without copying.
                        driveItem = await UploadChunkAsync(Gsc, uploadSession.UploadUrl, asyncEnum, asyncEnum.Length, offset, totalBytes);
                        offset += chunkSize;
                        progressHandler.Report(offset);
                    }
                }

                // Success needs a final response that carried an item with an id. If the chunks
                // add up to less than totalBytes, no range ends at the total, driveItem stays null
                // and the method falls through to UnknownError.
                if (driveItem != null && driveItem.Id != null)
                {
                    logger.LogInformation("UploadLargeFileAsync: Upload complete. Item id: {ItemId}", driveItem.Id);
                    return new GraphUploadResult()
                        { ResultCode = GraphUploadResultCode.Success, DriveItem = driveItem };
                }

                logger.LogInformation("UploadLargeFileAsync: Upload failed. Filename: {FileName}", fileName);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error uploading {FileName}: {Message}",
                    fileName,
                    ex.Message);
            }

            return new GraphUploadResult()
                { ResultCode = GraphUploadResultCode.UnknownError };
        }

        /// <summary>
        /// Example: 12582912 bytes become chunks of 5242880, 5242880 and 2097152 bytes. Advancing
        /// by the full slice size is exact because only the last chunk can be shorter.
        /// </summary>
        private List<byte[]> CreateSlices(byte[] bytes)
        {
            //break the bytes into MAX_UPLOAD_SLICE_SIZE sized chunks
            List<byte[]> chunks = new List<byte[]>();

            int offset = 0;
            while (offset < bytes.Length)
            {
                int chunkSize = Math.Min(MAX_UPLOAD_SLICE_SIZE, bytes.Length - offset);
                byte[] chunk = new byte[chunkSize];
                System.Array.Copy(bytes, offset, chunk, 0, chunkSize);
                chunks.Add(chunk);
                offset += MAX_UPLOAD_SLICE_SIZE;
            }

            return chunks;
        }

        /// <summary>
        /// Sends one slice as a PUT to the session's upload URL. For example, offset 5242880, size
        /// 5242880 and a total of 12582912 give "bytes 5242880-10485759/12582912". A non-success
        /// reply throws with the response body as the message, and a size of zero sends nothing and
        /// returns null.
        /// </summary>
        private async Task<DriveItem?> UploadChunkAsync(GraphServiceClient graphServiceClient, string uploadUrl,
            byte[] chunk, int chunkSize, long offset, long totalBytes)
        {

            if (chunkSize > 0)
            {
                // Take copies only the filled part of a reused buffer. A buffer that is exactly
                // full is sent as is.
                var chunkBytes = (chunkSize == chunk.Length) ? chunk : chunk.Take(chunkSize).ToArray();
                using var uploadRequest = new HttpRequestMessage(HttpMethod.Put, uploadUrl)
                {
                    Content = new ByteArrayContent(chunkBytes)
                };
                var contentRange = $"bytes {offset}-{offset + chunkSize - 1}/{totalBytes}";
                if (!uploadRequest.Content.Headers.TryAddWithoutValidation("Content-Range", contentRange))
                {
                    throw new ChunkUploadFailedException("Failed to add Content-Range header");
                }

                // The upload URL from the session is absolute, so it is sent as is through the
                // client's HTTP provider.
                using var response = await graphServiceClient.HttpProvider.SendAsync(uploadRequest);
                if (!response.IsSuccessStatusCode)
                {
                    throw new ChunkUploadFailedException(await response.Content.ReadAsStringAsync());
                }

                // Only the slice whose range ends at totalBytes has its reply parsed as the
                // finished DriveItem. Replies to intermediate slices are ignored.
                if (offset + chunkSize == totalBytes)
                    return await response.Content.ReadFromJsonAsync<DriveItem>();
            }

            return null;
        }

        /// <summary>
        /// Retries on the application route only when the first attempt maps to AccessDenied (401
        /// or 403). Other failures are returned as they are.
        /// </summary>
        public async Task<GraphUpdateResult> RenameFileAsync(string id, string newName, bool tryApplicationTokenOnFailure, CancellationToken cancellationToken)
        {
            var result = await RenameFileInternalAsync(id, newName, false, cancellationToken);

            if (!result.IsSuccess && result.ResultCode == GraphUpdateResultCode.AccessDenied && tryApplicationTokenOnFailure)
                result = await RenameFileInternalAsync(id, newName, true, cancellationToken);

            return result;
        }

        private async Task<GraphUpdateResult> RenameFileInternalAsync(string id, string newName, bool useKnowledgeApi, CancellationToken cancellationToken)
        {
            // These guards run outside the try, so a missing drive or item id throws an argument
            // exception to the caller instead of becoming UnknownError.
            var driveId = DriveIdentifier.Parse(id);

            Guard.IsNotNullOrEmpty(driveId?.DriveId);
            Guard.IsNotNullOrEmpty(driveId?.ItemId);

            try
            {
                // Builds a JSON body holding only the new name, which the PATCH below applies to
                // the item.
                dynamic jobj = new JObject();
                jobj.name = newName;

                using var request =
                    new HttpRequestMessage(                        HttpMethod.Patch,                        $"{(useKnowledgeApi ? "graph" : "v1.0")}/drives/{driveId.DriveId}/items/{driveId.ItemId}")
                            {
                            Headers = { { "Accept", "application/json" } },
                            Content = new StringContent(jobj.ToString(), Encoding.UTF8, "application/json")
                            };

                using var response = await SendHttpRequestAsync(request, useKnowledgeApi, cancellationToken);
                // A non-success status is mapped to a result code: 404 becomes BadRequest, 401 and
                // 403 become AccessDenied, and 409 becomes Conflict.
                if (!response.IsSuccessStatusCode)
                    return new GraphUpdateResult { ResultCode = GetUpdateResultFromHttpStatusCode(response.StatusCode, logger) };
                var driveItem = await response.Content.ReadFromJsonAsync<DriveItem>(cancellationToken);
                return new GraphUpdateResult { ResultCode = GraphUpdateResultCode.Success, DriveItem = driveItem };
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error renaming file: {Message}",
                    ex.Message);
            }
            return new GraphUpdateResult { ResultCode = GraphUpdateResultCode.UnknownError };
        }

        /// <summary>
        /// Same AccessDenied-only fallback as the rename: a 401 or 403 on the delegated route
        /// triggers one retry on the application route.
        /// </summary>
        public async Task<GraphDeleteResult> DeleteFileAsync(string id, bool tryApplicationTokenOnFailure, CancellationToken cancellationToken)
        {
            var result = await DeleteFileInternalAsync(id, false, cancellationToken);

            if (!result.IsSuccess && result.ResultCode == GraphDeleteResultCode.AccessDenied && tryApplicationTokenOnFailure)
                result = await DeleteFileInternalAsync(id, true, cancellationToken);

            return result;
        }

        private async Task<GraphDeleteResult> DeleteFileInternalAsync(string id, bool useKnowledgeApi, CancellationToken cancellationToken)
        {
            var driveId = DriveIdentifier.Parse(id);

            Guard.IsNotNullOrEmpty(driveId?.DriveId);
            Guard.IsNotNullOrEmpty(driveId?.ItemId);

            try
            {
                using var request =
                    new HttpRequestMessage(HttpMethod.Delete,
                        $"{(useKnowledgeApi ? "graph" : "v1.0")}/drives/{driveId.DriveId}/items/{driveId.ItemId}")
                        { Headers = { { "Accept", "application/json" } } };

                using var response = await SendHttpRequestAsync(request, useKnowledgeApi, cancellationToken);

                // The response body is never read. Only the status code decides the result.
                return new GraphDeleteResult
                    { ResultCode = response.IsSuccessStatusCode ? GraphDeleteResultCode.Success : GetDeleteResultFromHttpStatusCode(response.StatusCode, logger) };
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error deleting file: {Message}",
                    ex.Message);
            }
            return new GraphDeleteResult { ResultCode = GraphDeleteResultCode.UnknownError };
        }

        /// <summary>
        /// Same AccessDenied-only fallback. The result records which route succeeded through
        /// WithDelegatedToken.
        /// </summary>
        public async Task<GraphFileInfoResult> GetFileInfoFromDriveIdAsync(string id, bool tryApplicationTokenOnFailure, CancellationToken cancellationToken)
        {
            var result = await GetFileInfoFromDriveIdInternalAsync(id, false, cancellationToken);

            if (!result.IsSuccess && result.ResultCode == GraphFileInfoResultCode.AccessDenied && tryApplicationTokenOnFailure)
                result = await GetFileInfoFromDriveIdInternalAsync(id, true, cancellationToken);

            return result;
        }

        private async Task<GraphFileInfoResult> GetFileInfoFromDriveIdInternalAsync(string id, bool useKnowledgeApi, CancellationToken cancellationToken)
        {
            var driveId = DriveIdentifier.Parse(id);

            Guard.IsNotNullOrEmpty(driveId?.DriveId);
            Guard.IsNotNullOrEmpty(driveId?.ItemId);

            try
            {
                using var request =
                    new HttpRequestMessage(HttpMethod.Get,
                        $"{(useKnowledgeApi ? "graph" : "v1.0")}/drives/{driveId.DriveId}/items/{driveId.ItemId}?select=id,name,createdDateTime,size")
                        { Headers = { { "Accept", "application/json" } } };

                using var response = await SendHttpRequestAsync(request, useKnowledgeApi, cancellationToken);
                if (response.IsSuccessStatusCode)
                {

                    // WithDelegatedToken is true only for the first, delegated attempt. A missing
                    // size becomes 0 and a missing name becomes an empty string.
                    var driveItem = await response.Content.ReadFromJsonAsync<DriveItem>();
                    return new GraphFileInfoResult
                    {
                        FileName = driveItem?.Name ?? string.Empty,
                        WithDelegatedToken = !useKnowledgeApi,
                        FileSize = driveItem?.Size ?? default,
                        ResultCode = GraphFileInfoResultCode.Success
                    };
                }
                return new GraphFileInfoResult { ResultCode = GetFileInfoResultFromHttpStatusCode(response.StatusCode, logger) };
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error getting file info: {Message}",
                    ex.Message);
            }
            return new GraphFileInfoResult { ResultCode = GraphFileInfoResultCode.UnknownError };
        }

        /// <summary>
        /// The application route creates the named client for each call and disposes it afterwards,
        /// while the delegated route uses the shared Graph HTTP provider. ResponseContentRead
        /// buffers the body, so callers can read the content after this returns.
        /// </summary>
        private async Task<HttpResponseMessage> SendHttpRequestAsync(HttpRequestMessage request, bool useKnowledgeApi, CancellationToken cancellationToken)
        {
            HttpResponseMessage? response = null;
            if (useKnowledgeApi)
            {
                using var httpClient = httpClientFactory.CreateClient("KNOWLEDGE_COLLECTIONS_REST_API");
                response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
            }
            else
            {
                response = await graphHttpProvider.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
            }

            return response;
        }

        /// <summary>
        /// Compares case-insensitively against literal codes and GraphErrorCode names, e.g.
        /// "nameAlreadyExists" maps to AlreadyExists. Anything unrecognized becomes UnknownError,
        /// and every call logs at error level.
        /// </summary>
        private static GraphUploadResultCode GetUploadResultFromGraphResultCode(string code, string message, ILogger logger)
        {
            logger.LogError("GetErrorResultCode: Error details: {Code} {Message}",
                code, message);
            if (code.Equals("BadRequest", StringComparison.OrdinalIgnoreCase) ||
                code.Equals(GraphErrorCode.InvalidRequest.ToString(), StringComparison.OrdinalIgnoreCase))
                return GraphUploadResultCode.BadRequest;
            if (code.Equals("InvalidAuthenticationToken", StringComparison.OrdinalIgnoreCase) ||
                code.Equals(GraphErrorCode.AuthenticationCancelled.ToString(), StringComparison.OrdinalIgnoreCase) ||
                code.Equals(GraphErrorCode.AuthenticationFailure.ToString(), StringComparison.OrdinalIgnoreCase) ||
                code.Equals(GraphErrorCode.AccessDenied.ToString(), StringComparison.OrdinalIgnoreCase))
                return GraphUploadResultCode.AccessDenied;
            if (code.Equals(GraphErrorCode.NameAlreadyExists.ToString(), StringComparison.OrdinalIgnoreCase))
                return GraphUploadResultCode.AlreadyExists;
            return GraphUploadResultCode.UnknownError;
        }

        /// <summary>
        /// A 404 is reported as BadRequest, and 401 and 403 both map to AccessDenied, which is the
        /// value the public delete method checks before falling back.
        /// </summary>
        private static GraphDeleteResultCode GetDeleteResultFromHttpStatusCode(HttpStatusCode code, ILogger logger)
        {
            logger.LogError("Error deleting file: {Code}",
                code);
            return code switch
            {
                HttpStatusCode.NotFound => GraphDeleteResultCode.BadRequest,
                HttpStatusCode.Forbidden => GraphDeleteResultCode.AccessDenied,
                HttpStatusCode.Unauthorized => GraphDeleteResultCode.AccessDenied,
                _ => GraphDeleteResultCode.UnknownError,
            };
        }

        /// <summary>
        /// Same mapping as for delete, with 409 added as Conflict, which the rename fallback does
        /// not retry.
        /// </summary>
        private static GraphUpdateResultCode GetUpdateResultFromHttpStatusCode(HttpStatusCode code, ILogger logger)
        {
            logger.LogError("Error updating file: {Code}",
                code);
            return code switch
            {
                HttpStatusCode.NotFound => GraphUpdateResultCode.BadRequest,
                HttpStatusCode.Forbidden => GraphUpdateResultCode.AccessDenied,
                HttpStatusCode.Unauthorized => GraphUpdateResultCode.AccessDenied,
                HttpStatusCode.Conflict => GraphUpdateResultCode.Conflict,
                _ => GraphUpdateResultCode.UnknownError,
            };
        }

        /// <summary>
        /// 401 and 403 give AccessDenied, which is what triggers the application retry in
        /// GetFileInfoFromDriveIdAsync.
        /// </summary>
        private static GraphFileInfoResultCode GetFileInfoResultFromHttpStatusCode(HttpStatusCode code, ILogger logger)
        {
            logger.LogError("Error getting file info: {Code}",
                code);
            return code switch
            {
                HttpStatusCode.NotFound => GraphFileInfoResultCode.BadRequest,
                HttpStatusCode.Forbidden => GraphFileInfoResultCode.AccessDenied,
                HttpStatusCode.Unauthorized => GraphFileInfoResultCode.AccessDenied,
                _ => GraphFileInfoResultCode.UnknownError,
            };
        }

        /// <summary>
        /// An empty nextPageRequestUrl starts a new search of the configured drive with the
        /// delegated client. Any other value resumes from a URL this method returned earlier. Each
        /// result's drive and item ids are serialized as a JSON DriveIdentifier string.
        /// </summary>
        public async Task<GraphDriveSearchResult> SearchFilesAsync(string searchTerm, int pageSize, string nextPageRequestUrl, CancellationToken cancellationToken)
        {
            IDriveSearchCollectionPage searchResult = null!;
            // Single quotes are doubled before the term is percent-escaped, e.g. "bob's" becomes
            // "bob''s" before escaping.
            if (string.IsNullOrEmpty(nextPageRequestUrl))
                searchResult = await _graphUserClient.Drives[settingsProvider.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId ?? string.Empty]
                                        .Search(Uri.EscapeDataString(searchTerm.Replace("'", "''")))
                                        .Request()
                                        .Top(pageSize)
                                        .Select("name,createdBy,lastModifiedDateTime,folder,id,parentReference")
                                        .GetAsync(cancellationToken);
            else
            {
                // An empty page object is used only to build a request from the saved URL. Its own
                // contents are never read.
                var searchPage = new DriveSearchCollectionPage();
                searchPage.InitializeNextPageRequest(_graphUserClient, nextPageRequestUrl);

                searchResult = await searchPage.NextPageRequest.GetAsync(cancellationToken);
            }
            // NextPageRequestUrl is empty when there is no further page, and passing that empty
            // value back starts a new search.
            return new GraphDriveSearchResult
            {
                NextPageRequestUrl = BuildNextPageRequestUrl(_graphUserClient, searchResult.NextPageRequest),
                Items = searchResult.Select(x => new GraphDriveSearchItem
                {
                    DriveId = JsonConvert.SerializeObject(
                        new DriveIdentifier
                        {
                            ItemId = x.Id,
                            DriveId = x.ParentReference!.DriveId!,
                        }),
                    Name = x.Name!,
                    IsFolder = x.Folder != null,
                    Author = x.CreatedBy?.User?.DisplayName ?? string.Empty,
                    ModifiedTime = x.LastModifiedDateTime!.Value.LocalDateTime
                }).ToList()
            };
        }

        /// <summary>
        /// Turns the SDK's next-page request into a URL string. In the browser it is rebuilt on the
        /// client's base host with "/graph" in front of the path. It returns an empty string when
        /// there is no next page or building the URL fails.
        /// </summary>
        private string BuildNextPageRequestUrl(GraphServiceClient graphClient, IDriveSearchRequest nextPageRequest)
        {
            var url = string.Empty;
            try
            {
                var nextPageRequestUri = nextPageRequest?.GetHttpRequestMessage()?.RequestUri;

                if (nextPageRequestUri != null)
                {
                    if (OperatingSystem.IsBrowser())
                    {
                        url = new Uri(new Uri(graphClient.BaseUrl), "/graph" + nextPageRequestUri.PathAndQuery).ToString();
                    }
                    else
                    {
                        url = nextPageRequestUri.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the URL stays empty, so SearchFilesAsync reports no next
                // page.
                logger.LogError(ex, "Exception in {MethodName}", nameof(BuildNextPageRequestUrl));
            }

            return url;
        }

        /// <summary>
        /// NOTE...Determine which GraphServiceClient to use based on precedence.
        ///   1) We are Authenticated in Microsoft and have valid assertion for Sites.Selected
        ///   2) We are Authenticated in Microsoft and user has assigned us enhanced Delegated Permissions Files.ReadWrite.All
        ///   3) Otherwise, use the application Token
        /// </summary>
        private GraphServiceClient Gsc =>
            !identityService.IsAuthorizedForScopes(IdentityType.Microsoft, ["Files.ReadWrite.All"]) && !identityService.IsAuthorizedForScopes(IdentityType.Microsoft, ["Sites.Selected"])
                ? _graphAppClient
                : _graphUserClient;
    }
}
