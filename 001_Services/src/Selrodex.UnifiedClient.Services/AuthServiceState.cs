/*
 * Ready is an alias of Idle, both 0, so Processing is 1; IAuthService.State uses these values.
 */
namespace Selrodex.UnifiedClient.Services;

public enum AuthServiceState
{
    Idle,
    Ready = Idle,
    Processing,
    LoggingIn,
    AuthenticationSucceeded,
    LoggingOut,
}
