using AutoMapper;

using CAR = Selrodex.CommunicationsApi.ACS.RazorLib;

using USMC = Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

/// <summary>
/// Windows specific video stream.
/// </summary>
/// <seealso cref="IVideoStream" />
/// <seealso cref="System.IAsyncDisposable" />
internal abstract class VideoStream : IVideoStream, IAsyncDisposable
{
    #region Member Variables

    /// <summary>
    /// The underlying communication services video stream.
    /// </summary>
    protected readonly CAR.IVideoStream _acsVideoStream;

    /// <summary>
    /// The mapper used for mapping between domain models and Acs models.
    /// </summary>
    protected readonly IMapper _mapper;

    /// <summary>
    /// The default renderer view.
    /// </summary>
    protected readonly VideoStreamRendererView _defaultView;

    /// <summary>
    /// Indicates whether or not dispose has been called on the object.
    /// </summary>
    private bool _disposed;

    #endregion

    #region Properties

    /// <summary>
    /// Access the the default renderer view.
    /// </summary>
    /// <value>
    /// The default renderer view.
    /// </value>
    public IVideoStreamRendererView DefaultView => _defaultView;

    /// <summary>
    /// Gets the the media stream type.
    /// </summary>
    /// <value>
    /// The media stream type.
    /// </value>
    public USMC.MediaStreamType MediaStreamType { get; init; }

    #endregion

    #region Construction & Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoStream" /> class.
    /// </summary>
    /// <param name="mapper">The object used to map between domain models and acs models.</param>
    /// <param name="acsVideoStream">The underlying acs video stream.</param>
    protected VideoStream(IMapper mapper, CAR.IVideoStream acsVideoStream)
    {
        _mapper = mapper;
        _acsVideoStream = acsVideoStream;
        _defaultView = new VideoStreamRendererView(mapper, acsVideoStream.DefaultView);
        MediaStreamType = _mapper.Map<USMC.MediaStreamType>(_acsVideoStream.MediaStreamType);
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
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            await _defaultView.DisposeAsync().ConfigureAwait(false);
            _disposed = true;
        }
    }

    #endregion
}
