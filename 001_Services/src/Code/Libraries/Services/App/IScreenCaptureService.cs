/*
 * Declares screen capture control: Start takes a callback for available images, Stop ends capture,
 * IsStarted reports the state, and GetLatestScreenCaptureImage returns the latest image.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.ScreenCapture;

namespace Selrodex.UnifiedClient.Services
{
    public interface IScreenCaptureService : IServiceBase
    {
        bool IsStarted { get; }

        ScreenCaptureImage GetLatestScreenCaptureImage();

        void Start(ScreenCaptureImageAvailableCallback callback);

        void Stop();
    }
}
