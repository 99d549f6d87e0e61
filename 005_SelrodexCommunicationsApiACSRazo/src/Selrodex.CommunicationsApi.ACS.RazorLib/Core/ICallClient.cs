namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ICallClient
{
    /// <summary>
    /// CallAgentChanged event handler - occurs when the '.CallAgent' is set.
    /// </summary>
    ICallAgent CallAgent { get; }

    IDeviceManager DeviceManager { get; }

    /// <summary>
    /// Event is raised when the '.CallAgent' is set.
    /// </summary>
    event EventHandler CallAgentChanged;

    /// <summary>
    /// Occurs so that resources can be cleaned up before destruction.
    /// </summary>
    event EventHandler? DisposeStarted;

    /// <summary>
    /// Client is mandatory for start call, and join group operations.
    /// A new <see cref="CallAgent"/> instance is created if one doesn't exist.
    /// Extension methods available.
    /// """
    /// CallClient = new()
    /// CallAgent = await CallClient.CreateCallAgentAsync(displayName, tenantId, communicationTokenCredential);
    /// """
    /// </summary>
    Task<ICallAgent> CreateCallAgentAsync(string displayName,
        string tenantId,
        CommunicationTokenCredential communicationTokenCredential,
        CallAgentOptions? callAgentOptions = null);

    Task<EnvironmentInfo> GetEnvironmentInfoAsync();

    Task ShutdownAsync();
}
