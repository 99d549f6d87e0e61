using AutoMapper;

using Microsoft.AspNetCore.Components;

using CAR = Selrodex.CommunicationsApi.ACS.RazorLib;
using USMC = Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

/// <summary>
/// Windows specific video stream renderer view.
/// </summary>
/// <seealso cref="IVideoStreamRendererView" />
/// <seealso cref="System.IAsyncDisposable" />
internal class VideoStreamRendererView : IVideoStreamRendererView, IAsyncDisposable
{
    #region Member Variables

    /// <summary>
    /// The object used to map between domain models and acs models.
    /// </summary>
    private readonly IMapper _mapper;

    /// <summary>
    /// The underlying communication services renderer view.
    /// </summary>
    private readonly CAR.IVideoStreamRendererView _acsVideoStreamRendererView;

    /// <summary>
    /// Indicates whether or not dispose has been called on the object.
    /// </summary>
    private bool _disposed;

    #endregion

    #region Events

    /// <summary>
    /// Occurs when rendering began or ended.
    /// </summary>
    public event EventHandler<IsRenderingChangedEventArgs>? IsRenderingChanged;

    #endregion

    #region Properties

    /// <summary>
    /// Indicates whether video is mirrored or not.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if video is mirrored; otherwise, <see langword="false"/>.
    /// </value>
    public bool IsMirrored => _acsVideoStreamRendererView.IsMirrored;

    /// <summary>
    /// Indicates whether the view is rendering or not.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if this instance is rendering; otherwise, <see langword="false"/>.
    /// </value>
    public bool IsRendering => _acsVideoStreamRendererView.IsRendering;

    /// <summary>
    /// Gets scaling mode for displaying the raw media stream, possible values: “Stretch”, “Crop”, and “Fit”.
    /// </summary>
    /// <value>
    /// The scaling mode for the raw media stream.
    /// </value>
    public USMC.ScalingMode ScalingMode => _mapper.Map<USMC.ScalingMode>(_acsVideoStreamRendererView.ScalingMode);

    #endregion

    #region Construction & Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoStreamRendererView" /> class.
    /// </summary>
    /// <param name="mapper">The mapper.</param>
    /// <param name="acsVideoStreamRendererView">The acs video stream renderer view.</param>
    public VideoStreamRendererView(IMapper mapper, CAR.IVideoStreamRendererView acsVideoStreamRendererView)
    {
        _mapper = mapper;
        _acsVideoStreamRendererView = acsVideoStreamRendererView;

        _acsVideoStreamRendererView.RendererUpdated += AcsVideoStreamRendererView_RendererUpdated;
    }

    /// <summary>
    /// Performs the task needed to clean up resources used by the component asynchronously.
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous dispose operation.
    /// </returns>
    public async ValueTask DisposeAsync()
    {
        // Perform async cleanup.
        await DisposeAsyncCore().ConfigureAwait(false);

        // Suppress finalization.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources asynchronously.
    /// </summary>
    /// <returns></returns>
    protected virtual ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            _acsVideoStreamRendererView.RendererUpdated -= AcsVideoStreamRendererView_RendererUpdated;
            _disposed = true;
        }

        return ValueTask.CompletedTask;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Handles the RendererUpdated event of the acs VideoStreamRendererView control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CAR.VideoStreamRendererViewRendererUpdatedEventArgs" /> instance containing the event data.</param>
    private void AcsVideoStreamRendererView_RendererUpdated(object? sender, CAR.VideoStreamRendererViewRendererUpdatedEventArgs e)
    {
        IsRenderingChanged?.Invoke(this, new IsRenderingChangedEventArgs(e.IsRendering));
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Sets the container element reference asynchronously.
    /// </summary>
    /// <param name="elementReference">The element reference.</param>
    public async Task SetContainerAsync(ElementReference elementReference)
    {
        if (_acsVideoStreamRendererView.IsRendering)
        {
            await _acsVideoStreamRendererView.AddToVideoContainerAsync(elementReference);
        }
    }

    /// <summary>
    /// Clears the container element reference asynchronously.
    /// </summary>
    /// <param name="elementReference">The element reference.</param>
    public async Task ClearContainerAsync(ElementReference elementReference)
    {
        if (_acsVideoStreamRendererView.IsRendering)
        {
            await _acsVideoStreamRendererView.RemoveFromVideoContainerAsync(elementReference);
        }
    }

    /// <summary>
    /// Sets the scaling mode asynchronously.
    /// </summary>
    /// <param name="scalingMode">The scaling mode.</param>
    public async Task SetScalingModeAsync(USMC.ScalingMode scalingMode)
    {
        if (_acsVideoStreamRendererView.IsRendering)
        {
            await _acsVideoStreamRendererView.UpdateScalingModeAsync(_mapper.Map<CAR.ScalingMode>(scalingMode));
        }
    }

    #endregion
}
