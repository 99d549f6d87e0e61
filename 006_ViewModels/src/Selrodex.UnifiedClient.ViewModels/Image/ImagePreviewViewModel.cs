using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.Graph;

namespace Selrodex.UnifiedClient.ViewModels.Image;

public class UploadCompletedEventArgs : EventArgs
{
    public string PreviewUrl { get; }
    public string ImageUrl { get; }

    public UploadCompletedEventArgs(string previewUrl, string imageUrl)
    {
        PreviewUrl = previewUrl;
        ImageUrl = imageUrl;
    }
}

/// <summary>
/// A view model for the image preview.
/// </summary>
public partial class ImagePreviewViewModel : ViewModelBase<KnowledgeCollectionNotificationCodeDM>, IImagePreviewViewModel
{
    #region Properties

    public event EventHandler<UploadCompletedEventArgs>? UploadCompletedChanged;

    /// <summary>
    /// Reference to the preview URL for the image, which can either be an Office365 URL
    /// or a local file URL to the newly uploaded image, or null.
    /// </summary>
    [ObservableProperty]
    private string? _previewUrl;

    /// <summary>
    /// Reference to the image URL for the image, which is the Office365 URL
    /// of the uploaded image, or null.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SpotlightImageCommand))]
    private string? _imageUrl;

    /// <summary>
    /// Spotlight image handling requires an active call.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SpotlightImageCommand))]
    private bool _isInCall;

    #endregion

    #region Private Fields

    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly ISpotlightImageService _spotlightImageService;
    private readonly ICallService _callService;
    private readonly IImageProvider _imageProvider;
    private readonly IMessengerService _messengerService;
    private string? _pendingRemoteCaptureDriveId = string.Empty;

    #endregion

    #region Constructors

    public ImagePreviewViewModel(IAppConfigurationService appConfigurationService,
                                 IKnowledgeCollectionService knowledgeCollectionService,
                                 ISpotlightImageService spotlightImageService,
                                 ICallService callService,
                                 IImageProvider imageProvider,
                                 IMessengerService messengerService)
    {
        _appConfigurationService = appConfigurationService;
        _knowledgeCollectionService = knowledgeCollectionService;
        _spotlightImageService = spotlightImageService;
        _callService = callService;
        _imageProvider = imageProvider;
        _messengerService = messengerService;

        this.Bind(vm => vm.IsInCall, _callService, s => s.IsCallActive, BindingMode.OneWay); // One way because UI logic should not change IsCallActive
        _knowledgeCollectionService.NotificationRaised += HandleKCNotificationRaised;

        RegisterEvents();
    }

    #endregion

    #region Event Handlers

    private void RegisterEvents()
    {
        _messengerService.Register<ContentManagementMessage>(this, HandleContentManagementMessage);
        _messengerService.Register<RemoteCaptureMessage>(this, HandleRemoteCaptureMessage);
    }

    private void HandleContentManagementMessage(object o, ContentManagementMessage message)
    {
        if (message.Type == ContentManagementMessageType.ItemUploaded
            && message.ItemType == ContentManagementItemType.Image)
        {
            // Remote captures are handled by HandleRemoteCaptureMessage,
            // which uses a more specific event.
            var context = (KnowledgeCollectionContext?)message.Context;
            if (string.IsNullOrWhiteSpace(context?.RemoteCaptureUuid))
            {
                PreviewUrl = message.FileUrl;
                ImageUrl = message.DriveItem?.WebUrl ?? string.Empty;
                InvokeUploadCompletedChanged();

                // The URL of the local file is no longer required.
                this.PreviewUrl = null;
            }
        }
    }

    private void HandleRemoteCaptureMessage(object o, RemoteCaptureMessage message)
    {
        if (message.Type == RemoteCaptureMessageType.Complete)
        {
            _pendingRemoteCaptureDriveId = message.DriveId;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets image viewer feature value from app configuration service
    /// </summary>
    public async Task<bool> GetImageViewerFeatureEnabledAsync()
    {
        return await _appConfigurationService.IsEnabledAsync("ImageViewer");
    }

    /// <summary>
    /// Determines the Knowledge Collection ID, Image ID, and Image URL related to the this ImagePreviewViewModel's ImageUrl.
    /// </summary>
    /// <returns>Knowledge Collection ID, Image ID, Image URL, and Drive ID</returns>
    public (string collectionId, string id, string url, string driveId) GetImageInfo()
    {
        foreach (var collection in _knowledgeCollectionService.KnowledgeCollections)
        {
            var image = collection.Images.Find(i => i.Url == ImageUrl); // Find image whose URL matches this VM's URL
            if (image != null)
            {
                return (collection.Id, image.Id, image.Url, image.DriveId);
            }
        }
        return (string.Empty, string.Empty, string.Empty, string.Empty);
    }

    #endregion

    #region UI Command Methods

    /// <summary>
    /// Triggers an image to be spotlighted when pressed (only if in a call).
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSpotlightImage))]
    protected async Task SpotlightImageAsync(SpotlightProgress progress)
    {
        (string collectionId, string imageId, string url, string driveId) = GetImageInfo();

        if (!string.IsNullOrEmpty(collectionId) && !string.IsNullOrEmpty(imageId) && !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(driveId))
        {
            string guestToken = await _knowledgeCollectionService.GetGuestTokenForActiveCallAsync(false, string.Empty, driveId) ?? string.Empty;
            progress.IsSpotlighted = await _spotlightImageService.StartImageSpotlightAsync(collectionId, imageId, url, driveId, guestToken);
        }
    }

    /// <summary>
    /// Determines if an image can be spotlighted.
    /// </summary>
    /// <returns>True if an image can be spotlighted, false, otherwise.</returns>
    private bool CanSpotlightImage()
    {
        (string collectionId, string imageId, string url, string driveId) = GetImageInfo();

        if (string.IsNullOrEmpty(collectionId) || string.IsNullOrEmpty(imageId))
        {
            return false;
        }

        bool isImageSpotlighted = _spotlightImageService.SpotlightedImages.Exists(si => si.CollectionId == collectionId && si.ImageId == imageId);

        return !SpotlightImageCommand.IsRunning && IsInCall && !isImageSpotlighted && _spotlightImageService.IsImageSpotlightingAvailable;
    }

    #endregion

    #region Internal and Supporting Methods

    private async void HandleKCNotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
    {
        if (args.Code == KnowledgeCollectionNotificationCode.ItemUpdated)
        {
            if (args.Payload is KCItemResult result
                && result.Result == KCItemResultCode.Success)
            {
                var item = result.Item;
                if (item is ImageKnowledgeItem updatedImage)
                {
                    // This block handles the use case when an image is uploaded from a remote capture.
                    if (!string.IsNullOrEmpty(_pendingRemoteCaptureDriveId)
                        && _pendingRemoteCaptureDriveId.Equals(updatedImage.DriveId))
                    {
                        // Use thumbnail, which is the same preview used for normal uploaded images.
                        var response = await _imageProvider.GetThumbnailAsGuestAsync(updatedImage.DriveId, string.Empty, default);
                        PreviewUrl = response.ImageUrl;
                        ImageUrl = updatedImage.Url;
                        InvokeUploadCompletedChanged();
                        _pendingRemoteCaptureDriveId = null;
                    }
                    else if (updatedImage.Url == ImageUrl) // Image metadata was updated for the image passed to the viewer
                    {
                        NotificationHelper.RaiseSuccess(KnowledgeCollectionNotificationCodeDM.ItemUpdated, ImageUrl);
                    }
                }
            }
        }
    }

    private void InvokeUploadCompletedChanged()
    {
        var args = new UploadCompletedEventArgs(string.IsNullOrEmpty(PreviewUrl) ? string.Empty : PreviewUrl,
            string.IsNullOrEmpty(ImageUrl) ? string.Empty : ImageUrl);
        UploadCompletedChanged?.Invoke(this, args);
    }
    #endregion
}
