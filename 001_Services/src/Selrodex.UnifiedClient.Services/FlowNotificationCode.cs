/*
 * Flow notification codes for unauthorized, authorization and network errors, values 0 to 2.
 */
namespace Selrodex.UnifiedClient.Services;

public enum FlowNotificationCode
{
    Unauthorized,
    AuthorizationError,
    NetworkError,
}
