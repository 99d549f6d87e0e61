/*
 * Notification codes IAuthService raises when the user changes or is removed.
 */
namespace Selrodex.UnifiedClient.Services;

public enum AuthNotificationCode
{
    UserChanged,
    UserRemoved,
}
