using MudBlazor;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface INavMenuViewModel : IViewModelBase<NavMenuNotificationCode>
{
    bool IsCallActive { get; }
    int TotalNewMessageCount { get; }
    bool ShowCalendar { get; }
}

public enum NavMenuNotificationCode
{
    /// <summary>
    /// <para>The collections term for enterprise instance was updated.</para>
    /// <para>Expected Payload: None</para>
    /// </summary>
    CollectionsTermUpdated,
}
