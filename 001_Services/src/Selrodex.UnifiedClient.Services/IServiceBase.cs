/*
 * Service base that also raises notifications typed by an enum, TNotificationCode.
 */
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.Services;

public interface IServiceBase<TNotificationCode> : IServiceBase, INotificationRaiser<TNotificationCode>
    where TNotificationCode : Enum
{
}
