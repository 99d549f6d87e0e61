/*
 * Wraps a camera preview stream with async start, stop and close operations.
 */
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICameraPreviewViewModel
{
    IVideoStreamViewModel PreviewViewModel { get; }

    Task CloseAsync();

    Task StartCameraPreviewAsync();

    Task StopCameraPreviewAsync();
}
