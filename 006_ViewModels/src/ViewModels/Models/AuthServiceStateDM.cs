using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// Data Model of the AuthService.State enum
/// <see cref="IAuthService.State"/>
/// </summary>
public enum AuthServiceStateDM
{
    Idle,
    LoggingIn,
    LoggingOut
}
