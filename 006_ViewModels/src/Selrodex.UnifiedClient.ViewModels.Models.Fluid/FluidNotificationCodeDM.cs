namespace Selrodex.UnifiedClient.ViewModels.Models.Fluid;

/// <summary>Data model of the Fluid relay provider's notification codes.</summary>
public enum FluidNotificationCodeDM
{
    ContainerCreationFailed,
    ContainerConnectionFailed,
    ContainerDisconnected
}
