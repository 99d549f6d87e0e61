/*
 * Drives a camera preview through the camera service and mirrors the service's started, recording
 * and flashlight state into bindable properties. Each change in that state re-queries the
 * CanExecute of the commands whose guards read it. InitializeCamera must run first: it stores the
 * element reference that starting the camera and toggling front/back need. A capture can draw the
 * local user's image annotation set onto the photo before showing it. The capture then sends an
 * ImageCaptureMessage carrying the current knowledge collection id and location. While a captured
 * image is shown (ImageUrl non-null), the start, stop, capture and toggle guards stay false until
 * ClearImage resets it.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Annotation;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Services.AI;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class CameraViewModel : ViewModelBase<CameraNotificationCodeDM>, ICameraViewModel
    {
        /// <summary>
        /// Threshold for IsResumeVideoRequired: a device reporting iOS 17 or 18 gets true, one on
        /// 16 gets false.
        /// </summary>
        private const int VideoPauseOnCancelingNavPromptIOSMajorVersion = 17;

        /// <summary>
        /// Non-null while a captured image is displayed; CanStartCamera, CanStopCamera,
        /// CanCaptureImage and CanToggleFrontBackCamera all require it to be null.
        /// </summary>
        [ObservableProperty]
        private string _imageUrl;

        /// <summary>
        /// Written from the camera service's context rather than by the view. A change re-evaluates
        /// StartRecordingCommand, because recording needs a non-blank id, and runs
        /// OnKnowledgeCollectionIdChanged to load the name.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(StartRecordingCommand))]
        private string _knowledgeCollectionId;

        /// <summary>
        /// Set only by OnKnowledgeCollectionIdChanged; null when the id is empty or the lookup
        /// returns no collection.
        /// </summary>
        [ObservableProperty]
        private string _knowledgeCollectionName;

        [ObservableProperty]
        private bool _annotationOn;

        /// <summary>
        /// This and the next three fields mirror camera service values and are written only by the
        /// callbacks registered in the constructor.
        /// </summary>
        [ObservableProperty]
        private bool _isVideoRecordingActive;

        [ObservableProperty]
        private bool _isCameraStarted;

        [ObservableProperty]
        private bool _isFlashlightEnabled;

        [ObservableProperty]
        private bool _isFlashlightSupported;

        [ObservableProperty]
        public IAnnotationsViewModel annotationsViewModel;

        /// <summary>
        /// Read from the service on every access, so it always reflects the service's current
        /// choice.
        /// </summary>
        public JSCameraInfo SelectedCamera { get { return _cameraService.SelectedCamera; } }
        public IAnnotationCanvasViewModel AnnotationCanvasViewModel { get; set; }
        /// <summary>
        /// Assigned from outside; while it is null, CaptureImageAsync shows the raw captured image
        /// without drawing annotations.
        /// </summary>
        public IAnnotationRenderer AnnotationRenderer { get; set; }

        private readonly ICameraService _cameraService;
        private readonly IAnnotationService _annotationService;
        private readonly IImageCacheService _imageCacheService;
        private readonly IKnowledgeCollectionService _knowledgeCollectionService;
        private readonly ILocationService _locationService;
        private readonly IComputerVisionService _computerVisionService;
        private readonly IMessengerService _messengerService;
        private readonly IOSInfoService _osInfoService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Null until InitializeCameraAsync stores it, and nothing here resets it, so
        /// initialization is effectively a one-time step.
        /// </summary>
        private ElementReference? _cameraReference;
        /// <summary>
        /// Latest capture only; each capture overwrites it, so ClearImageAsync can only drop the
        /// most recent cache entry.
        /// </summary>
        private JSImageReference _jsImageReference;
        /// <summary>
        /// Mapped copy of the local user's image annotation set, refreshed by
        /// AnnotationService_HandleSetsChanged; null means there is nothing to draw on captures.
        /// </summary>
        private AnnotationSetDM _annotationSet;
        /// <summary>
        /// Copied from the annotation service so a capture draws with the current line thickness.
        /// </summary>
        private int _thickness;

        #region Constructor

        public CameraViewModel(ICameraService cameraService, IAnnotationService annotationService, IImageCacheService imageCacheService, IKnowledgeCollectionService knowledgeCollectionService, ILocationService locationService, IComputerVisionService computerVisionService, IMessengerService messengerService, IOSInfoService osInfoService, IMapper mapper)
        {
            _cameraService = cameraService;
            _annotationService = annotationService;
            _imageCacheService = imageCacheService;
            _knowledgeCollectionService = knowledgeCollectionService;
            _locationService = locationService;
            _computerVisionService = computerVisionService;
            _messengerService = messengerService;
            _osInfoService = osInfoService;
            _mapper = mapper;

            // Listen for notifications from the camera service
            _cameraService.RegisterPropertyChangedCallback(s => s.IsStarted, () =>
            {
                // Eight command guards read IsStarted, directly or through CaptureImageCommand, so
                // a start or stop must refresh all of them.
                IsCameraStarted = _cameraService.IsStarted;
                StartCameraCommand.NotifyCanExecuteChanged();
                StopCameraCommand.NotifyCanExecuteChanged();
                CaptureImageCommand.NotifyCanExecuteChanged();
                CaptureAndAnalyseImageCommand.NotifyCanExecuteChanged();
                StartRecordingCommand.NotifyCanExecuteChanged();
                StopRecordingCommand.NotifyCanExecuteChanged();
                StartFlashlightCommand.NotifyCanExecuteChanged();
                StopFlashlightCommand.NotifyCanExecuteChanged();
            });
            _cameraService.RegisterPropertyChangedCallback(s => s.Context, CameraService_HandleContextChanged);
            _cameraService.RegisterPropertyChangedCallback(s => s.IsVideoRecordingActive, CameraService_HandleIsVideoRecordingActiveChanged);
            // Availability and request state affect only the recording guards, so only those two
            // commands are refreshed.
            _cameraService.RegisterPropertyChangedCallback(s => s.IsVideoRecordingAvailable, NotifyRecordingCommandsCanExecuteChanged);
            _cameraService.RegisterPropertyChangedCallback(s => s.VideoRecordingRequestState, NotifyRecordingCommandsCanExecuteChanged);
            _cameraService.RegisterPropertyChangedCallback(s => s.IsFlashlightEnabled, CameraService_HandleIsFlashlightEnabledChanged);
            _cameraService.RegisterPropertyChangedCallback(s => s.IsFlashlightSupported, CameraService_HandleIsFlashlightSupportedChanged);
            // Service notifications are translated into this view model's own notification codes
            // by the handlers below.
            _cameraService.NotificationRaised += CameraService_NotificationRaised;
            _computerVisionService.NotificationRaised += ComputerVisionService_NotificationRaised;

            // These callbacks keep _annotationSet and _thickness current, so a capture can draw
            // without querying the annotation service.
            _annotationService.RegisterPropertyChangedCallback(nameof(IAnnotationService.Sets), AnnotationService_HandleSetsChanged);
            _annotationService.RegisterPropertyChangedCallback(nameof(IAnnotationService.Thickness), AnnotationService_HandleThicknessChanged);
        }

        #endregion

        /// <summary>
        /// Plain pass-through with no change notification, so a binding sees updates only when it
        /// re-reads the property.
        /// </summary>
        public bool CVEnabled
        {
            get
            {
                return _computerVisionService.CVEnabled;
            }
        }

        #region Event Handlers

        private void CameraService_HandleContextChanged()
        {
            // A context of another type, or a null context, casts to null and clears the id, which
            // disables StartRecordingCommand.
            KnowledgeCollectionContext context = _cameraService.Context as KnowledgeCollectionContext;
            KnowledgeCollectionId = context?.CollectionId;
        }

        private void CameraService_HandleIsVideoRecordingActiveChanged()
        {
            IsVideoRecordingActive = _cameraService.IsVideoRecordingActive;
            NotifyRecordingCommandsCanExecuteChanged();
        }

        private void CameraService_HandleIsFlashlightEnabledChanged()
        {
            IsFlashlightEnabled = _cameraService.IsFlashlightEnabled;
            NotifyFlashlightCommandsCanExecuteChanged();
        }

        private void CameraService_HandleIsFlashlightSupportedChanged()
        {
            IsFlashlightSupported = _cameraService.IsFlashlightSupported;
            NotifyFlashlightCommandsCanExecuteChanged();
        }

        #endregion

        #region Commands

        #region SetKnowledgeCollectionIdCommand

        /// <summary>
        /// Set the Knowledge Collection Id and notify state changes
        /// </summary>
        /// <param name="knowledgeCollectionId"></param>
        [RelayCommand()]
        protected void SetKnowledgeCollectionId(string knowledgeCollectionId)
        {
            // The id is not assigned here; the service's Context callback feeds it back through
            // CameraService_HandleContextChanged.
            _cameraService.SetContext(new KnowledgeCollectionContext(knowledgeCollectionId));
        }

        #endregion

        #region InitializeCameraCommand

        private bool CanInitializeCamera
        {
            // True only before the first initialization, because _cameraReference is never set
            // back to null.
            get { return _cameraReference == null; }
        }

        /// <summary>
        /// Initialize the camera preview
        /// </summary>
        /// <param name="cameraReference"></param>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanInitializeCamera))]
        private async Task InitializeCameraAsync(ElementReference cameraReference)
        {
            // Stored before starting because StartCameraAsync does nothing without a reference.
            _cameraReference = cameraReference;
            await StartCameraCommand.ExecuteAsync(null);
        }

        #endregion

        #region StartCameraCommand

        private bool CanStartCamera
        {
            get
            {
                // Requires an initialized element, a stopped camera and no image on display.
                return _cameraReference != null &&
                    !_cameraService.IsStarted &&
                    ImageUrl == null;
            }
        }

        /// <summary>
        /// Start the camera preview
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanStartCamera))]
        private async Task StartCameraAsync()
        {
            if (_cameraReference != null)
            {
                // The null check above makes GetValueOrDefault return the stored reference, not a
                // default one.
                await _cameraService.StartCameraAsync(_cameraReference.GetValueOrDefault(), null);
            }
        }

        #endregion

        #region StopCameraCommand

        private bool CanStopCamera
        {
            get
            {
                return _cameraService.IsStarted &&
                    ImageUrl == null;
            }
        }

        /// <summary>
        /// Stop the camera preview
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanStopCamera))]
        private async Task StopCameraAsync()
        {
            // Checked again because the service may have stopped between the guard evaluation and
            // this call.
            if (_cameraService.IsStarted)
            {
                await _cameraService.StopCameraAsync();
            }
        }

        #endregion

        #region CaptureImageCommand

        private bool CanCaptureImage
        {
            get
            {
                return _cameraService.IsStarted &&
                    ImageUrl == null;
            }
        }

        private bool CanCaptureAndAnalyseImage
        {
            get
            {
                // Reuses the capture guard, so both capture commands are enabled under the same
                // conditions; the true argument only fills the forCV parameter.
                return CaptureImageCommand.CanExecute(true);
            }
        }

        /// <summary>
        /// Capture an image and set the display url
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanCaptureImage))]
        private async Task CaptureImageAsync(bool forCV = false)
        {
            // May return null; in that case nothing is displayed or sent.
            _jsImageReference = await _cameraService.CaptureImageAsync();
            if (_jsImageReference != null)
            {
                // Annotations are drawn only when there is an image URL, a set with annotations
                // and a renderer; otherwise the raw image URL is shown.
                if (_jsImageReference.BlobUrl != null && _annotationSet != null && _annotationSet.HasAnnotations && AnnotationRenderer != null)
                {
                    AnnotationRenderer.LineThickness = _thickness;
                    // The rect covers the whole captured image in pixels, so a 1920x1080 capture
                    // gives (0, 0, 1920, 1080). The clipping rect is the same, so no part of the
                    // image is clipped.
                    AnnotationRenderer.VideoRect = new System.Drawing.RectangleF(0, 0, _jsImageReference.Width, _jsImageReference.Height);
                    AnnotationRenderer.ClippingRect = AnnotationRenderer.VideoRect;

                    // Order matters: the image is drawn first and the annotations on top, then the
                    // canvas is exported. Swapping the two draws would paint the photo over the
                    // annotations.
                    await AnnotationRenderer.DrawURLAsync(_jsImageReference.BlobUrl);
                    await AnnotationRenderer.DrawAnnotationSetAsync(_annotationSet);
                    // The exported JPEG at quality 1.0 replaces the blob URL, and the cache is
                    // then updated so later readers of this reference get the annotated image.
                    _jsImageReference.BlobUrl = await AnnotationRenderer.GetBlobURLAsync("image/jpeg", 1.0f);
                    await _imageCacheService.UpdateImageReferenceAsync(_jsImageReference);
                }

                // If BlobUrl is null, ImageUrl stays null and the message below is still sent.
                ImageUrl = _jsImageReference.BlobUrl;

                // Awaited before sending so the message carries the location.
                GeoCoordinate location = await _locationService.GetCurrentLocationAsync();
                SendMessage(_jsImageReference, location, forCV);
            }
        }

        /// <summary>
        /// Capture an image and send it to be analyzed
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanCaptureAndAnalyseImage))]
        private async Task CaptureAndAnalyseImageAsync()
        {
            // Same path as a plain capture; only the message type and the success notification
            // differ.
            await CaptureImageAsync(true);
        }

        #endregion

        #region ClearImageCommand

        private bool CanClearImage
        {
            get
            {
                // Lets the view dismiss a displayed image, which unlocks the start, stop, capture
                // and toggle guards.
                return ImageUrl != null;
            }
        }

        /// <summary>
        /// Clear the captured image
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanClearImage))]
        private async Task ClearImageAsync()
        {
            // The display is cleared first, whether or not a cache entry is removed afterwards.
            ImageUrl = null;

            // Only clear image reference if this is not for a Knowledge Collection
            if (string.IsNullOrEmpty(KnowledgeCollectionId) && _jsImageReference != null && !string.IsNullOrEmpty(_jsImageReference.Id))
            {
                // Runs only when no knowledge collection id is set, so captures made for a
                // collection keep their cache entry.
                await _imageCacheService.ClearImageReferenceAsync(_jsImageReference.Id);
            }
        }

        #endregion

        #region StartRecordingCommand

        private bool CanStartRecording
        {
            get
            {
                // All five conditions must hold, including an Idle request state and a non-blank
                // collection id. A null, empty or whitespace id keeps recording disabled.
                return _cameraService.IsStarted &&
                    _cameraService.IsVideoRecordingAvailable &&
                    _cameraService.VideoRecordingRequestState == VideoRecordingRequestState.Idle &&
                    !string.IsNullOrWhiteSpace(KnowledgeCollectionId) &&
                    !_cameraService.IsVideoRecordingActive;
            }
        }

        /// <summary>
        /// Start recording video
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanStartRecording))]
        private async Task StartRecordingAsync()
        {
            // Checked again because the id can change between the guard evaluation and execution.
            if (!string.IsNullOrWhiteSpace(KnowledgeCollectionId))
            {
                await _cameraService.StartRecordingAsync(KnowledgeCollectionId);
            }
        }

        #endregion

        #region StopRecordingCommand

        private bool CanStopRecording
        {
            get
            {
                // Unlike starting, stopping does not require a knowledge collection id.
                return _cameraService.IsStarted &&
                    _cameraService.IsVideoRecordingAvailable &&
                    _cameraService.VideoRecordingRequestState == VideoRecordingRequestState.Idle &&
                    _cameraService.IsVideoRecordingActive;
            }
        }

        /// <summary>
        /// Stop video recording
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanStopRecording))]
        private async Task StopRecordingAsync()
        {
            await _cameraService.StopRecordingAsync();
        }

        #endregion

        #region StartFlashlightCommand

        private bool CanStartFlashlight
        {
            get
            {
                // This guard and CanStopFlashlight differ only in IsFlashlightEnabled, so at most
                // one flashlight command is enabled at a time.
                return _cameraService.IsStarted &&
                    _cameraService.IsFlashlightSupported &&
                    !_cameraService.IsFlashlightEnabled;
            }
        }

        [RelayCommand(CanExecute = nameof(CanStartFlashlight))]
        private async Task StartFlashlightAsync()
        {
            await _cameraService.StartFlashlightAsync();
        }

        #endregion

        #region StopFlashlightCommand

        private bool CanStopFlashlight
        {
            get
            {
                return _cameraService.IsStarted &&
                    _cameraService.IsFlashlightSupported &&
                    _cameraService.IsFlashlightEnabled;
            }
        }

        [RelayCommand(CanExecute = nameof(CanStopFlashlight))]
        private async Task StopFlashlightAsync()
        {
            await _cameraService.StopFlashlightAsync();
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing before initialization. CanToggleFrontBackCamera is not tied to a command,
        /// so callers check it themselves.
        /// </summary>
        public async Task ToggleFrontBackCameraAsync()
        {
            if (_cameraReference != null)
            {
                await _cameraService.ToggleFrontBackCameraAsync(_cameraReference.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Skipped while the camera is stopped; IsResumeVideoRequired tells the caller whether to
        /// call this at all.
        /// </summary>
        public async Task ResumeVideoAsync()
        {
            if (_cameraService.IsStarted)
            {
                await _cameraService.ResumeVideoAsync();
            }
        }

        /// <summary>
        /// Send an ImageCaptureMessage to be handled by a client
        /// </summary>
        /// <param name="jsImageReference"></param>
        /// <param name="location"></param>
        /// <param name="forCV"></param>
        private void SendMessage(JSImageReference jsImageReference, GeoCoordinate location, bool forCV)
        {
            // The message type is chosen by forCV. The collection id may be null for captures
            // outside a knowledge collection.
            _messengerService.Send(new ImageCaptureMessage(forCV ? ImageCaptureMessageType.ImageCapturedForCV : ImageCaptureMessageType.ImageCaptured, jsImageReference, KnowledgeCollectionId, location: location));

            if (forCV)
            {
                // Only the computer vision path raises a success notification; a plain capture
                // only sends the message.
                NotificationHelper.RaiseSuccess(CameraNotificationCodeDM.ImageCapturedForCV, KnowledgeCollectionId);
            }
        }

        private void CameraService_NotificationRaised(NotificationArgs<CameraNotificationCode, object> args)
        {
            // Every code other than CaptureFailed maps to Unknown, and the code's name is passed
            // as the error text.
            CameraNotificationCodeDM code = args.Code == CameraNotificationCode.CaptureFailed ? CameraNotificationCodeDM.CaptureFailed : CameraNotificationCodeDM.Unknown;
            NotificationHelper.RaiseError(code, code.ToString());
        }

        private void ComputerVisionService_NotificationRaised(NotificationArgs<ComputerVisionNotificationCode, object> args)
        {
            // Other computer vision codes are ignored.
            if (args.Code == ComputerVisionNotificationCode.ErrorGettingVisionResults)
            {
                NotificationHelper.RaiseError(CameraNotificationCodeDM.ComputerVisionError, ComputerVisionNotificationCode.ErrorGettingVisionResults.ToString());
            }
        }

        private void AnnotationService_HandleSetsChanged()
        {
            AnnotationSetType annotationSetType = AnnotationSetType.Image;
            // A null LocalUserId becomes an empty string, and Contains("") is true for every Id,
            // so the first image-type set is then chosen whatever its owner.
            string requestUserId = _annotationService.LocalUserId ?? string.Empty;
            // When Sets is null, _annotationSet keeps its previous value instead of being cleared.
            if (_annotationService.Sets != null)
            {
                AnnotationSet currentImageAnnotationSet = _annotationService.Sets.FirstOrDefault(s => s.Id.Contains(requestUserId) && s.AnnotationType == annotationSetType);
                // With no matching set, the field becomes null, so captures stop drawing
                // annotations.
                _annotationSet = currentImageAnnotationSet != null ? _mapper.Map<AnnotationSetDM>(currentImageAnnotationSet) : null;
            }
        }

        private void AnnotationService_HandleThicknessChanged()
        {
            // Used by the next capture through AnnotationRenderer.LineThickness.
            _thickness = _annotationService.Thickness;
        }

        private void NotifyRecordingCommandsCanExecuteChanged()
        {
            StartRecordingCommand.NotifyCanExecuteChanged();
            StopRecordingCommand.NotifyCanExecuteChanged();
        }

        private void NotifyFlashlightCommandsCanExecuteChanged()
        {
            StartFlashlightCommand.NotifyCanExecuteChanged();
            StopFlashlightCommand.NotifyCanExecuteChanged();
        }

        #endregion

        #region Properties

        async partial void OnKnowledgeCollectionIdChanged(string value)
        {
            // A null or empty id skips the service call and clears the name.
            var knowledgeCollection = string.IsNullOrEmpty(value) ? null : await _knowledgeCollectionService.GetKnowledgeCollectionAsync(value);
            KnowledgeCollectionName = knowledgeCollection?.Name;
        }

        public bool CanToggleFrontBackCamera
        {
            get
            {
                // Needs an initialized element, service support for switching, and no image on
                // display.
                return _cameraReference != null &&
                    _cameraService.CanToggleFrontBackCamera &&
                    ImageUrl == null;
            }
        }

        public bool IsResumeVideoRequired
        {
            get
            {
                // Example: a device on iOS 17.2 returns true, one on iOS 16 returns false.
                return _osInfoService.IsIOSVersionAtLeast(VideoPauseOnCancelingNavPromptIOSMajorVersion);
            }
        }

        #endregion
    }
}
