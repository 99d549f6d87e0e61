/*
 * Wraps a REST API for call transcripts stored under knowledge collections. Each public method
 * builds a relative path from a collection id and a call id, sends it through one named
 * HttpClient, and maps the JSON reply into a CallTranscript, CallTranscriptStatus or
 * CallTranscriptSummary. SetBearerToken writes the token into that client's default headers, so it
 * affects every later request made by this instance. For the exception types each method catches,
 * it logs the failure and returns null instead of throwing: errors are logged at error level and
 * canceled tasks at debug level. Downloaded captions are sorted by time and merged into one entry
 * per run of consecutive lines from the same speaker.
 */
using Selrodex.UnifiedClient.Services.Models.CallTranscript;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;

namespace Selrodex.UnifiedClient.Services
{

    public class CallTranscriptProvider : ICallTranscriptProvider
    {
        private const string callsEndpoint = "KnowledgeCollections/{0}/calls/{1}";
        /// <summary>
        /// In these templates, {0} is the knowledge collection id and {1} is the call id. The paths
        /// are relative, so they resolve against the named client's base address. Without a base
        /// address, SendAsync throws InvalidOperationException, which the request methods catch and
        /// log.
        /// </summary>
        private const string transcriptEndpoint = "KnowledgeCollections/{0}/calls/{1}/transcript";
        private const string transcriptStatusEndpoint = "KnowledgeCollections/{0}/calls/{1}/transcript/status";
        private const string summaryEndpoint = "KnowledgeCollections/{0}/calls/{1}/transcript/summary";
        private const string summaryStatusEndpoint = "KnowledgeCollections/{0}/calls/{1}/transcript/summary/status";
        private readonly HttpClient _callTranscriptHttpClient;
        private readonly ILogger<CallTranscriptProvider> _logger;

        public CallTranscriptProvider(IHttpClientFactory httpClientFactory, ILogger<CallTranscriptProvider> logger)
        {
            // The client is created once per provider instance, so headers set on it later are
            // shared by all of this instance's requests.
            _callTranscriptHttpClient = httpClientFactory.CreateClient("KNOWLEDGE_COLLECTIONS_REST_API");
            _logger = logger;
        }

        public void SetBearerToken(string bearerToken)
        {
            // Replaces any earlier Authorization value on the shared client.
            _callTranscriptHttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
        }

        public async Task<CallTranscript?> DownloadTranscriptAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken)
        {
            CallTranscript? callTranscript = null;
            // string.Format inserts both ids as given, with no escaping.
            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Get, string.Format(transcriptEndpoint, knowledgeCollectionId, callId));
            try
            {
                HttpResponseMessage? httpResponse = await _callTranscriptHttpClient.SendAsync(httpRequest, cancellationToken);
                // If cancellation was requested after the response arrived, the body is not read
                // and null is returned without an exception.
                if (httpResponse != null && !cancellationToken.IsCancellationRequested)
                {
                    // A non-success status throws HttpRequestException, which is caught below, so
                    // a 404 or 500 yields null.
                    httpResponse.EnsureSuccessStatusCode();
                    TranscriptDownloadResponseBody? responseBody = await httpResponse.Content.ReadFromJsonAsync<TranscriptDownloadResponseBody>(cancellationToken);
                    if (responseBody != null)
                    {
                        // GenerateCallTranscript gives default(CallTranscript) when the blob holds
                        // no caption items, and that value is returned unchanged.
                        callTranscript = GenerateCallTranscript(responseBody.Transcript, responseBody.LastModified);
                    }
                }
            }
            catch (Exception exc) when (exc is HttpRequestException || exc is InvalidOperationException || exc is System.Text.Json.JsonException)
            {
                // Reached for transport failures, non-success status codes, a relative URI with no
                // base address, and malformed JSON; callTranscript stays null.
                _logger.LogError(exc, $"Exception in {nameof(DownloadTranscriptAsync)}");
            }
            catch (TaskCanceledException tce)
            {
                // HttpClient also reports a timeout as TaskCanceledException, so a timed-out
                // request is logged here at debug level as well.
                _logger.LogDebug(tce, $"Canceled task in {nameof(DownloadTranscriptAsync)}");
            }
            return callTranscript;
        }

        public async Task<CallTranscriptStatus?> GetTranscriptStatusAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken)
        {
            CallTranscriptStatus? transcriptStatus = null;
            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Get, string.Format(transcriptStatusEndpoint, knowledgeCollectionId, callId));
            try
            {
                HttpResponseMessage? httpResponse = await _callTranscriptHttpClient.SendAsync(httpRequest, cancellationToken);
                if (httpResponse != null && !cancellationToken.IsCancellationRequested)
                {
                    httpResponse.EnsureSuccessStatusCode();
                    TranscriptStatusResponseBody? responseBody = await httpResponse.Content.ReadFromJsonAsync<TranscriptStatusResponseBody>(cancellationToken);
                    if (responseBody != null)
                    {
                        // CallId is taken from the argument, not from the response body.
                        transcriptStatus = new CallTranscriptStatus { CallId = callId, Exists = responseBody.Exists, LastModified = responseBody.LastModified };
                    }
                }
            }
            catch (Exception exc) when (exc is HttpRequestException || exc is InvalidOperationException || exc is System.Text.Json.JsonException)
            {
                _logger.LogError(exc, $"Exception in {nameof(GetTranscriptStatusAsync)}");
            }
            catch (TaskCanceledException tce)
            {
                _logger.LogDebug(tce, $"Canceled task in {nameof(GetTranscriptStatusAsync)}");
            }
            return transcriptStatus;
        }

        public async Task<CallTranscriptSummary?> GetTranscriptSummaryAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken)
        {
            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Get, string.Format(summaryEndpoint, knowledgeCollectionId, callId));
            // The GET shares its send, parse and error handling with the PUT in
            // UpdateTranscriptSummaryAsync.
            return await SendAndParseCallTranscriptSummary(callId, httpRequest, cancellationToken);
        }

        public async Task<CallTranscriptStatus?> GetTranscriptSummaryStatusAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken)
        {
            CallTranscriptStatus? transcriptSummaryStatus = null;
            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Get, string.Format(summaryStatusEndpoint, knowledgeCollectionId, callId));
            try
            {
                HttpResponseMessage? httpResponse = await _callTranscriptHttpClient.SendAsync(httpRequest, cancellationToken);
                if (httpResponse != null && !cancellationToken.IsCancellationRequested)
                {
                    httpResponse.EnsureSuccessStatusCode();
                    TranscriptStatusResponseBody? responseBody = await httpResponse.Content.ReadFromJsonAsync<TranscriptStatusResponseBody>(cancellationToken);
                    if (responseBody != null)
                    {
                        // The summary status is reported with the same CallTranscriptStatus type
                        // as the transcript status.
                        transcriptSummaryStatus = new CallTranscriptStatus { CallId = callId, Exists = responseBody.Exists, LastModified = responseBody.LastModified };
                    }
                }
            }
            catch (Exception exc) when (exc is HttpRequestException || exc is InvalidOperationException || exc is System.Text.Json.JsonException)
            {
                _logger.LogError(exc, $"Exception in {nameof(GetTranscriptSummaryStatusAsync)}");
            }
            catch (TaskCanceledException tce)
            {
                _logger.LogDebug(tce, $"Canceled task in {nameof(GetTranscriptSummaryStatusAsync)}");
            }
            return transcriptSummaryStatus;
        }

        public async Task<CallTranscriptSummary?> UpdateTranscriptSummaryAsync(string knowledgeCollectionId, string callId, string[] updatedSummary, CancellationToken cancellationToken)
        {
            // The lines are serialized as a JSON array of strings; for example, two lines become
            // ["first","second"].
            StringContent httpContent = new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(updatedSummary),
                        Encoding.UTF8,
                        "application/json");//CONTENT-TYPE header

            // The PUT targets the same path as the summary GET, and the reply is parsed as a
            // summary, so the caller receives the summary as the service returns it.
            HttpRequestMessage httpRequest = new HttpRequestMessage
            {
                Method = HttpMethod.Put,
                RequestUri = new Uri(string.Format(summaryEndpoint, knowledgeCollectionId, callId), UriKind.Relative),
                Content = httpContent
            };

            return await SendAndParseCallTranscriptSummary(callId, httpRequest, cancellationToken);
        }

        /// <summary>
        /// Builds the caption list in two steps: it orders items by Timestamp, then groups adjacent
        /// items by SpeakerId. For example, items A(t1), A(t2), B(t3), A(t4) produce three
        /// captions: A at t1 with two lines, B at t3, and A at t4. A speaker who talks again later
        /// therefore starts a new caption rather than rejoining an earlier one.
        /// </summary>
        private static CallTranscript GenerateCallTranscript(TranscriptBlob transcriptBlob, DateTimeOffset lastModified)
        {
            if (transcriptBlob.Transcript.Any())
            {
                // Sorting a copy leaves the deserialized array untouched. List.Sort is not stable,
                // so items with equal timestamps may come out in either order.
                List<CaptionItem> sortedTranscript = new List<CaptionItem>(transcriptBlob.Transcript);
                sortedTranscript.Sort((x, y) => DateTime.Compare(x.Timestamp, y.Timestamp));

                List<CallTranscriptCaption> callTranscriptCaptions = new List<CallTranscriptCaption>();
                // Seeding with the first item means the first loop pass sees the same speaker and
                // only adds that item's text to the statements.
                CaptionItem currentSpeakerStart = sortedTranscript[0];
                List<string> currentSpeakerStatements = new List<string>();
                foreach (CaptionItem captionItem in sortedTranscript)
                {
                    // A change of SpeakerId closes the current run; the new item starts the next
                    // run and supplies its first statement.
                    if (currentSpeakerStart.SpeakerId != captionItem.SpeakerId)
                    {
                        // Each caption takes its timestamp and speaker name from the first item of
                        // its run.
                        callTranscriptCaptions.Add(new CallTranscriptCaption(
                            currentSpeakerStart.Timestamp,
                            currentSpeakerStart.SpeakerName,
                            currentSpeakerStart.SpeakerId,
                            currentSpeakerStatements));
                        currentSpeakerStart = captionItem;
                        currentSpeakerStatements = new List<string>
                            {
                                captionItem.SpokenText
                            };
                    }
                    else
                    {
                        currentSpeakerStatements.Add(captionItem.SpokenText);
                    }
                }
                // The last run is never closed inside the loop, because no speaker change follows
                // it, so it is added here.
                callTranscriptCaptions.Add(new CallTranscriptCaption(
                    currentSpeakerStart.Timestamp,
                    currentSpeakerStart.SpeakerName,
                    currentSpeakerStart.SpeakerId,
                    currentSpeakerStatements));

                // lastModified comes from the response envelope, not from the blob.
                return new CallTranscript(transcriptBlob.CallId, callTranscriptCaptions, lastModified);
            }
            return default;
        }

        private async Task<CallTranscriptSummary?> SendAndParseCallTranscriptSummary(string callId, HttpRequestMessage httpRequest, CancellationToken cancellationToken)
        {
            CallTranscriptSummary? transcriptSummary = null;
            try
            {
                HttpResponseMessage? httpResponse = await _callTranscriptHttpClient.SendAsync(httpRequest, cancellationToken);
                if (httpResponse != null && !cancellationToken.IsCancellationRequested)
                {
                    httpResponse.EnsureSuccessStatusCode();
                    TranscriptSummaryResponseBody? responseBody = await httpResponse.Content.ReadFromJsonAsync<TranscriptSummaryResponseBody>(cancellationToken);
                    if (responseBody != null)
                    {
                        // The summary lines are copied into a new list, so later changes to it do
                        // not touch the parsed body.
                        transcriptSummary = new CallTranscriptSummary { CallId = callId, LastModified = responseBody.LastModified, Summary = new List<string>(responseBody.Summary) };
                    }
                }
            }
            catch (Exception exc) when (exc is HttpRequestException || exc is InvalidOperationException || exc is System.Text.Json.JsonException)
            {
                _logger.LogError(exc, $"Exception in {nameof(SendAndParseCallTranscriptSummary)}");
            }
            catch (TaskCanceledException tce)
            {
                _logger.LogDebug(tce, $"Canceled task in {nameof(SendAndParseCallTranscriptSummary)}");
            }
            return transcriptSummary;
        }

        /// <summary>
        /// The object returned by RAPI when transcribing the call.
        /// </summary>
        private sealed class TranscriptDownloadResponseBody
        {
            /// <summary>
            /// This is a struct, so if the JSON has no transcript field the property holds a
            /// default blob whose fields are all unset.
            /// </summary>
            public TranscriptBlob Transcript { get; set; }

            /// <summary>
            /// Stays at MinValue when the response omits the field.
            /// </summary>
            public DateTimeOffset LastModified { get; set; } = DateTimeOffset.MinValue;
        }

        /// <summary>
        /// The object returned by RAPI when getting the status(exists/doesn't exist) of a call transcript.
        /// </summary>
        private sealed class TranscriptStatusResponseBody
        {
            /// <summary>
            /// Defaults to false when the response omits the field.
            /// </summary>
            public bool Exists { get; set; } = false;

            public DateTimeOffset LastModified { get; set; } = DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Represents the object that we generate upon a finished Transcription job.
        /// </summary>
        private readonly record struct TranscriptBlob(string CallId, string[] TenantIds, CaptionItem[] Transcript);

        /// <summary>
        /// Timestamp is compared with DateTime.Compare, which compares ticks only and ignores
        /// DateTimeKind.
        /// </summary>
        private readonly record struct CaptionItem(string SpeakerId, string SpeakerName, string SpokenLanguage, string SpokenText, DateTime Timestamp);

        private sealed class TranscriptSummaryResponseBody
        {
            public DateTimeOffset LastModified { get; set; } = DateTimeOffset.MinValue;

            /// <summary>
            /// The empty default means the copy made in SendAndParseCallTranscriptSummary still has
            /// an array to copy when the response omits the field.
            /// </summary>
            public string[] Summary { get; set; } = Array.Empty<string>();
        }
    }
}
