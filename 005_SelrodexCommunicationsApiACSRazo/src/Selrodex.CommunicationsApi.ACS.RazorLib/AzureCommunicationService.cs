using Selrodex.CommunicationsApi.ACS.RazorLib.AcsJS;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Speech;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Entry point of the library: loads the ACS JS module and creates the call clients, raw media streams and speech recognizers.
/// </summary>
public class AzureCommunicationService : IAzureCommunicationService
{
    private const string ModulePath = "./_content/Selrodex.CommunicationsApi.ACS.RazorLib/" + WebpackJSUtils.JSModuleFileName;

    private readonly List<ICallClient> _callClients = [];
    private readonly SemaphoreSlim _objLock = new(1, 1);
    private AcsModule? _acsModule;

    public AzureCommunicationService(ILoggerFactory loggerFactory)
    {
        Logging.Initialize(loggerFactory);
    }

    public IEnumerable<ICallClient> CallClients => _callClients.ToList().AsReadOnly();

    public bool Initialized => _acsModule is not null;

    public async Task InitializeAsync(
        IJSRuntime jsRuntime,
        AcsSdkLogLevel acsSdkLogLevel = AcsSdkLogLevel.Error,
        bool acsSdkLogToConsole = true,
        bool acsSdkLogToILogger = true)
    {
        try
        {
            await _objLock.WaitAsync();
            if (_acsModule is null)
            {
                var acsModule = new AcsModule(jsRuntime, ModulePath);
                await acsModule.EnableLoggingAsync(acsSdkLogLevel, acsSdkLogToConsole, acsSdkLogToILogger);
                _acsModule = acsModule;
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    public async Task<ICallClient> CreateCallClientAsync()
    {
        var acsModule = GetAcsModule();
        var jsCallClient = await acsModule.InvokeAsync<IJSObjectReference>("createCallClient");
        var jsDeviceManager = await jsCallClient.InvokeAsync<IJSObjectReference>("getDeviceManager");
        var deviceManager = new DeviceManager(acsModule, jsDeviceManager);
        await deviceManager.InitializeAsync();

        var callClient = new CallClient(this, acsModule, jsCallClient, deviceManager);
        lock (_callClients)
        {
            _callClients.Add(callClient);
        }

        return callClient;
    }

    public async Task<ICallClient> GetCallClientAsync()
    {
        ICallClient? callClient;
        lock (_callClients)
        {
            callClient = _callClients.FirstOrDefault();
        }

        return callClient ?? await CreateCallClientAsync();
    }

    public IRawMediaStream CreateRawMediaStream()
    {
        return new RawMediaStream(GetAcsModule());
    }

    public ISpeechTranslationRecognizer CreateSpeechTranslationRecognizer(
        AuthTokenClient authTokenClient,
        string region,
        ServerTimestampClient? serverTimestampClient = null)
    {
        return new SpeechTranslationRecognizer(GetAcsModule(), authTokenClient.HttpClient, authTokenClient.RequestUri, region, CreateTimestampProvider(serverTimestampClient));
    }

    public ISpeechTranslationRecognizer CreateSpeechTranslationRecognizer(
        string subscriptionKey,
        string region,
        ServerTimestampClient? serverTimestampClient = null)
    {
        return new SpeechTranslationRecognizer(GetAcsModule(), subscriptionKey, region, CreateTimestampProvider(serverTimestampClient));
    }

    public async Task<string> GetAcsToken(string userId, string connectionString)
    {
        return await GetAcsModule().GetAcsToken(userId, connectionString);
    }

    internal void RemoveCallClient(CallClient callClient)
    {
        lock (_callClients)
        {
            _callClients.Remove(callClient);
        }
    }

    private static ITimestampProvider CreateTimestampProvider(ServerTimestampClient? serverTimestampClient)
    {
        return serverTimestampClient is ServerTimestampClient client
            ? new ServerTimestampProvider(client.HttpClient, client.RequestUri)
            : new LocalTimestampProvider();
    }

    private AcsModule GetAcsModule()
    {
        return _acsModule ?? throw new InvalidOperationException($"{nameof(AzureCommunicationService)} has not been initialized.");
    }
}
