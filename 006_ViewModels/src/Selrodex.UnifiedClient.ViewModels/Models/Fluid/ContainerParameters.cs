/*
 * Value records for a container id and for a shared map key-value pair.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Fluid;

public readonly record struct GetContainerParameters(string ContainerId);

public readonly record struct SetSharedMapValueParameters(string Key, string Value);
