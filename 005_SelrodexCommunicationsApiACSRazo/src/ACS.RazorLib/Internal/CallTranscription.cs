/*
 * Forwards a call's final closed captions to an HTTP endpoint as JSON. Enabling registers a
 * subscriber token with the call's captions source and attaches an event handler. Each final
 * caption event then becomes a one-item request body, carrying the server call id and tenant id,
 * which is POSTed through the supplied client. Disabling, whether explicit or on async disposal,
 * unregisters the token and detaches the handler. The server call id is fetched on the first
 * caption event and cached for later ones.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions.Models;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

using Microsoft.Extensions.Logging;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    /// <summary>
    /// The Default Implementation of <see cref="ICallTranscription"/>
    ///
    /// To Enable Transcription <see cref="ICallTranscription.EnableAsync(HttpClient,string?)"/>
    /// To Disable Transcription <see cref="ICallTranscription.DisableAsync"/>
    ///
    /// See <see href="https://learn.microsoft.com/en-us/azure/communication-services/how-tos/call-automation-sdk/closed-captions">Closed Captions concepts</see>
    /// </summary>
    internal class CallTranscription : ICallTranscription, IAsyncDisposable
    {
        /// <summary>
        /// An Unique identifier used to subscribe to captions in our models
        /// </summary>
        private const string CallTranscriptionToken = "call-transcription";

        private readonly ILogger _logger;
        private readonly ICall _call;

        /// <summary>
        /// Set by EnableAsync and not cleared on disable; the handler reads it for every post.
        /// </summary>
        private HttpClient? _httpClient;
        /// <summary>
        /// Guards DisposeAsyncCore so that a second disposal does not try to unregister again.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Please use <see cref="Calls"/> to create instances of this class
        /// </summary>
        /// <param name="call"></param>
        /// <param name="tenantId"></param>
        public CallTranscription(ICall call, string tenantId)
        {
            // Uses the shared static factory, since instances are built with only a call and a
            // tenant id.
            _logger = Static.Logging.LoggerFactory.CreateLogger<CallTranscription>();
            _call = call;
            TenantId = tenantId;
        }

        /// <inheritdoc/>
        public bool IsEnabled { get; private set; }

        /// <inheritdoc/>
        public string TenantId { get; }

        /// <inheritdoc/>
        public string ServerCallId { get; private set; } = string.Empty;

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);

            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                // Does work only while enabled, so disposing an instance that was never enabled
                // makes no call to the captions source.
                await DisableInternalAsync();

                _disposed = true;
            }
        }

        // It's overkill but conforms to Microsoft's naming pattern
        ///<inheritdoc/>
        public async Task<bool> EnableAsync(HttpClient httpClient, string? spokenLanguage = null)
        {
            bool result = false;

            if (!IsEnabled)
            {
                // Stored before registering, so a failed registration still leaves the client in
                // place, though no handler is attached.
                _httpClient = httpClient;

                // The returned flag decides whether the instance becomes enabled. False leaves
                // IsEnabled false with no handler attached, so EnableAsync can be called again.
                result = await _call.ClosedCaptions.RegisterSubscriberAsync(CallTranscriptionToken, spokenLanguage);

                if (result)
                {
                    IsEnabled = true;

                    // Keep this event handler internal, else components might invoke this method twice causing the call count to be bumped twice
                    _call.ClosedCaptions.CaptionsReceived += ClosedCaptions_CaptionsReceived;
                }
            }
            else
            {
                _logger?.LogWarning("Call transcription is already enabled.");
            }

            // False both when registration fails and when transcription was already enabled.
            return result;
        }

        // It's overkill but conforms to Microsoft's naming pattern
        ///<inheritdoc/>
        public async Task DisableAsync()
        {
            if (IsEnabled)
            {
                await DisableInternalAsync();
            }
            else
            {
                _logger?.LogWarning("Call transcription is already disabled.");
            }
        }

        /// <summary>
        /// Shared by DisableAsync and disposal; it unregisters the token before detaching the
        /// handler and clearing the flag.
        /// </summary>
        private async Task DisableInternalAsync()
        {
            if (IsEnabled)
            {
                await _call.ClosedCaptions.UnregisterSubscriberAsync(CallTranscriptionToken);

                _call.ClosedCaptions.CaptionsReceived -= ClosedCaptions_CaptionsReceived;
                IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns early without posting when the server call id or tenant id is missing. The id
        /// lookup is retried on each later event until it yields a value.
        /// </summary>
        private async void ClosedCaptions_CaptionsReceived(object? sender, CaptionsReceivedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ServerCallId))
            {
                // A null result becomes empty, so the next check and later events treat the id as
                // not yet known.
                ServerCallId = await _call.GetServerCallIdAsync() ?? string.Empty;

                if (string.IsNullOrWhiteSpace(ServerCallId))
                {
                    _logger.LogError("GetServerCallIdAsync returned null.");

                    return;
                }

            }

            if (string.IsNullOrWhiteSpace(TenantId))
            {
                _logger.LogError("Tenant Id not set.");

                return;
            }

            // Partial results are ignored; a caption is posted only when the result is Final,
            // transcription is enabled and a client is set.
            if (IsEnabled && _httpClient != null && e.ResultType == CaptionResultType.Final)
            {
                // Prefers the caption in the configured spoken language; otherwise it takes the
                // first caption present. For example, when the languages do not match, whichever
                // caption exists is still posted.
                Caption? caption = e.GetCaptionForLanguage(_call.ClosedCaptions.SpokenLanguage) ?? e.Captions.Values.FirstOrDefault();

                if (caption.HasValue &&
                    caption.Value.IsValid)
                {
                    try
                    {
                        CaptionEventHttpRequestBody body = new CaptionEventHttpRequestBody
                        {
                            CallId = ServerCallId,
                            TenantId = TenantId,
                            Captions = new CaptionItem[]
                            {
                                new CaptionItem
                                {
                                    SpeakerId = e.Identifier.Id,
                                    SpeakerName = e.DisplayName,
                                    SpokenLanguage= caption.Value.Language,
                                    SpokenText = caption.Value.Text,
                                    Timestamp = e.Timestamp
                                }
                            }
                        };

                        // The body is serialized with default System.Text.Json options. Posting to
                        // an empty relative URI sends it to the client's BaseAddress.
                        var content = new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json");

                        (await _httpClient.PostAsync(string.Empty, content))?.EnsureSuccessStatusCode();
                    }
                    catch (Exception ex)
                    {
                        // HTTP failures, including non-success status codes thrown by
                        // EnsureSuccessStatusCode, are logged and not rethrown, so one failed post
                        // does not stop later captions.
                        _logger.LogError(ex, "Exception in ClosedCaptions_CaptionsReceived");
                    }
                }
            }
        }
    }
}
