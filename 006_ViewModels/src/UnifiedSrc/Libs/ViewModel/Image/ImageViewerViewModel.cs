/*
 * Shows one image from a knowledge collection and lets the user step through its images, save
 * annotated captures, run computer-vision analysis, rename the file, spotlight it into an active
 * call and download it. The constructor subscribes to call, collection and spotlight service
 * property callbacks, collection notifications and image messages, and Dispose removes the service
 * subscriptions and unregisters image messages. Initialize must refresh the cached collection into
 * _collection before SelectImage, because selection finds images in that copy. SelectImage shows
 * the image at once when the image service returns a URI; otherwise the image arrives later
 * through an ImageMessage. Saving sets IsSaving, and the AddedToCollection notification clears it
 * and may select the newly added image.
 */
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.IO;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Services.Services.AI;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.ViewModels.Image;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Image
{
    public partial class ImageViewerViewModel :
        ViewModelBase<ImageViewerNotificationCodeDM>,
        IImageViewerViewModel
    {
        #region Properties

        /// <summary>
        /// Set from outside; CaptureImageAsync uses it only when it is non-null and the annotation
        /// set has annotations, otherwise nothing is uploaded.
        /// </summary>
        public IAnnotationRenderer AnnotationRenderer { get; set; }

        /// <summary>
        /// Only null counts as no image: SelectImage and InitializeLoadingImage set null, while a
        /// FailedToGetImage message sets an empty string, which this property treats as present.
        /// </summary>
        public bool HaveImage => ImageUrl != null;

        /// <summary>
        /// Empty means no collection: HandleKnowledgeCollectionsChanged skips the lookup and
        /// CanSpotlightImage returns false.
        /// </summary>
        public string CollectionId { get; set; } = string.Empty;

        public string CollectionName { get; set; } = string.Empty;
        #endregion

        #region Observable Properties

        [ObservableProperty]
        private ImageKnowledgeItemDM? _image;

        [ObservableProperty]
        private string? _imageUrl;

        /// <summary>
        /// These five flags all feed CanSpotlightImage, so each change makes the spotlight command
        /// re-check whether it can run.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SpotlightImageCommand))]
        private bool _isSaving;
        
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SpotlightImageCommand))]
        private bool _isCallActive;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SpotlightImageCommand))]
        private bool _isImageSpotlightingAvailable;
        
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SpotlightImageCommand))]
        private bool _isImageAlreadySpotlighted;
        
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SpotlightImageCommand))]
        private bool _isAnalyzing;

        #endregion

        #region Private fields
        private readonly ICallService _callService;
        private readonly ICameraService _cameraService;
        private readonly IComputerVisionService _computerVisionService;
        private readonly IKnowledgeCollectionService _knowledgeCollectionService;
        private readonly IImageService _imageService;
        private readonly IMessengerService _messengerService;
        private readonly ISpotlightImageService _spotlightImageService;
        private readonly IAuthService _authService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Mapped copy of the cached collection, rebuilt on every KnowledgeCollections change;
        /// navigation and SelectImage rely on the order of its Images list.
        /// </summary>
        private KnowledgeCollectionDM? _collection;
        /// <summary>
        /// Image picked by the latest SelectImage call; it is shown at once when a URI is
        /// available, or later when a GotImage message arrives.
        /// </summary>
        private ImageKnowledgeItemDM? _nextImage;
        /// <summary>
        /// Empty whenever no call is active; set by UpdateActiveCallInfoAsync.
        /// </summary>
        private string _activeCallServerCallId = string.Empty;
        /// <summary>
        /// When true, a successful AddedToCollection notification for an image in this collection
        /// switches the viewer to that new image.
        /// </summary>
        private bool _displaySavedImage;
        #endregion

        public ImageViewerViewModel(
            ICallService callService,
            ICameraService cameraService,
            IComputerVisionService computerVisionService,
            IKnowledgeCollectionService knowledgeCollectionService,
            IImageService imageService,
            ISpotlightImageService spotlightImageService,
            IMessengerService messengerService,
            IAuthService authService,
            IMapper mapper)
        {
            _callService = callService;
            // Every callback and handler registered here is removed in Dispose with the same
            // method group, so the services stop calling into a disposed view model.
            _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);

            _cameraService = cameraService;
            _computerVisionService = computerVisionService;
            
            _knowledgeCollectionService = knowledgeCollectionService;
            _knowledgeCollectionService.NotificationRaised += HandleKnowledgeCollectionServiceNotificationRaised;
            _knowledgeCollectionService.RegisterPropertyChangedCallback(nameof(IKnowledgeCollectionService.KnowledgeCollections), HandleKnowledgeCollectionsChanged);
            
            _imageService = imageService;

            _spotlightImageService = spotlightImageService;
            _spotlightImageService.RegisterPropertyChangedCallback(nameof(ISpotlightImageService.IsImageSpotlightingAvailable), HandleIsImageSpotlightingAvailableChanged);
            _spotlightImageService.RegisterPropertyChangedCallback(nameof(ISpotlightImageService.SpotlightedImages), HandleSpotlightedImagesChanged);
            
            _messengerService = messengerService;
            _messengerService.Register<object, ImageMessage>(this, HandleImageMessage);
            
            _authService = authService;

            _mapper = mapper;
        }

        #region IDisposable
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _callService.RemovePropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
                
                _knowledgeCollectionService.NotificationRaised -= HandleKnowledgeCollectionServiceNotificationRaised;
                _knowledgeCollectionService.RemovePropertyChangedCallback(nameof(IKnowledgeCollectionService.KnowledgeCollections), HandleKnowledgeCollectionsChanged);

                _spotlightImageService.RemovePropertyChangedCallback(nameof(ISpotlightImageService.IsImageSpotlightingAvailable), HandleIsImageSpotlightingAvailableChanged);
                _spotlightImageService.RemovePropertyChangedCallback(nameof(ISpotlightImageService.SpotlightedImages), HandleSpotlightedImagesChanged);

                _messengerService.Unregister<ImageMessage>(this);
                _messengerService.Unregister<AppConfigurationMessage>(this);
            }

            _disposed = true;
        }
        #endregion

        #region IImageViewerViewModel implementation

        /// <summary>
        /// The collection is loaded before selection because SelectImage returns without doing
        /// anything while _collection is null.
        /// </summary>
        public void Initialize(string collectionId, string imageId)
        {
            CollectionId = collectionId;
            HandleKnowledgeCollectionsChanged();
            SelectImage(imageId);
        }
        
        /// <summary>
        /// Clears the shown image and marks saving so the view can show a loading state;
        /// _displaySavedImage makes the later AddedToCollection notification select the saved
        /// image.
        /// </summary>
        public void InitializeLoadingImage(string collectionId)
        {
            _displaySavedImage = true;
            IsSaving = true;
            Image = null;
            ImageUrl = null;
            CollectionId = collectionId;
            HandleKnowledgeCollectionsChanged();
        }

        private void HandleKnowledgeCollectionServiceNotificationRaised(
            NotificationArgs<KnowledgeCollectionNotificationCode, object?> args)
        {
            switch (args.Code)
            {
            // The new item is selected only when it is an image of this collection and displaying
            // was requested, but IsSaving is cleared for any KCItemResult payload.
            case KnowledgeCollectionNotificationCode.AddedToCollection:
                if (args.Payload is KCItemResult result)
                {
                    if (_displaySavedImage &&
                        result.ItemType == KnowledgeItemType.Image &&
                        result.Item != null &&
                        result.CollectionId == CollectionId)
                    {
                        SelectImage(result.Item.Id);
                    }

                    IsSaving = false;
                }
                break;

            case KnowledgeCollectionNotificationCode.ItemUpdated:
                // Accepts only a successful update of the image currently shown, remaps it so the
                // view sees the new analysis, and raises success with that mapped image.
                if (args.Payload is KCItemResult { Result: KCItemResultCode.Success } cvAnalysisResult &&
                    cvAnalysisResult.Item is ImageKnowledgeItem imageWithAnalysis &&
                    imageWithAnalysis.Id == Image?.Id)
                {
                    var image = _mapper.Map<ImageKnowledgeItemDM>(imageWithAnalysis);
                    Image = image;
                    NotificationHelper.RaiseSuccess(ImageViewerNotificationCodeDM.Success, image);
                }
                break;

            case KnowledgeCollectionNotificationCode.AddToCollectionFailed:
                // Clears IsSaving only while a save is in progress and only for failures of image
                // items.
                if (IsSaving &&
                    args.Payload is KCItemResult syncResult &&
                    syncResult.ItemType == KnowledgeItemType.Image)
                {
                    IsSaving = false;
                }
                break;
            }
        }

        /// <summary>
        /// async void because the callback registration takes a parameterless method; the update
        /// runs without the caller awaiting it.
        /// </summary>
        private async void HandleIsCallActiveChanged()
        {
            await UpdateActiveCallInfoAsync();
        }

        public async Task UpdateActiveCallInfoAsync()
        {
            IsCallActive = _callService.IsCallActive;
            // The server call id is fetched only while a call is active and reset to empty when it
            // ends.
            _activeCallServerCallId = IsCallActive ? await _callService.GetServerCallIdAsync() : string.Empty;
        }

        private void HandleKnowledgeCollectionsChanged()
        {
            if (!string.IsNullOrEmpty(CollectionId))
            {
                var collection = _knowledgeCollectionService.GetCachedKnowledgeCollection(CollectionId);
                if (collection != null)
                {
                    CollectionName = collection.Name;
                    // Remaps the whole collection, then rebinds Image to its fresh mapping so
                    // renames and analysis updates reach the view; if the image is no longer in
                    // the collection, Image is left unchanged.
                    _collection = _mapper.Map<KnowledgeCollectionDM>(collection);
                    if (Image != null)
                    {
                        var foundImage = _collection.Images.Find(i => i.Id == Image.Id);
                        if (foundImage != null)
                        {
                            Image = _mapper.Map<ImageKnowledgeItemDM>(foundImage);
                        }
                    }
                }
            }
        }

        private void HandleIsImageSpotlightingAvailableChanged()
        {
            IsImageSpotlightingAvailable = _spotlightImageService.IsImageSpotlightingAvailable;
        }

        private void HandleSpotlightedImagesChanged()
        {
            // True only when some spotlighted entry matches both this collection and the shown
            // image id; with no image shown the id compared is null.
            IsImageAlreadySpotlighted = _spotlightImageService.SpotlightedImages.Exists(si => si.CollectionId == CollectionId && si.ImageId == Image?.Id);
        }

        private void HandleImageMessage(object? sender, ImageMessage message)
        {
            // GotImage shows the image stored by the latest SelectImage together with the URL
            // carried in the message.
            if (message.Type == ImageMessageType.GotImage)
            {
                Image = _nextImage;
                ImageUrl = message.Item.Image;
            }
            else if (message.Type == ImageMessageType.FailedToGetImage)
            {
                // On failure the image is cleared and the URL set to an empty string.
                Image = null;
                ImageUrl = string.Empty;
            }
        }

        private void SelectImage(string imageId)
        {
            // Selection silently does nothing until the collection has been loaded.
            if (_collection == null)
                return;
            var knowledgeItem = _collection.Images.Find(i => i.Id == imageId);
            if (knowledgeItem != null)
            {
                _nextImage = _mapper.Map<ImageKnowledgeItemDM>(knowledgeItem);
                var withAnnotations = !string.IsNullOrEmpty(_activeCallServerCallId) &&
                    _nextImage.ServerCallId == _activeCallServerCallId;
                // A non-empty URI means the image can be shown right away; an empty one leaves
                // display to a later ImageMessage.
                var uri = _imageService.GetImage(_nextImage.DriveId, _nextImage.Id);
                if (!string.IsNullOrEmpty(uri))
                {
                    Image = _nextImage;
                    ImageUrl = uri;
                    // Recomputes the spotlight flag because it depends on the image id that just
                    // changed.
                    HandleSpotlightedImagesChanged();
                }
                else
                {
                    // While waiting for the image, the view is cleared, marked busy and the
                    // spotlight flag reset.
                    Image = null;
                    ImageUrl = null;
                    IsBusy = true;
                    IsImageAlreadySpotlighted = false;
                }
            }
        }

        /// <summary>
        /// Next means the lower list position. With images A, B, C and B shown (index 1), next
        /// selects A and previous selects C; on A this property returns false.
        /// </summary>
        public bool CanGetNextImage
        {
            get
            {
                if (_collection != null && Image != null)
                {
                    var index = _collection.Images.FindIndex(img => img.Id == Image.Id);
                    return index != -1 && index > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// True while the shown image is not the last entry, so GetPreviousImage has an entry at
        /// index + 1.
        /// </summary>
        public bool CanGetPreviousImage
        {
            get
            {
                if (_collection != null && Image != null)
                {
                    var index = _collection.Images.FindIndex(img => img.Id == Image.Id);
                    return index != -1 && index < _collection.Images.Count - 1;
                }
                return false;
            }
        }

        /// <summary>
        /// Requires a loaded collection, a shown image the user may write to, and a user who is
        /// either tenant administrator or the image's author.
        /// </summary>
        public bool CanRenameImage
        {
            get
            {
                return (_collection != null) && 
                       (Image != null) && 
                       (_authService.User != null) && 
                       Image.CanWriteFile && 
                       (_authService.User.IsTenantAdministrator || _authService.User.UserId == Image.AuthorId);
            }
        }

        public bool CVEnabled => _computerVisionService.CVEnabled;

        /// <summary>
        /// Repeats the CanGetNextImage check, so calling it at the first entry or with no image
        /// shown does nothing.
        /// </summary>
        public void GetNextImage()
        {
            if (_collection != null && Image != null)
            {
                var index = _collection.Images.FindIndex(img => img.Id == Image.Id);
                if (index != -1 && index > 0)
                {
                    SelectImage(_collection.Images[index - 1].Id);
                }
            }
        }

        /// <summary>
        /// Repeats the CanGetPreviousImage check, so calling it at the last entry or with no image
        /// shown does nothing.
        /// </summary>
        public void GetPreviousImage()
        {
            if (_collection != null && Image != null)
            {
                var index = _collection.Images.FindIndex(img => img.Id == Image.Id);
                if (index != -1 && index < _collection.Images.Count - 1)
                {
                    SelectImage(_collection.Images[index + 1].Id);
                }
            }
        }

        public async Task CaptureImageAsync(
            IJSObjectReference image,
            IAnnotationCanvasViewModel annotationViewModel,
            bool forCV,
            bool displaySavedImage)
        {
            // IsSaving follows displaySavedImage, so a capture that will not be shown does not put
            // the view into a saving state.
            IsSaving = displaySavedImage;
            _displaySavedImage = displaySavedImage;

            string? blobURL = null;
            if (AnnotationRenderer != null && annotationViewModel.Set.HasAnnotations)
            {
                // The order matters: the thickness is set first, the image is drawn, annotations
                // are drawn over it, then the combined result is turned into a blob URL.
                AnnotationRenderer.LineThickness = annotationViewModel.Thickness;
                await AnnotationRenderer.DrawImageAsync(image);
                await AnnotationRenderer.DrawAnnotationSetAsync(annotationViewModel.Set, null);
                blobURL = await AnnotationRenderer.GetBlobURLAsync();
            }

            // Without a blob URL nothing is uploaded and the saving state is cleared at once.
            if (blobURL != null)
            {
                var reference = new JSImageReference
                {
                    BlobUrl = blobURL,
                };
                // The location is taken from the current image, or a default coordinate when none
                // is shown, and the current image id is passed along.
                await _cameraService.AddImageAsync(reference, CollectionId, string.Empty, Image != null ? Image.Location : new GeoCoordinate(), forCV, Image?.Id);
            }
            else
            {
                IsSaving = false;
            }
        }

        public async Task AnalyzeImageAsync(IJSObjectReference image, IAnnotationCanvasViewModel annotationViewModel, string imageId)
        {
            // We only require an analysis for an image once, subsequent retrievals
            // can use the cached analysis. Start by seeing if there is one cached.
            if (Image?.Analysis != null)
            {
                // An image that already has an analysis is reloaded from the collection service
                // instead of being analysed again.
                _knowledgeCollectionService.LoadCVAnalysisForImage(CollectionId, Image.Id);
                return;
            }

            // No good image means we can't do the analysis
            if (ImageUrl != null)
            {
                IsAnalyzing = true;

                // Strip off the prefix of the URL to get at the base64 encoded image data
                var substringStart = ImageUrl.IndexOf("base64,") + 7;
                byte[] img = Convert.FromBase64String(ImageUrl[substringStart..]);

                // Runs with the default cancellation token, so the call cannot be cancelled from
                // here.
                var analysis = await _computerVisionService.AnalyseImageDataAsync(img, default);
                // The result is stored only if an analysis came back and an image is still shown;
                // the ItemUpdated notification then refreshes Image.
                if (analysis != null && Image != null)
                {
                    await _knowledgeCollectionService.UpdateImageAnalysis(CollectionId, Image.Id, analysis);
                }
                IsAnalyzing = false;
            }
        }

        [RelayCommand(CanExecute = nameof(CanRenameImage))]
        public async Task RenameImageAsync(string newName, CancellationToken cancellationToken = default)
        {
            // Ignores a rename while another busy operation is running.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                // Trimming turns a whitespace-only name into an empty one, which is reported as
                // invalid white space.
                newName = newName.Trim();
                if (string.IsNullOrEmpty(newName))
                {
                    NotificationHelper.RaiseError(ImageViewerNotificationCodeDM.InvalidWhiteSpace);
                    return;
                }
                else if (!newName.IsValidFileName())
                {
                    NotificationHelper.RaiseError(ImageViewerNotificationCodeDM.InvalidCharacter);
                    return;
                }
                else
                {
                    if (_collection != null && Image != null)
                    {
                        // The original extension is kept: Image.Name "photo.jpg" with input " site
                        // " becomes "site.jpg".
                        var extn = Path.GetExtension(Image.Name);
                        newName = newName + extn;
                        await _knowledgeCollectionService.RenameFileAsync(_collection.Id, Image.Id, newName);
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early validation returns, so IsBusy is always
                // cleared.
                IsBusy = false;
            }
        }

        [RelayCommand(CanExecute = nameof(CanSpotlightImage))]
        protected async Task SpotlightImageAsync(SpotlightProgress progress)
        {
            if (Image != null)
            {
                // A null guest token becomes an empty string before spotlighting starts.
                var tokenId = await _knowledgeCollectionService.GetGuestTokenForActiveCallAsync(false, string.Empty, Image.DriveId) ?? string.Empty;
                // The spotlight result is written to the caller's progress object.
                progress.IsSpotlighted = await _spotlightImageService.StartImageSpotlightAsync(
                    CollectionId,
                    Image.Id,
                    Image.Url!,
                    Image.DriveId,
                    tokenId);
            }
        }

        [RelayCommand(CanExecute = nameof(CanTriggerBrowserDownload))]
        public async Task TriggerBrowserDownloadAsync()
        {
            // Download needs the image's DriveId; without one nothing happens.
            if (!string.IsNullOrWhiteSpace(Image?.DriveId))
            {
                await _knowledgeCollectionService.TriggerSharePointKnowledgeItemBrowserDownloadAsync(Image.DriveId);
            }
        }

        private bool CanSpotlightImage()
        {
            // The IsRunning check blocks a second spotlight while one is in progress; the other
            // checks require a shown image in a known collection, an active call, available
            // spotlighting, no save or analysis running, and an image not already spotlighted.
            return !SpotlightImageCommand.IsRunning &&
                !string.IsNullOrEmpty(CollectionId) &&
                !string.IsNullOrEmpty(Image?.Id) &&
                !IsSaving &&
                !IsAnalyzing &&
                IsCallActive &&
                !IsImageAlreadySpotlighted &&
                IsImageSpotlightingAvailable;
        }

        private bool CanTriggerBrowserDownload()
        {
            // Matches the check inside TriggerBrowserDownloadAsync.
            return !string.IsNullOrWhiteSpace(Image?.DriveId);
        }

        #endregion
    }
}
