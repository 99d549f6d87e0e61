using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>A view model that raises notifications with the given code.</summary>
public interface IViewModelBase<TNotificationCode> : IViewModelBase, INotificationRaiser<TNotificationCode, object>
    where TNotificationCode : Enum
{
}
