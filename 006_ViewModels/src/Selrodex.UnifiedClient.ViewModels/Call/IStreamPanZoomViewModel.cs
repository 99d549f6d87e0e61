/*
 * Pan-and-zoom contract: a read-only ZoomFactor, a PanZoomUpdated event, a reset command, and
 * zoom-in and zoom-out commands that each take a bool.
 */
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IStreamPanZoomViewModel : INotifyPropertyChanged
    {
            float ZoomFactor { get; }
            event EventHandler PanZoomUpdated;
            IAsyncRelayCommand ResetPanZoomCommand { get; }
            IAsyncRelayCommand<bool> ZoomInCommand { get; }
            IAsyncRelayCommand<bool> ZoomOutCommand { get; }
    }
}
