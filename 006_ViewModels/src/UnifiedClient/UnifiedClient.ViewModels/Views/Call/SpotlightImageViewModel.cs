/*
 * Tracks one spotlighted image in a call and mirrors it from the spotlight image service into
 * SpotlightedImageDM. Initialize picks the spotlight by id, and afterwards a property-change
 * callback and ImageLoaded or ImageLoadFailed notifications update that same instance in place.
 * IsBusy starts true and is recomputed after each load event as no image yet and no load error.
 * Dispose detaches the callback and the notification handler.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class SpotlightImageViewModel : ViewModelBase<SpotlightImageCodeDM>, ISpotlightImageViewModel
{
    private readonly ISpotlightImageService _spotlightImageService;
    private readonly ICallService _callService;
    private readonly IMapper _mapper;
    private bool _disposed;

    [ObservableProperty]
    private SpotlightedImageDM _spotlightedImageDM = new SpotlightedImageDM();

    public SpotlightImageViewModel(ISpotlightImageService spotlightImageService, ICallService callService, IMapper mapper)
    {
        _spotlightImageService = spotlightImageService;
        _callService = callService;
        _mapper = mapper;

        _spotlightImageService.RegisterPropertyChangedCallback(nameof(_spotlightImageService.SpotlightedImages), HandleSpotlightImagesChanged);
        _spotlightImageService.NotificationRaised += HandleSpotlightImageServiceNotification;

        // Busy until Initialize or a load notification shows an image or an error.
        IsBusy = true;
    }

    /// <summary>
    /// A plain property, so setting it raises no change notification.
    /// </summary>
    public bool IsAnnotationOn { get; set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // Unsubscribes whether or not disposing is true, and the flag keeps it to one time.
            _spotlightImageService.RemovePropertyChangedCallback(nameof(_spotlightImageService.SpotlightedImages), HandleSpotlightImagesChanged);
            _spotlightImageService.NotificationRaised -= HandleSpotlightImageServiceNotification;
            _disposed = true;
        }
    }

    public void Initialize(string spotlightId)
    {
        var spotlightedImage = _spotlightImageService.SpotlightedImages.FirstOrDefault(si => si.SpotlightId == spotlightId);
        // An unknown spotlight id leaves the default instance and IsBusy true.
        if (spotlightedImage is not null)
        {
            SpotlightedImageDM = _mapper.Map<SpotlightedImageDM>(spotlightedImage);

            // Example: Image empty and LoadError false gives busy; a loaded image or a load error
            // clears it.
            IsBusy = string.IsNullOrEmpty(SpotlightedImageDM.Image) && !SpotlightedImageDM.LoadError;
        }
    }

    private void HandleSpotlightImagesChanged()
    {
        var spotlightedImageDM = _spotlightImageService.SpotlightedImages.FirstOrDefault(s => s.SpotlightId == SpotlightedImageDM.SpotlightId);
        if (spotlightedImageDM is not null)
        {
            var sal = _mapper.Map<SpotlightedImageDM>(spotlightedImageDM);

            // Skips the work when the mapped copy equals the current data; otherwise the existing
            // instance is updated in place and change is raised by hand, since the setter is never
            // used.
            if (SpotlightedImageDM.Equals(sal) is false)
            {
                SpotlightedImageDM.Update(sal);
                OnPropertyChanged(nameof(SpotlightedImageDM));
            }
        }
    }

    private void HandleSpotlightImageServiceNotification(Utility.Notification.NotificationArgs<SpotlightImageNotificationCode, object?> args)
    {
        switch (args.Code)
        {
            case SpotlightImageNotificationCode.ImageLoaded:
                if (args.Payload is SpotlightedImage spotlight)
                {
                    // Both ids must match, so loads for other images or other spotlights are
                    // ignored.
                    if (spotlight.ImageId == SpotlightedImageDM.ImageId && spotlight.SpotlightId == SpotlightedImageDM.SpotlightId)
                    {
                        SpotlightedImageDM.Image = spotlight.Image;
                        SpotlightedImageDM.LoadStatus = _mapper.Map<SpotlightImageLoadStatusDM>(spotlight.LoadStatus);
                        IsBusy = string.IsNullOrEmpty(SpotlightedImageDM.Image) && !SpotlightedImageDM.LoadError;
                        OnPropertyChanged(nameof(SpotlightedImageDM));
                    }
                }
                break;
            case SpotlightImageNotificationCode.ImageLoadFailed:
                if (args.Payload is SpotlightedImage failedSpotlight)
                {
                    if (failedSpotlight.ImageId == SpotlightedImageDM.ImageId && failedSpotlight.SpotlightId == SpotlightedImageDM.SpotlightId)
                    {
                        SpotlightedImageDM.LoadStatus = _mapper.Map<SpotlightImageLoadStatusDM>(failedSpotlight.LoadStatus);
                        IsBusy = string.IsNullOrEmpty(SpotlightedImageDM.Image) && !SpotlightedImageDM.LoadError;
                        // Image is left untouched, and the error carries the current model as its
                        // payload; no property-change event is raised in this branch.
                        NotificationHelper.RaiseError(SpotlightImageCodeDM.CallSpotlightImageFailedToLoad, SpotlightedImageDM);
                    }
                }
                break;
        }
    }

    public async Task StartSpotlightImageStreamAsync(string imageId)
    {
        // Streaming starts only when the spotlight belongs to the local call user; otherwise the
        // method does nothing.
        if (SpotlightedImageDM.UserId == _spotlightImageService.LocalAcsUserId)
        {
            await _callService.StartSpotlightImageVideoStreamAsync(imageId, 1280, 720);
        }
    }
}
