/*
 * Local screen-share contract: call-active, sharing and support flags plus a parameterless toggle
 * command, with change notification through INotifyPropertyChanged.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface ILocalScreenShareViewModel : IViewModelBase, INotifyPropertyChanged
    {
        bool IsCallActive { get; }
        bool IsScreenSharingOn { get; }
        bool IsScreenShareSupported { get; }
        IAsyncRelayCommand ToggleLocalScreenShareCommand { get; }
    }
}
