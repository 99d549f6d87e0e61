/*
 * Obtains a communication-service access token and user id from a backend over a named HttpClient,
 * driven by login messages from the messenger. On login it posts to the create-or-get endpoint,
 * stores the returned endpoint, chat API version, token and id, and broadcasts a token-available
 * message with the user's display name. On logout it cancels pending requests, clears the token
 * and broadcasts a revocation. One shared CancellationTokenSource ties requests to the session,
 * and startup replaces it once it has been cancelled. Request failures are written to the console
 * and come back as an empty string or list rather than as exceptions.
 */
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Token;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace Selrodex.UnifiedClient.Services;

public class AcsAccessTokenService : ServiceBase, IAcsAccessTokenService, IDisposable
{
    // Endpoints
    private const string accessTokenEndpoint = "api/accesstoken";
    /// <summary>
    /// Used only by RefreshAcsAccessToken; the login path uses the create-or-get endpoint instead.
    /// </summary>
    private const string refreshAcsTokenEndpoint = "api/accesstoken/refreshacstoken";
    private const string createOrGetAcsUserEndpoint = "api/accesstoken/createorgetacsuser";
    private const string getAcsUserIdsEndpoint = "api/accesstoken/getacsuserids";

    private readonly HttpClient _client;
    private readonly JsonSerializerOptions _serializerOptions;
    private CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// Cached token of cancellationTokenSource; it must be replaced together with the source, as
    /// StartUpAsync does, or requests would keep observing the old one.
    /// </summary>
    private CancellationToken cancellationToken;

    public Uri AcsEndpoint { get; set; }

    public AcsTokenServiceState State { get; internal set; }

    public string AcsToken { get; internal set; } = string.Empty;

    public string AcsUserId { get; internal set; } = string.Empty;

    public string ChatApiVersion { get; set; } = string.Empty;

    public AcsAccessTokenService(IBaseServices baseServices, IHttpClientFactory httpClientFactory) : base(baseServices)
    {
        // The endpoint constants are relative paths, so they resolve against the base address of
        // the client created under this name.
        _client = httpClientFactory.CreateClient("ACS_API");
        // Camel case lets JSON fields such as "token" bind to TokenModel properties; only
        // AcsUserAndTokenRequest uses these options.
        _serializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };
        cancellationTokenSource = new CancellationTokenSource();
        cancellationToken = cancellationTokenSource.Token;
        State = AcsTokenServiceState.Idle;
        RegisterEvents();
    }

    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                return;
            }
            cancellationTokenSource.Dispose();
            disposedValue = true;
        }
    }

    ~AcsAccessTokenService()
    {
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private void RegisterEvents()
    {
        // Handle Login messages
        MessengerService.Register<LoginMessage>(this, HandleLoginMessage);
    }

    /// <summary>
    /// On logout the state passes through RevokingToken and returns to Idle at once, because the
    /// shutdown step does not await. On login the state stays RefreshingToken until the request
    /// finishes.
    /// </summary>
    private async void HandleLoginMessage(object o, LoginMessage loginMessage)
    {
        if (loginMessage.Type == LoginMessageType.LoggedOut)
        {
            State = AcsTokenServiceState.RevokingToken;
            ShutdownAsync();
            State = AcsTokenServiceState.Idle;
        }
        else if (loginMessage.Type == LoginMessageType.LoggedIn)
        {
            State = AcsTokenServiceState.RefreshingToken;
            // A message without a user yields an empty display name rather than failing.
            string acsDisplayName = loginMessage.User?.Name ?? string.Empty;
            await StartUpAsync(acsDisplayName);
            State = AcsTokenServiceState.Idle;
        }
    }

    private async Task StartUpAsync(string acsDisplayName)
    {
        // A cancelled source cannot be reset, so after a logout it is swapped for a new one;
        // otherwise every request after the next login would be cancelled immediately.
        if (cancellationTokenSource.IsCancellationRequested)
        {
            cancellationTokenSource.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
        }
        // The returned token is ignored; success is judged by AcsToken below.
        await CreateOrGetAcsUserWithRefreshedToken();
        if (!string.IsNullOrEmpty(AcsToken))
        {
            MessengerService.Send(new AcsTokenMessage(AcsTokenMessageType.TokenAvailable, AcsUserId, AcsToken, acsDisplayName));
        }
    }

    private void ShutdownAsync()
    {
        // Cancels any request using the session token, including GetAcsUserIdsAsync calls that
        // passed CancellationToken.None. AcsUserId is left as it was.
        cancellationTokenSource.Cancel();
        AcsToken = string.Empty;
        MessengerService.Send(new AcsTokenMessage(AcsTokenMessageType.TokenRevoked));
    }

    public async Task<string> CreateOrGetAcsUserWithRefreshedToken()
    {
        return await AcsUserAndTokenRequest(createOrGetAcsUserEndpoint);
    }

    public async Task<string> RefreshAcsAccessToken()
    {
        return await AcsUserAndTokenRequest(refreshAcsTokenEndpoint);
    }

    /// <summary>
    /// Shared by the create-or-get and refresh calls. It posts with no body and, on success,
    /// overwrites all four session properties from the response.
    /// </summary>
    private async Task<string> AcsUserAndTokenRequest(string endpoint)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            var response = await _client.SendAsync(request, cancellationToken);
            // Cancellation during SendAsync throws into the catch below; this check covers a
            // cancel that lands after the response has already arrived.
            if (!cancellationTokenSource.IsCancellationRequested)
            {
                // A non-success status throws, and the catch turns it into an empty result.
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
                var tokenModel = JsonSerializer.Deserialize<TokenModel>(responseBody, _serializerOptions);
                if (tokenModel != null)
                {
                    AcsEndpoint = tokenModel.Endpoint;
                    ChatApiVersion = tokenModel.ChatApiVersion;
                    AcsToken = tokenModel.Token;
                    AcsUserId = tokenModel.Id;
                    return AcsToken;
                }
            }
            else
            {
                Console.WriteLine("RefreshAcsToken: Cancellation requested");
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("AcsUserAndTokenRequest: " + e.Message);
        }

        // Reached on exception, cancellation or a null model. The previously stored token is not
        // cleared here.
        return string.Empty;
    }

    /// <summary>
    /// Maps the given user ids to their records by posting them to the backend, optionally asking
    /// it to create missing ones. It returns an empty list on failure or cancellation, and null if
    /// the response carries no list.
    /// </summary>
    public async Task<List<AcsUserModel>?> GetAcsUserIdsAsync(List<string> userIds,
        bool createIfNotExist, CancellationToken cancelToken)
    {
        List<AcsUserModel>? acsUserModels = [];
        GetAcsUserIdsRequest request = new GetAcsUserIdsRequest
        {
            UserIds = userIds, CreateIfNotExist = createIfNotExist
        };
        // Falls back to the session token so that a logout also aborts lookups made without a
        // caller token.
        var ctk = cancelToken != CancellationToken.None ? cancelToken : cancellationToken;
        HttpRequestMessage httpRequest = new(HttpMethod.Post, getAcsUserIdsEndpoint);
        // Serialized with default options, so property names keep their declared casing rather
        // than camel case.
        httpRequest.Content = new StringContent(JsonSerializer.Serialize(request),
            Encoding.UTF8, "application/json");
        httpRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
        try
        {
            var response = await _client.SendAsync(httpRequest, ctk);
            if (!ctk.IsCancellationRequested)
            {
                response.EnsureSuccessStatusCode();
                // This read gets no cancellation token, so it can still complete after a cancel.
                GetAcsUserIdsResponse? model = await response.Content.ReadFromJsonAsync<GetAcsUserIdsResponse>();
                if (model != null)
                {
                    acsUserModels = model.AcsUserModels;
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("AcsAccessTokenService::GetAcsUserIdsAsync: " + e.Message);
        }
        return acsUserModels;
    }
}
