namespace Selrodex.UnifiedClient.ViewModels.Models.Fluid;

/// <summary>Data model of the Fluid relay provider's notification codes (FluidNotificationCode).</summary>
public enum FluidNotificationCodeDM
{
}
