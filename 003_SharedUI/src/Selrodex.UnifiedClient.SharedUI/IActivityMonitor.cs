/*
 * Contract for tracking user activity: activity is registered with an event, and tracking can be
 * suspended, resumed or reset.
 */
using System.ComponentModel;

namespace Selrodex.UnifiedClient.SharedUI;

public interface IActivityMonitor : INotifyPropertyChanged
{
    event EventHandler<ActivityMonitorEventArgs> ActivityRegsitered;
    bool IsMobileDevice { get; set; }
    bool ShowUI { get; }
    void RegisterActivity();
    void Suspend();
    void Resume();
    void Reset();
    void SetIconState(bool toggleState);
}
