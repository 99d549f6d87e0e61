/*
 * Logout outcome exposed by IAuthService.LogoutError; NoError is 0.
 */
namespace Selrodex.UnifiedClient.Services;

public enum AuthLogoutError
{
    NoError,
    ConnectionFailed,
    PollingFailed,
}
