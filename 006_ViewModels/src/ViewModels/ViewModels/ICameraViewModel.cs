/*
 * Camera view model contract. InitializeCameraCommand takes an ElementReference, which is a handle
 * to a rendered Blazor element. Async commands start and stop the camera, capture an image or
 * capture and analyse one, record video and switch the flashlight. Read-only flags report whether
 * the camera, recording and flashlight are active or supported. Annotation view models and a
 * renderer are attached as settable properties, and notifications use CameraNotificationCodeDM.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Utility.Notification;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface ICameraViewModel : IViewModelBase<CameraNotificationCodeDM>
{
    #region Properties

    string ImageUrl { get; }

    string KnowledgeCollectionId { get; set; }

    bool AnnotationOn { get; set; }

    bool IsCameraStarted { get; }

    IAnnotationsViewModel AnnotationsViewModel { get; set; }

    IAnnotationCanvasViewModel AnnotationCanvasViewModel { get; set; }

    IAnnotationRenderer AnnotationRenderer { get; set; }

    string KnowledgeCollectionName { get; set; }

    bool IsVideoRecordingActive { get; }

    bool IsFlashlightEnabled { get; }

    bool IsFlashlightSupported { get; }

    bool CVEnabled { get; }

    #endregion

    #region Commands

    /// <summary>
    /// This is a synchronous IRelayCommand that takes a string, while the other camera commands are
    /// asynchronous.
    /// </summary>
    IRelayCommand<string> SetKnowledgeCollectionIdCommand { get; }

    IAsyncRelayCommand<ElementReference> InitializeCameraCommand { get; }

    IAsyncRelayCommand StartCameraCommand { get; }

    IAsyncRelayCommand StopCameraCommand { get; }

    /// <summary>
    /// A bool is passed to each capture; this contract does not say what it means.
    /// </summary>
    IAsyncRelayCommand<bool> CaptureImageCommand { get; }

    IAsyncRelayCommand CaptureAndAnalyseImageCommand { get; }

    IAsyncRelayCommand ClearImageCommand { get; }

    IAsyncRelayCommand StartRecordingCommand { get; }

    IAsyncRelayCommand StopRecordingCommand { get; }

    IAsyncRelayCommand StartFlashlightCommand { get; }

    IAsyncRelayCommand StopFlashlightCommand { get; }

    #endregion

    /// <summary>
    /// These are plain Task methods rather than commands, so callers await them directly and get no
    /// CanExecute or IsRunning state.
    /// </summary>
    Task ToggleFrontBackCameraAsync();

    Task ResumeVideoAsync();

    #region Methods

    /// <summary>
    /// These members are properties, even though they sit in the Methods region.
    /// </summary>
    bool IsResumeVideoRequired { get; }

    bool CanToggleFrontBackCamera { get; }

    JSCameraInfo SelectedCamera { get; }

    #endregion
}
