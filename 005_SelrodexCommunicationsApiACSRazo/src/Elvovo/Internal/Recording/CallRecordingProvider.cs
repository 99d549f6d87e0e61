/*
 * Calls the recording service over HTTP: a POST starts a recording for a server call, a GET looks
 * up the active recording, and PATCH requests pause, resume or stop one. Each request path is the
 * server call id, plus the recording id for operations, prefixed with the optional base path given
 * to the constructor. Bad arguments and caught exceptions are logged and become an empty string,
 * null or false instead of reaching the caller.
 */
using CommunityToolkit.Diagnostics;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording.Models;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording;

internal class CallRecordingProvider
{
    private readonly ILogger _logger = Static.Logging.LoggerFactory.CreateLogger<CallRecordingProvider>();
    private readonly HttpClient _httpClient = null!;
    /// <summary>
    /// Optional base path; when it is blank, request paths are only the ids, resolved against the
    /// HttpClient's base address.
    /// </summary>
    private readonly string _requestUri = null!;

    public CallRecordingProvider(HttpClient httpClient, string requestUri)
    {
        _httpClient = httpClient;
        _requestUri = requestUri;
    }

    public async Task<bool> PauseAsync(string serverCallId, string recordingId, CancellationToken cancellationToken = default)
    {
        var recordingOperationRequestBody = new RecordingOperationRequestBody() { RecordingOperation = RecordingOperation.Pause };

        var recordingOperationResponseBody = await RecordingOperationAsync(serverCallId, recordingId, recordingOperationRequestBody, cancellationToken);

        // True only when the response body's own Status is 2xx. A null body gives false, and so
        // does an exception, which leaves Status at 0.
        return recordingOperationResponseBody is not null and { Status: >= 200 and < 300 };
    }

    public async Task<bool> ResumeAsync(string serverCallId, string recordingId, CancellationToken cancellationToken = default)
    {
        var recordingOperationRequestBody = new RecordingOperationRequestBody() { RecordingOperation = RecordingOperation.Resume };

        var recordingOperationResponseBody = await RecordingOperationAsync(serverCallId, recordingId, recordingOperationRequestBody, cancellationToken);

        return recordingOperationResponseBody is not null and { Status: >= 200 and < 300 };
    }

    public async Task<string> StartAsync(string serverCallId, StartCallRecordingOptions startCallRecordingOptions, CancellationToken cancellationToken = default)
    {
        // A blank call id or invalid options skip the request and return an empty id.
        if (string.IsNullOrWhiteSpace(serverCallId) || !startCallRecordingOptions.IsValid)
        {
            _logger.LogError("Invalid arguments passed to StartAsync.");

            return string.Empty;
        }

        // Starts as an empty body so an exception still yields an empty id; a null JSON body is
        // caught by the null-conditional at the return.
        CreateRecordingResponseBody? createRecordingResponseBody = new();

        try
        {
            var createRecordingRequestBody = new CreateRecordingRequestBody
            {
                SharePointUploadOptions = new Models.SharePointUploadOptions
                {
                    DriveId = startCallRecordingOptions.SharePointUploadOptions.DriveId,
                    DriveItemFolderPath = startCallRecordingOptions.SharePointUploadOptions.DriveItemFolderPath
                }
            };

            var requestUri = serverCallId;

            if (!string.IsNullOrWhiteSpace(_requestUri))
            {
                // With base "recordings" and call id "abc", this posts to "recordings/abc".
                requestUri = $"{_requestUri}/{serverCallId}";
            }
            
            var response = await _httpClient.PostAsJsonAsync(requestUri, createRecordingRequestBody, cancellationToken);

            // A non-2xx status throws here and is caught below, so the caller gets an empty id.
            response.EnsureSuccessStatusCode();

            createRecordingResponseBody = await response.Content.ReadFromJsonAsync<CreateRecordingResponseBody>(cancellationToken);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Exception in StartAsync");
        }

        // An empty string means no recording id came back.
        return createRecordingResponseBody?.RecordingId ?? string.Empty;
    }

    public async Task<bool> StopAsync(string serverCallId, string recordingId, CancellationToken cancellationToken = default)
    {
        var recordingOperationRequestBody = new RecordingOperationRequestBody() { RecordingOperation = RecordingOperation.Stop };

        var recordingOperationResponseBody = await RecordingOperationAsync(serverCallId, recordingId, recordingOperationRequestBody, cancellationToken);

        return recordingOperationResponseBody is not null and { Status: >= 200 and < 300 };
    }

    /// <summary>
    /// Returns null on a blank call id, on any failure, or when the body is JSON null; the retry
    /// loop in CallRecordingNotificationsTemporaryFix treats null as a reason to try again.
    /// </summary>
    public async Task<RecordingInfoResponseBody?> GetActiveRecordingIdAsync(string serverCallId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(serverCallId))
        {
            _logger.LogError("Invalid arguments passed to GetActiveRecordingIdAsync.");

            return null;
        }

        RecordingInfoResponseBody? recordingInfoResponseBody = null;

        try
        {
            var requestUri = serverCallId;

            if (!string.IsNullOrWhiteSpace(_requestUri))
            {
                requestUri = $"{_requestUri}/{serverCallId}";
            }

            var response = await _httpClient.GetAsync(requestUri, cancellationToken);

            // A non-success status throws here and is logged below, which gives null.
            response.EnsureSuccessStatusCode();

            recordingInfoResponseBody = await response.Content.ReadFromJsonAsync<RecordingInfoResponseBody>(cancellationToken);
        }
        catch (Exception exception)
        {
            // Cancellation also ends up here, because OperationCanceledException is an Exception,
            // and it also gives null.
            _logger.LogError(exception, "Exception in GetActiveRecordingIdAsync");
        }

        return recordingInfoResponseBody;
    }

    private async Task<RecordingOperationResponseBody?> RecordingOperationAsync(string serverCallId, string recordingId, RecordingOperationRequestBody recordingOperationRequestBody, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(serverCallId) || string.IsNullOrWhiteSpace(recordingId))
        {
            _logger.LogError("Invalid arguments passed to RecordingOperationAsync.");

            return null;
        }

        // The default body has Status 0, which PauseAsync, ResumeAsync and StopAsync read as
        // failure when the request throws.
        var recordingOperationResponseBody = new RecordingOperationResponseBody();

        try
        {
            // Operations address one recording: with base "recordings", call "abc" and recording
            // "r1", the path is "recordings/abc/r1".
            var requestUri = $"{serverCallId}/{recordingId}";

            if (!string.IsNullOrWhiteSpace(_requestUri))
            {
                requestUri = $"{_requestUri}/{requestUri}";
            }

            var response = await _httpClient.PatchAsJsonAsync(requestUri, recordingOperationRequestBody, cancellationToken);

            response.EnsureSuccessStatusCode();

            // This is null when the response body is JSON null, which the callers also read as
            // failure.
            recordingOperationResponseBody = await response.Content.ReadFromJsonAsync<RecordingOperationResponseBody>(cancellationToken);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Exception in RecordingOperationAsync");
        }

        return recordingOperationResponseBody;
    }
}
