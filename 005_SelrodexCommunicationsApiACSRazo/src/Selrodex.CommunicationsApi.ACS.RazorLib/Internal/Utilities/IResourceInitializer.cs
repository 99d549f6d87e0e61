/*
 * Contract for a resource that is initialized and deinitialized asynchronously, with each state
 * change reported through an event.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

internal interface IResourceInitializer
{
    ResourceInitializationState ResourceInitializationState { get; }

    event EventHandler<ResourceInitializationStateUpdatedEventArgs> ResourceInitializationStateUpdated;

    Task InitializeAsync();

    Task DeinitializeAsync();
}
