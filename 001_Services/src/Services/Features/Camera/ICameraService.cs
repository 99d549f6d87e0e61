using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.Services;

public interface ICameraService : IServiceBase<CameraNotificationCode>, INotifyPropertyChanged
{
    bool IsStarted { get; }

    object Context { get; }

    JSCameraInfo SelectedCamera { get; }

    /// <summary>
    /// Flag for if the video recording feature is active on not.
    /// </summary>
    bool IsVideoRecordingActive { get; }

    /// <summary>
    /// Flag for if the video recording feature is available on the device or not.
    /// </summary>
    bool IsVideoRecordingAvailable { get; }

    bool IsFlashlightEnabled { get; }
    bool IsFlashlightSupported { get; }

    VideoRecordingRequestState VideoRecordingRequestState { get; }
    bool CanToggleFrontBackCamera { get; }

    Task<string> GetCameraFacingAsync(string id, string name);

    void SetContext(object context);

    Task StartCameraAsync(ElementReference elementReference, string cameraId = null);

    Task StopCameraAsync();

    Task PromptForPermissionAsync(bool alsoPromptForAudio = false);

    Task ResumeVideoAsync();

    Task ToggleFrontBackCameraAsync(ElementReference elementReference);

    Task<JSImageReference> CaptureImageAsync();

    Task AddImageAsync(
        JSImageReference imageReference, 
        string collectionId, 
        string serverCallId, 
        GeoCoordinate location, 
        bool forCV, 
        string sourceImageId = null);

    Task SetSelectedCameraIdAsync(JSCameraInfo camera);

    /// <summary>
    /// Gets available cameras and sets SelectedCameraId to the first one in the list.
    /// </summary>
    /// <param name="force">If the available cameras should be fetched again even if already loaded.</param>
    /// <returns></returns>
    Task<List<JSCameraInfo>> GetAvailableCamerasAsync(bool force = false);

    /// <summary>
    /// Starts local recording.
    /// </summary>
    /// <returns></returns>
    Task StartRecordingAsync(string knowledgeCollectionId);

    /// <summary>
    /// Stops local recording, if currently recording.
    /// </summary>
    /// <returns></returns>
    Task StopRecordingAsync();

    Task StartFlashlightAsync();
    Task StopFlashlightAsync();
}
