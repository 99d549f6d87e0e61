/*
 * Wraps a call-container map provider for callers that want plain results: lookups come back as
 * indented JSON text, adds and updates come back as success flags, and deletes come back as a bare
 * task. Each method forwards its arguments to the provider, or builds a map from them first, then
 * converts the reply; the injected provider is the only state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.ViewModels.Fluid;

internal class CallContainerMapsViewModel : ObservableObject, ICallContainerMapsViewModel
{
    private readonly ICallContainerMapsProvider _callContainerMapsProvider;

    public CallContainerMapsViewModel(ICallContainerMapsProvider callContainerMapsProvider)
    {
        _callContainerMapsProvider = callContainerMapsProvider;
    }

    public async Task<string> GetAllCallContainerMapsAsync()
    {
        var allCallContainerMapsJson = await _callContainerMapsProvider.GetAllCallContainerMapsAsync();

        return JsonConvert.SerializeObject(allCallContainerMapsJson, Formatting.Indented);
    }
    
    public async Task<string> GetCallContainerMapAsync(string callId)
    {
        // Only the first element of the provider's tuple is used, and a missing map yields an
        // empty string rather than JSON null text.
        var (foundCallContainerMap, _) = await _callContainerMapsProvider.GetCallContainerMapAsync(callId, CancellationToken.None);

        return foundCallContainerMap != null
            ? JsonConvert.SerializeObject(foundCallContainerMap, Formatting.Indented)
            : string.Empty;
    }

    public async Task<bool> AddCallContainerMapAsync(string callId, string containerId)
    {
        // A null reply counts as failure; provider exceptions reach the caller, and
        // CancellationToken.None means the call cannot be cancelled.
        var addedCallContainerMap = await _callContainerMapsProvider.AddCallContainerMapAsync(new CallContainerMap { CallId = callId, ContainerId = containerId }, CancellationToken.None);

        return addedCallContainerMap != null;
    }

    public async Task<bool> UpdateCallContainerMapAsync(string callId, string containerId)
    {
        var updatedCallContainerMap = await _callContainerMapsProvider.UpdateCallContainerMapAsync(new CallContainerMap { CallId = callId, ContainerId = containerId }, CancellationToken.None);

        return updatedCallContainerMap != null;
    }

    public async Task DeleteCallContainerMapAsync(string callId)
    {
        await _callContainerMapsProvider.DeleteCallContainerMapAsync(callId);
    }
}
