namespace Selrodex.UnifiedClient.Services;

public enum AuthServiceState
{
    Idle,
    Processing,
    LoggingIn,
    AuthenticationSucceeded,
    Ready,
    LoggingOut,
}
