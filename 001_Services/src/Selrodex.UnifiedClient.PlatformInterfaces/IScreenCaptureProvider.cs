using System.ComponentModel;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.ScreenCapture;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Captures the device screen and hands each image to a callback.</summary>
public interface IScreenCaptureProvider : INotifyPropertyChanged
{
    bool IsStarted { get; }

    void Start(ScreenCaptureImageAvailableCallback callback);

    void Stop();
}
