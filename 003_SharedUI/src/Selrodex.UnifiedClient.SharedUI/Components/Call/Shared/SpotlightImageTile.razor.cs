/*
 * Renders a spotlighted image tile from an injected view model: a loader while the view model is
 * busy, then the image once it has a non-empty source, and an error overlay that is hidden by
 * adding a display-none rule to its style. OnInitialized binds and initializes the view model for
 * SpotlightId and subscribes to its notifications. After the first render, if there is still no
 * image and no load error, a timer polls every 500 ms until an image string appears. The image's
 * onload stops polling, may raise OnVideoChanged with true, and starts the image stream. The
 * image's onerror, or a matching failure notification, shows the overlay. Dispose stops the timer,
 * unsubscribes and disposes the view model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;


/// <summary>
/// This component is a tile that displays an image on a light gray background.
/// </summary>
public class SpotlightImageTile : NowComponent, IDisposable
{
    /// <summary>
    /// Appended to ErrorPosition to hide the overlay. The overlay element stays in the tree, and
    /// ClearError and LoadError only switch its style between hidden and shown.
    /// </summary>
    private const string Hide = "display: none !important;";
    private const string ImageBackground = "background-color: var(--mud-palette-gray-light);";
    /// <summary>
    /// Places the overlay over the whole tile and centres its icon and text, so it covers the image
    /// area when shown.
    /// </summary>
    private const string ErrorPosition = "position: absolute; top: 0px; left: 0px; width: 100%; height: 100%; display: flex; justify-content: center; align-items: center;";

    #region Parameters
    [Parameter]
    public string Id { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public string SpotlightId { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<bool> OnVideoChanged { get; set; }

    [Parameter]
    public ScalingMode ScalingMode { get; set; }

    [Parameter]
    public string BorderRadiusStyle { get; set; } = "border-radius: 8px;";
    #endregion Parameters

    #region Injected
    [Inject]
    private ISpotlightImageViewModel spotlightImageViewModel { get; set; } = default!; // This will always be resolved by the framework as long as it is registered in DI.

    #endregion Injected
    #region Fields

    /// <summary>
    /// Starts hidden. OnInitialized shows it at once when the view model already reports a load
    /// error.
    /// </summary>
    private string _errorStyle = ErrorPosition + Hide;
    private string _errorIcon = string.Empty;
    #endregion Fields

    /// <summary>
    /// Only ScalingMode.Fit maps to Contain, which keeps the whole image visible. Every other
    /// value, including the default, crops with Cover.
    /// </summary>
    private ObjectFit _imageFit
    {
        get
        {
            return ScalingMode switch
            {
                ScalingMode.Fit => ObjectFit.Contain,
                _ => ObjectFit.Cover,
            };
        }
    }

    /// <summary>
    /// Turns an empty string into null, so the render branch and StopCheckingStatus need only a
    /// null check.
    /// </summary>
    private string? TheImage 
    {
        get
        {
            return (string.IsNullOrEmpty(spotlightImageViewModel.SpotlightedImageDM.Image) ? null: spotlightImageViewModel.SpotlightedImageDM.Image);
        }
    }

    private string ErrorText
    {
        get
        {
            // Access denied gets its own message. Any other status falls back to the generic image
            // error text.
            if (spotlightImageViewModel != null && spotlightImageViewModel.SpotlightedImageDM.LoadStatus == SpotlightImageLoadStatusDM.AccessDenied)
                return Strings.ErrorLoadingSpotlightImage_AccessDenied;
            return Strings.ErrorLoadingImage;
        }
    }

    /// <summary>
    /// Renders a loader while busy, the image once available, and the error overlay.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The loader takes priority: while busy, no image is rendered even if a source exists. The
        // error div below is still emitted.
        if (spotlightImageViewModel.IsBusy)
        {
            builder.OpenComponent<Selrodex.UnifiedClient.SharedUI.Shared.IndeterminateLoader>(0);
            builder.CloseComponent();
        }
        else if (TheImage != null)
        {
            builder.OpenComponent<MudImage>(1);
            builder.AddComponentParameter(2, "id", Id);
            builder.AddComponentParameter(3, "Src", TheImage);
            builder.AddComponentParameter(4, "Style", "height: 100%; width: 100%; " + ImageBackground);
            builder.AddComponentParameter(5, "Fluid", true);
            builder.AddComponentParameter(6, "ObjectFit", _imageFit);
            builder.AddComponentParameter(7, "ObjectPosition", ObjectPosition.Center);
            // These delegates drive the tile's state. onload stops polling and starts the stream,
            // and onerror shows the overlay.
            builder.AddComponentParameter(8, "onload", new Action(OnLoadComplete));
            builder.AddComponentParameter(9, "onerror", new Action(LoadError));
            builder.CloseComponent();
        }

        // Emitted on every render whatever branch ran above, so changing _errorStyle alone is
        // enough to show or hide the error.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "style", _errorStyle);
        builder.OpenComponent<MudStack>(12);
        builder.AddComponentParameter(13, "Row", false);
        builder.AddComponentParameter(14, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(15, "Spacing", 2);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudIcon>(17);
            stack.AddComponentParameter(18, "Icon", _errorIcon);
            stack.AddComponentParameter(19, "Size", MudBlazor.Size.Large);
            stack.AddComponentParameter(20, "Style", "font-size: 3rem;");
            stack.CloseComponent();
            stack.AddMarkupContent(21, "\r\n        ");
            stack.OpenComponent<MudText>(22);
            stack.AddComponentParameter(23, "Typo", Typo.h5);
            stack.AddComponentParameter(24, "Style", "font-weight: bold;");
            stack.AddComponentParameter(25, "Color", MudBlazor.Color.Default);
            stack.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, ErrorText)));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The place where the post-construction logic of the instance is performed.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("call", "shared", "spotlightImageTile");
        SetBindingContext(spotlightImageViewModel);
        // Initialize runs before the load-error check, so that check reads the state the view
        // model holds for this SpotlightId.
        spotlightImageViewModel.Initialize(SpotlightId);
        spotlightImageViewModel.NotificationRaised += HandleNotificationRaised;

        if (spotlightImageViewModel.SpotlightedImageDM.LoadError)
        {
            // Lock icon for access denied, otherwise the hidden-image icon. This is the same
            // choice LoadError makes.
            _errorIcon = spotlightImageViewModel.SpotlightedImageDM.LoadStatus == SpotlightImageLoadStatusDM.AccessDenied ? Icons.Material.Filled.Lock : Icons.Material.Filled.HideImage;
            _errorStyle = ErrorPosition;
        }
    }

    /// <summary>
    /// Performs cleanup on the object.
    /// </summary>
    public new void Dispose()
    {
        // Passing false skips StateHasChanged while the component is being torn down.
        StopCheckingStatus(false);
        _timer?.Dispose();

        spotlightImageViewModel.NotificationRaised -= HandleNotificationRaised;
        spotlightImageViewModel?.Dispose();
        base.Dispose();
    }

    #region Notification Handle
    /// <summary>
    /// Allows the caller (Blazor component) to do post-render logic.
    /// </summary>
    /// <param name="firstRender">True if this method was called as a result of the component's first render cycle.</param>
    protected override void OnAfterRender(bool firstRender)
    {
        // Polling starts only on the first render, and only when there is neither an image source
        // nor an error. An image already present is handled by its onload instead.
        if (firstRender
                 && string.IsNullOrEmpty(spotlightImageViewModel.SpotlightedImageDM.Image)
                 && !spotlightImageViewModel.SpotlightedImageDM.LoadError)
        {
            StartCheckingStatus();
        }
    }

    /// <summary>
    /// First stops polling, which clears busy and hides the overlay. It then lets the parent
    /// restore its video, if a handler is set, and finally starts the stream for Id.
    /// </summary>
    private async void OnLoadComplete()
    {
        StopCheckingStatus();
        if (OnVideoChanged.HasDelegate)
        {
            //make sure the video is restored back, if the image didnt replace it because the image could take a bit
            await OnVideoChanged.InvokeAsync(true);
        }

        await spotlightImageViewModel.StartSpotlightImageStreamAsync(Id);
    }

    private System.Threading.Timer? _timer = null;

    private void StartCheckingStatus()
    {
        if (_timer == null)
        {
            TimerCallback tcb = CheckLoadStatus;
            // The first tick comes after 500 ms, then one every 500 ms. A later call reuses this
            // timer through Change instead of creating a second one.
            _timer = new System.Threading.Timer(tcb, null, 500, 500);
        }
        else
        {
            _timer.Change(500, 500);
        }
    }

    private void StopCheckingStatus(bool doRefresh = true)
    {
        if (_timer != null)
        {
            // An infinite due time and period pause the timer without disposing it, so
            // StartCheckingStatus can resume it.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        // Clearing IsBusy moves the next render from the loader to the image branch.
        spotlightImageViewModel.IsBusy = false;

        if (TheImage != null)
        {
            //to get rid of the template once we got a successful image, so its not hidden under the image when the image has transparency
            ClearError();
        }
        if (doRefresh)
        {
            StateHasChanged();
        }
    }

    private void CheckLoadStatus(object? stateInfo)
    {
        // The timer callback runs off the renderer's context. It goes through InvokeAsync because
        // StopCheckingStatus calls StateHasChanged.
        if (!string.IsNullOrEmpty(spotlightImageViewModel.SpotlightedImageDM.Image))
        {
            InvokeAsync(() => { StopCheckingStatus(); });
        }
    }

    /// <summary>
    /// Pauses polling without its own refresh, because this method renders once after setting the
    /// icon and showing the overlay.
    /// </summary>
    private void LoadError()
    {
        StopCheckingStatus(false);
        _errorIcon = spotlightImageViewModel.SpotlightedImageDM.LoadStatus == SpotlightImageLoadStatusDM.AccessDenied ? Icons.Material.Filled.Lock : Icons.Material.Filled.HideImage;
        _errorStyle = ErrorPosition;
        StateHasChanged();
    }

    private void ClearError()
    {
        _errorStyle = ErrorPosition + Hide;
        StateHasChanged();
    }

    private void HandleNotificationRaised(NotificationArgs<SpotlightImageCodeDM, object?> args)
    {
        if (args.Code == SpotlightImageCodeDM.CallSpotlightImageFailedToLoad)
        {
            if (args.Payload is SpotlightedImageDM spotlightedImageDM)
            {
                // A failure payload is acted on only when both its ImageId and SpotlightId match
                // the image this tile's view model currently holds.
                if (spotlightedImageDM.ImageId == spotlightImageViewModel.SpotlightedImageDM.ImageId
                  &&
                    spotlightedImageDM.SpotlightId == spotlightImageViewModel.SpotlightedImageDM.SpotlightId)
                {
                    LoadError();
                }
            }
        }
    }

    #endregion Notification Handle
}
