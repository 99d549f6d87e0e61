/*
 * Renders a video stream into an element and keeps that element attached to whichever stream view
 * model the parent passes in. After each render, SetContainerAsync attaches the current stream
 * only if it differs from the last one attached, and reports the first attachment through
 * OnVideoChanged(true). When the injected view model reports a feature flag as on, the container
 * stays hidden and the first attachment waits for a one-shot timer that fires one second after the
 * first render; later renders then attach directly. Disposal stops the timer, unsubscribes from
 * pan/zoom updates, clears the container and reports false if a video was attached.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    /// <summary>
    /// VideoTile - displays a video
    /// </summary>
    public partial class VideoTile : NowComponent, IAsyncDisposable
    {
        /// <summary>
        /// Sets the streams for local and remote video.
        /// </summary>
        [Parameter]
        public IVideoStreamViewModel? VideoStreamViewModel { get; set; }

        /// <summary>
        /// For video stream pan/zoom control.
        /// </summary>
        [Parameter]
        public IStreamPanZoomViewModel? StreamPanZoomViewModel { get; set; }

        [Parameter]
        public bool EnableZoom { get; set; }

        /// <summary>
        ///  Reference to the video container to house the video.
        /// </summary>
        private ElementReference videoContainer = new();

        [Inject]
        private IVideoTileViewModel _videoTileViewModel { get; set; }

        [Parameter]
        public string Id { get; set; } = string.Empty;

        [Parameter]
        public EventCallback<bool> OnVideoChanged { get; set; }

        [Parameter]
        public string BorderRadiusStyle { get; set; } = "border-radius: 8px;";

        /// <summary>
        /// While the flag is on and no video has been attached yet, the container is hidden with
        /// display none, keeping the border radius. Otherwise the style is just the border radius,
        /// or an empty string when that parameter is null.
        /// </summary>
        private string VideoContainerStyle 
        {
            get
            {
                if (_iosSquishedVideoBugFixEnabled && !_videoCreated)
                {
                    return $"display: none; {BorderRadiusStyle}";
                }

                return BorderRadiusStyle ?? "";
            }
        }

        /// <summary>
        /// The video stream view model used as the source for the video rendered in videoContainer.
        /// These parameters are to tell us when we need to update videoContainer's contents.
        /// </summary>
        private IVideoStreamViewModel? _videoStreamViewModelUsedInContainer = default;
        /// <summary>
        /// Set on the first attachment and cleared on dispose. It controls both OnVideoChanged
        /// notifications and whether the container is hidden.
        /// </summary>
        private bool _videoCreated = false;
        private bool _iosSquishedVideoBugFixEnabled = false;
        /// <summary>
        /// Becomes true only after the timer callback has attached the container. Until then, with
        /// the flag on, OnAfterRenderAsync does not attach anything.
        /// </summary>
        private bool _initialVideoRenderCompleted = false;
        private System.Threading.Timer? _timer = null;

        private const int SetContainerDelayMs = 1000;

        protected override async Task OnInitializedAsync()
        {
            InitializeTracking("call", "shared", "videoTile");

            _iosSquishedVideoBugFixEnabled = await _videoTileViewModel.GetIOSSquishedVideoBugFixFeatureEnabledAsync();

            if (_iosSquishedVideoBugFixEnabled)
            {
                // The timer is created with no due time, so it never fires until
                // OnAfterRenderAsync arms it on the first render.
                _timer = new System.Threading.Timer(async (state) =>
                {
                    await OnTimerElapsedAsync();
                });
            }

            if (StreamPanZoomViewModel is not null)
            {
                StreamPanZoomViewModel.PanZoomUpdated += StreamPanZoomViewModel_PanZoomUpdated;
            }

            // Screen-sharing streams are switched to Fit scaling once, during initialization.
            if (VideoStreamViewModel is not null && VideoStreamViewModel.MediaStreamType == MediaStreamType.ScreenSharing)
            {
                await VideoStreamViewModel.SetScalingModeAsync(ScalingMode.Fit);
            }
        }

        protected override void OnParametersSet()
        {
            // Forces a rerender when a different stream arrives, so that OnAfterRenderAsync runs
            // and attaches it.
            if (VideoStreamViewModel is not null && !VideoStreamViewModel.HasSameStream(_videoStreamViewModelUsedInContainer))
            {
                StateHasChanged();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && _iosSquishedVideoBugFixEnabled)
            {
                // Arms a single firing after SetContainerDelayMs (1000 ms). Timeout.Infinite as
                // the period means it never repeats.
                _timer?.Change(SetContainerDelayMs, Timeout.Infinite);
            }

            if (!_iosSquishedVideoBugFixEnabled || _initialVideoRenderCompleted)
            {
                await SetContainerAsync();
            }
        }

        public async ValueTask DisposeAsync()
        {
            // The timer is disposed first, so no delayed attach can start during teardown.
            _timer?.Dispose();
            _timer = null;

            if (StreamPanZoomViewModel is not null)
            {
                StreamPanZoomViewModel.PanZoomUpdated -= StreamPanZoomViewModel_PanZoomUpdated;
            }

            if (VideoStreamViewModel is not null)
            {
                await VideoStreamViewModel.ClearContainerAsync(videoContainer);

                if (_videoCreated)
                {
                    if (OnVideoChanged.HasDelegate)
                    {
                        await OnVideoChanged.InvokeAsync(false);
                    }

                    _videoCreated = false;
                }
            }

            Dispose();
        }

        private void StreamPanZoomViewModel_PanZoomUpdated(object? sender, EventArgs e)
        {
            InvokeStateHasChanged();
        }

        private async Task OnTimerElapsedAsync() 
        {
            // The timer callback runs off the renderer's context, so InvokeAsync moves the work
            // onto the component's dispatcher before it touches the element reference or state.
            await InvokeAsync(async () =>
            {
                await SetContainerAsync();

                _initialVideoRenderCompleted = true;
                // The rerender recomputes VideoContainerStyle, which reveals the container once a
                // video has been attached.
                InvokeStateHasChanged();
            });
        }

        private async Task SetContainerAsync()
        {
            if (VideoStreamViewModel is not null && !VideoStreamViewModel.HasSameStream(_videoStreamViewModelUsedInContainer))
            {
                // The stream is recorded before the awaited attach, so a render that happens
                // during the await sees it as already in use and does not attach it a second time.
                _videoStreamViewModelUsedInContainer = VideoStreamViewModel;

                await VideoStreamViewModel.SetContainerAsync(videoContainer);

                if (!_videoCreated)
                {
                    if (OnVideoChanged.HasDelegate)
                    {
                        await OnVideoChanged.InvokeAsync(true);
                    }

                    _videoCreated = true;
                }
            }
        }
    }
}
