/*
 * Wraps a chat and suggestion web API behind the provider interfaces, sending every call through
 * the named HttpClient "IDA_API" with relative paths, so that client needs a BaseAddress or each
 * send throws. Each method builds a request, serializes any body with the shared camelCase
 * options, sends it, re-checks the token, calls EnsureSuccessStatusCode and deserializes the JSON
 * reply. Cancellation ends as null, false or an empty list instead of an exception. HTTP errors
 * are logged and mapped the same way, except a 404 from SendChatMessageAsync, which is rethrown,
 * and any error in GetAllChatsAsync, which is not caught.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

using Microsoft.Extensions.Logging;

using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.Utility.Models;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.Services
{
    public class IdaChatWebProvider : IIdaChatProvider, IIdaSuggestionProvider, IDisposable
    {
        private const string idaChatSessionEndpoint = "api/chatSession";
        private const string idaChatEndpoint = "api/chat";
        private const string idaSuggestionEndpoint = "api/suggestion";
        private const string idaGetAllChatsSessionEndpoint = "api/chatSession/getAllChats";

        // api/chatSession/getChatMessages/{chatId}?startIdx=0&count=100
        private const string idaGetChatMessagesEndpoint = "api/chatSession/getChatMessages";

        private const string idaCreateChatSessionEndpoint = "api/chatSession/create";

        // api/chatSession/delete/{chatId}
        private const string idaDeleteChatSessionEndpoint = "api/chatSession/delete/";

        /// <summary>
        /// Dispose(bool) only sets this flag; it does not dispose _httpClient, and no method here
        /// reads it.
        /// </summary>
        private bool _disposed = false;
        private readonly HttpClient _httpClient;
        private readonly ILogger<IdaChatWebProvider> _logger;
        private readonly ISettingsProvider _settingsProvider;
        private readonly JsonSerializerOptions _serializerOptions;

        public IdaChatWebProvider(IHttpClientFactory httpClientFactory, ILogger<IdaChatWebProvider> logger, ISettingsProvider settingsProvider)
        {
            _httpClient = httpClientFactory.CreateClient("IDA_API");
            _logger = logger;
            _settingsProvider = settingsProvider;
            // These options only shape request bodies (camelCase names, indented output); replies
            // read with ReadFromJsonAsync without options use that method's own web defaults
            // instead.
            _serializerOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true };
        }

        ~IdaChatWebProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent: a second call, or the finalizer after Dispose, returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        /// <summary>
        /// Returns true only when the delete finished, the token was still live afterwards and the
        /// status was 2xx.
        /// </summary>
        public async Task<bool> ClearChatMessagesAsync(string chatThreadId, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, idaDeleteChatSessionEndpoint + chatThreadId);

            try
            {
                var result = await _httpClient.SendAsync(request, cancellationToken);
                // If the token fired after the response arrived, the status is never checked and
                // the method falls through to false.
                if (!cancellationToken.IsCancellationRequested)
                {
                    // A non-2xx status throws HttpRequestException here, which the last catch logs
                    // before returning false.
                    result.EnsureSuccessStatusCode();
                    return true;
                }
            }
            catch (TaskCanceledException)
            {
                // TaskCanceledException, also raised on HttpClient timeouts, derives from
                // OperationCanceledException; both catches give the same result.
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (WebException ex) when (cancellationToken.IsCancellationRequested)
            {
                // The filter catches a WebException only when cancellation was requested; any
                // other WebException reaches the caller.
                _logger.LogDebug("WebException occurred when canceled: {Message}", ex.Message);
                return false;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HttpRequestException occurred: {Message}", ex.Message);
            }

            return false;
        }

        public async Task<IdaChatThread?> CreateChatThreadAsync(string topic, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, idaCreateChatSessionEndpoint);
            // The new thread's title comes from the caller and its first message from the
            // localized greeting resource.
            var chatThread = new IdaChatThreadDto
            {
                Title = topic,
                InitialMessage = Strings.IdaGreetingMessage
            };
            request.Content = new StringContent(JsonSerializer.Serialize(chatThread, _serializerOptions), Encoding.UTF8, "application/json");
            // Replaces the "application/json; charset=utf-8" header StringContent sets with a bare
            // "application/json", dropping the charset parameter.
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            IdaAskResult? result = null;
            try
            {
                var response = await _httpClient.SendAsync(request, cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    response.EnsureSuccessStatusCode();
                    result = await response.Content.ReadFromJsonAsync<IdaAskResult>(cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (WebException ex) when (cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("WebException occurred when canceled: {Message}", ex.Message);
                return null;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HttpRequestException occurred: {Message}", ex.Message);
            }

            // Null when the send was cancelled, failed with an HTTP error, or the body was
            // deserialized as null; otherwise the server's CreatedOn becomes LastActivityUtc and
            // Title becomes Topic.
            return result is null
                ? null
                : new IdaChatThread()
                {
                    Id = result.Id,
                    LastActivityUtc = result.CreatedOn,
                    Topic = result.Title
                };
        }

        public async Task<IdaAskResult?> SendChatMessageAsync(string message, string userName, string? chatId, IdaRequestSettings requestSettings, CancellationToken cancellationToken)
        {
            // Sent as name/value pairs; chatId may be null and is passed through, and the boolean
            // becomes "True" or "False" via ToString.
            List<SerializableKeyValuePair> variables =
            [
                new("userName", userName),
                new("chatId", chatId),
                new("advancedCitation", requestSettings.UseAdvancedCitation.ToString()),
                new("rerankerTokenLimit", _settingsProvider.IdaApiSettings.CrossEncodingRerankerTokenLimit.ToString()),
            ];

            var ask = new IdaAsk()
            {
                Input = message,
                Variables = variables
            };

            var request = new HttpRequestMessage(HttpMethod.Post, idaChatEndpoint);
            request.Content = new StringContent(JsonSerializer.Serialize(ask, _serializerOptions), Encoding.UTF8, "application/json");
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // Stays null when the token fires after the send, so the caller gets null without an
            // exception.
            IdaAskResult? result = null;
            try
            {
                var response = await _httpClient.SendAsync(request, cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    response.EnsureSuccessStatusCode();
                    result = await response.Content.ReadFromJsonAsync<IdaAskResult>(cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (WebException ex) when (cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("WebException occurred when canceled: {Message}", ex.Message);
                return null;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HttpRequestException occurred: {Message}", ex.Message);

                // Only a 404 is rethrown; other statuses and network failures fall through and
                // return null.
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // The chat session was not saved, so throw the exception so the caller can create a new chat.
                    throw;
                }
            }

            return result;
        }

        public async Task<IList<IdaChatThread>> GetAllChatsAsync(CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, idaGetAllChatsSessionEndpoint);

            // Starts empty so a cancellation noticed after the send yields an empty list.
            IList<IdaAskResult> results = new List<IdaAskResult>();
            try
            {
                var response = await _httpClient.SendAsync(request, cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    response.EnsureSuccessStatusCode();
                    results = await response.Content.ReadFromJsonAsync<IList<IdaAskResult>>(cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
                return new List<IdaChatThread>();
            }
            catch (OperationCanceledException)
            {
                return new List<IdaChatThread>();
            }
            catch (WebException ex) when (cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("WebException occurred when canceled: {Message}", ex.Message);
                return new List<IdaChatThread>();
            }

            // Null entries become threads with an empty Id and Topic and a LastActivityUtc of
            // DateTime.MinValue.
            return results
                .Select(x => new IdaChatThread()
                {
                    Id = x?.Id ?? string.Empty,
                    LastActivityUtc = x?.CreatedOn ?? DateTime.MinValue,
                    Topic = x?.Title ?? string.Empty
                })
                .ToList();
        }

        public async Task<IList<IdaChatMessageDto>> GetChatMessages(string chatId, CancellationToken cancellationToken)
        {
            // Always asks for the first 100 messages, e.g. chatId "42" gives
            // "api/chatSession/getChatMessages/42?startIdx=0&count=100"; later messages are never
            // fetched.
            var request = new HttpRequestMessage(HttpMethod.Get, idaGetChatMessagesEndpoint + $"/{chatId}?startIdx=0&count=100");
          
            try
            {
                var response = await _httpClient.SendAsync(request, cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    response.EnsureSuccessStatusCode();
                    // Returns the deserialized list directly rather than through a local like the
                    // other methods.
                    return await response.Content.ReadFromJsonAsync<IList<IdaChatMessageDto>>(cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
                return new List<IdaChatMessageDto>();
            }
            catch (OperationCanceledException)
            {
                return new List<IdaChatMessageDto>();
            }
            catch (WebException ex) when (cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("WebException occurred when canceled: {Message}", ex.Message);
                return new List<IdaChatMessageDto>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HttpRequestException occurred: {Message}", ex.Message);
            }

            // Reached after a logged HTTP error or when the token fired after the send; both give
            // an empty list.
            return new List<IdaChatMessageDto>();
        }

        /// <summary>
        /// Works like SendChatMessageAsync but posts the whole chat history instead of one input,
        /// sends no chatId variable and does not rethrow on 404.
        /// </summary>
        public async Task<IdaAskResult?> GetSuggestionAsync(
            string userName,
            IList<IdaChatMessageDto> chatHistory,
            IdaRequestSettings requestSettings,
            CancellationToken cancellationToken)
        {
            List<SerializableKeyValuePair> variables =
            [
                new("userName", userName),
                new("advancedCitation", requestSettings.UseAdvancedCitation.ToString()),
                new("rerankerTokenLimit", _settingsProvider.IdaApiSettings.CrossEncodingRerankerTokenLimit.ToString()),
            ];
            // ChatHistory is serialized with the same camelCase options as the variables.
            var ask = new IdaSuggestionAsk()
            {
                ChatHistory = chatHistory,
                Variables = variables
            };

            var request = new HttpRequestMessage(HttpMethod.Post, idaSuggestionEndpoint);
            request.Content = new StringContent(JsonSerializer.Serialize(ask, _serializerOptions), Encoding.UTF8, "application/json");
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            IdaAskResult? result = null;
            try
            {
                var response = await _httpClient.SendAsync(request, cancellationToken);
                if (!cancellationToken.IsCancellationRequested)
                {
                    response.EnsureSuccessStatusCode();
                    result = await response.Content.ReadFromJsonAsync<IdaAskResult>(cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (WebException ex) when (cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("WebException occurred when canceled: {Message}", ex.Message);
                return null;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HttpRequestException occurred: {Message}", ex.Message);
            }

            // Null on cancellation, on any logged HTTP error, or when the reply body deserializes
            // to null.
            return result;
        }
    }
}
