/*
 * Adds only HasIda to a service raising ChatNotificationCode notifications.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IAskIdaService : IServiceBase<ChatNotificationCode>
{
    bool HasIda { get; }
}
