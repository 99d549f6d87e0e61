/*
 * Call-to-container map store. Lookup by call ID returns the map or null plus an errorAccessingApi
 * flag, add and update return a map or null, and listing and delete take no cancellation token.
 */
namespace Selrodex.UnifiedClient.Services;

public interface ICallContainerMapsProvider
{
    Task<(CallContainerMap? map, bool errorAccessingApi)> GetCallContainerMapAsync(string callId, CancellationToken cancellationToken);

    Task<List<CallContainerMap>> GetAllCallContainerMapsAsync();

    Task<CallContainerMap?> AddCallContainerMapAsync(CallContainerMap callContainerMap, CancellationToken cancellationToken);

    Task<CallContainerMap?> UpdateCallContainerMapAsync(CallContainerMap callContainerMap, CancellationToken cancellationToken);

    Task DeleteCallContainerMapAsync(string callId);
}
