using Selrodex.CommunicationsApi.ACS.RazorLib;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IAzureCommunicationService
{
    IEnumerable<ICallClient> CallClients { get; }

    bool Initialized { get; }

    Task InitializeAsync(
        IJSRuntime jsRuntime,
        AcsSdkLogLevel acsSdkLogLevel = AcsSdkLogLevel.Error,
        bool acsSdkLogToConsole = true,
        bool acsSdkLogToILogger = true);

    Task<ICallClient> CreateCallClientAsync();

    /// <returns>
    /// A <see cref="ICallClient"/> that can be used for initiating calls
    /// or receiving calls for a user without prior knowledge of the user's identity.
    /// </returns>
    Task<ICallClient> GetCallClientAsync();

    IRawMediaStream CreateRawMediaStream();

    ISpeechTranslationRecognizer CreateSpeechTranslationRecognizer(
        AuthTokenClient authTokenClient,
        string region,
        ServerTimestampClient? serverTimestampClient = null);

    ISpeechTranslationRecognizer CreateSpeechTranslationRecognizer(
        string subscriptionKey,
        string region,
        ServerTimestampClient? serverTimestampClient = null);

    /// <summary>
    /// No extension methods for WASM.
    /// </summary>
    Task<string> GetAcsToken(string userId, string connectionString);
}
