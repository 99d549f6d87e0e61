/*
 * Carries the id of a remote participant to spotlight.
 */
namespace Selrodex.UnifiedClient.ViewModels.Call;

public readonly record struct RemoteSpotlightParameters(string Id);
