namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

/// <summary>
/// The registration state of the device
/// </summary>
public enum RegistrationState
{
    Unregistered,
    Registering,
    Unregistering,
    Registered
}
