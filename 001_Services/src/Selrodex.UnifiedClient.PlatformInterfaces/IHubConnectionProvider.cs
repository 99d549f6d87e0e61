namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Builds SignalR hub connections to the back end named by an HTTP client key.</summary>
public interface IHubConnectionProvider
{
    HubConnectionProxy BuildHubProxy(string apiKey, string path);
}
