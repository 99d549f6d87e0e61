/*
 * Backs the more-options menu for knowledge collection items: it forwards delete and rename
 * requests to IKnowledgeCollectionService and starts image spotlighting through
 * ISpotlightImageService. IsCallActive mirrors the call service through a property-changed
 * callback that is registered in the constructor and removed in Dispose. CanSpotlightImage
 * combines that call state with the spotlight service's availability and current spotlight list.
 * SpotlightImageAsync finds the image in the loaded collections, gets a guest token and stores
 * whether spotlighting started in IsSpotlighted.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class KnowledgeCollectionMoreMenuViewModel : ViewModelBase, IKnowledgeCollectionMoreMenuViewModel
{
    [ObservableProperty] bool _isSpotlighted;
    [ObservableProperty] bool _isCallActive;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly ISpotlightImageService _spotlightImageService;
    private readonly ICallService _callService;
    private bool _disposed;

    public KnowledgeCollectionMoreMenuViewModel(IKnowledgeCollectionService knowledgeCollectionService, IAppConfigurationService appConfigService, ISpotlightImageService spotlightImageService, ICallService callService)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
        _appConfigurationService = appConfigService;
        _spotlightImageService = spotlightImageService;
        _callService = callService;

        // The callback is keyed by property name, and Dispose must remove the same name and
        // handler pair to detach it.
        _callService.RegisterPropertyChangedCallback(nameof(_callService.IsCallActive), HandleIsCallActiveChanged);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // Runs on the first Dispose call only, whatever the value of disposing.
            _callService.RemovePropertyChangedCallback(nameof(_callService.IsCallActive), HandleIsCallActiveChanged);
            _disposed = true;
        }
    }

    void HandleIsCallActiveChanged()
    {
        // The value is copied from the service so that bindings on this view model are notified
        // through the generated property.
        IsCallActive = _callService.IsCallActive;
    }

    public async Task<bool> GetImageViewerFeatureEnabledAsync()
    {
        return await _appConfigurationService.IsEnabledAsync("ImageViewer");
    }

    [RelayCommand]
    protected async Task DeleteItemAsync(KCMoreMenuItem item)
    {
        // The item's bypass flag is passed on to the service, which decides whether SharePoint is
        // touched.
        await _knowledgeCollectionService.DeleteSharePointKnowledgeItemFromCollectionAsync(item.CollectionId, item.ImageId, item.BypassDeletingFromSharePoint);
    }

    [RelayCommand]
    protected async Task RenameItemAsync(KCMoreMenuItem item)
    {
        await _knowledgeCollectionService.RenameFileAsync(item.CollectionId, item.ImageId, item.FileName);
    }

    public bool CanSpotlightImage(string collectionId, string imageId)
    {
        if (string.IsNullOrEmpty(collectionId) || string.IsNullOrEmpty(imageId))
        {
            return false;
        }
        // True when the same collection and image pair is already in the service's spotlight list.
        var isSpotlighting = _spotlightImageService.SpotlightedImages.Exists((SpotlightedImage si) => si.CollectionId == collectionId && si.ImageId == imageId);
        // Spotlighting needs an active call, an image that is not already spotlighted and the
        // service reporting spotlighting as available.
        return _callService.IsCallActive && !isSpotlighting && _spotlightImageService.IsImageSpotlightingAvailable;
    }

    [RelayCommand]
    protected async Task SpotlightImageAsync(KCMoreMenuItem imageItem)
    {
        // Find the containing knowledge collection.
        var kc = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == imageItem.CollectionId);
        // The method does nothing when the collection or the image is no longer loaded, and
        // IsSpotlighted then keeps its previous value.
        if (kc is not null)
        {
            // Find the image item in the collection.
            var image = kc.Images.Find(i => i.Id == imageItem.ImageId);
            if (image is not null)
            {
                // A null token is replaced with an empty string before it is passed to
                // StartImageSpotlightAsync.
                var token = await _knowledgeCollectionService.GetGuestTokenForActiveCallAsync(false, string.Empty, image.DriveId) ?? string.Empty;
                // IsSpotlighted takes the service's result, so a failed start sets it to false.
                IsSpotlighted = await _spotlightImageService.StartImageSpotlightAsync(imageItem.CollectionId, imageItem.ImageId, image.Url, image.DriveId, token);
            }
        }
    }
}
