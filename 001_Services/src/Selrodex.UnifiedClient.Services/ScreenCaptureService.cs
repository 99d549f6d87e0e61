/*
 * Caches the newest screen capture image from the platform provider and optionally forwards each
 * image to a caller's callback. Start stores the callback and gives the provider
 * OnScreenCaptureImageAvailable, so later frames update the cache. Stop clears both the callback
 * and the cache, then stops the provider.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.ScreenCapture;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.Services;

public partial class ScreenCaptureService : ServiceBase, IScreenCaptureService
{
    [ObservableProperty]
    private bool _isStarted;
    private readonly IScreenCaptureProvider _screenCaptureProvider;
    private ScreenCaptureImageAvailableCallback _callback;
    private ScreenCaptureImage _latestScreenCaptureImage;

    public ScreenCaptureService(IBaseServices baseServices, IScreenCaptureProvider screenCaptureProvider)
        : base(baseServices)
    {
        _screenCaptureProvider = screenCaptureProvider;

        // IsStarted follows the provider's own IsStarted, one way, rather than being set by Start
        // or Stop here.
        this.Bind(s => s.IsStarted, _screenCaptureProvider, s => s.IsStarted, BindingMode.OneWay);
    }

    public ScreenCaptureImage GetLatestScreenCaptureImage()
    {
        return _latestScreenCaptureImage;
    }

    private void OnScreenCaptureImageAvailable(ScreenCaptureImage screenCaptureImage)
    {
        // Save for later
        _latestScreenCaptureImage = screenCaptureImage;

        // Send it along if requested (AR Video streaming)
        _callback?.Invoke(_latestScreenCaptureImage);
    }

    /// <summary>
    /// A null callback still starts capture, so GetLatestScreenCaptureImage keeps working. Calling
    /// Start again replaces the stored callback.
    /// </summary>
    public void Start(ScreenCaptureImageAvailableCallback callback)
    {
        _callback = callback;

        // If we have a subscriber or we want to hold on to the latest image
        // start up the capture provider
        _screenCaptureProvider.Start(OnScreenCaptureImageAvailable);
    }

    public void Stop()
    {
        _callback = null;
        // After Stop, GetLatestScreenCaptureImage returns null until a new image arrives.
        _latestScreenCaptureImage = null;
        _screenCaptureProvider.Stop();
    }
}
