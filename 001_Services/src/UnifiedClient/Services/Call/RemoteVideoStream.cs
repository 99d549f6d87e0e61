using AutoMapper;

using CAR = Selrodex.CommunicationsApi.ACS.RazorLib;

using USMC = Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

/// <summary>
/// Windows specific remote video stream.
/// </summary>
/// <seealso cref="Call.VideoStream" />
internal class RemoteVideoStream : VideoStream
{
    #region Member Variables

    /// <summary>
    /// The remote participant who owns the remote video stream.
    /// </summary>
    private readonly RemoteParticipant _remoteParticipant;

    /// <summary>
    /// The underlying communication services remote video stream.
    /// </summary>
    private readonly CAR.IRemoteVideoStream _acsRemoteVideoStream;

    /// <summary>
    /// Indicates whether or not the remote video stream is available.
    /// </summary>
    private bool _isAvailable;

    /// <summary>
    /// Indicates whether or not the remote video stream is being rendered.
    /// </summary>
    private bool _isRendering;

    /// <summary>
    /// Indicates whether or not dispose has been called on the object.
    /// </summary>
    private bool _disposed;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the identifier of the remote video stream.
    /// The Id will be returned as -1 if the item is being displayed as a screen share.
    /// Use the MediaStreamType property to determine if it is a screen share.
    /// </summary>
    /// <value>
    /// The identifier of the remote video stream.
    /// </value>
    public int Id { get; private set; }

    /// <summary>
    /// Gets the identifier of the remote participant that owns the video stream.
    /// </summary>
    /// <value>
    /// The identifier of the remote participant that owns the video stream.
    /// </value>
    public string RemoteParticipantId { get; private set; }

    /// <summary>
    /// Gets the remote video stream info.
    /// </summary>
    /// <value>
    /// The remote video stream info.
    /// </value>
    public USMC.RemoteVideoStreamInfo Info => CreateRemoteVideoStreamInfo();

    #endregion

    #region Construction & Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteVideoStream" /> class.
    /// </summary>
    /// <param name="mapper">The mapper.</param>
    /// <param name="remoteParticipant">The associated remote participant.</param>
    /// <param name="acsRemoteVideoStream">The underlying ACS remote video stream.</param>
    public RemoteVideoStream(IMapper mapper, RemoteParticipant remoteParticipant, CAR.IRemoteVideoStream acsRemoteVideoStream) : base(mapper, acsRemoteVideoStream)
    {
        _remoteParticipant = remoteParticipant;
        _acsRemoteVideoStream = acsRemoteVideoStream;

        _acsRemoteVideoStream.IsAvailableChanged += RemoteVideoStream_IsAvailableChanged;
        _acsRemoteVideoStream.DefaultView.RendererUpdated += RemoteVideoStream_DefaultView_RendererUpdated;

        Id = _acsRemoteVideoStream.Id;
        _isAvailable = _acsRemoteVideoStream.IsAvailable;
        _isRendering = _acsRemoteVideoStream.DefaultView.IsRendering;
        MediaStreamType = mapper.Map<USMC.MediaStreamType>(_acsRemoteVideoStream.MediaStreamType);
        RemoteParticipantId = _remoteParticipant.Id;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources asynchronously.
    /// </summary>
    /// <returns></returns>
    protected override async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            _acsRemoteVideoStream.IsAvailableChanged -= RemoteVideoStream_IsAvailableChanged;
            _acsRemoteVideoStream.DefaultView.RendererUpdated -= RemoteVideoStream_DefaultView_RendererUpdated;

            await base.DisposeAsyncCore().ConfigureAwait(false);

            _disposed = true;
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Handles the IsAvailableChanged event of the RemoteVideoStream control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CAR.RemoteVideoStreamIsAvailableChangedEventArgs"/> instance containing the event data.</param>
    private void RemoteVideoStream_IsAvailableChanged(object? sender, CAR.RemoteVideoStreamIsAvailableChangedEventArgs e)
    {
        _isAvailable = e.IsAvailable;

        _remoteParticipant.RemoteVideoStreamChanged(Id);
    }

    /// <summary>
    /// Handles the RendererUpdated event of the RemoteVideoStream control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CAR.VideoStreamRendererViewRendererUpdatedEventArgs"/> instance containing the event data.</param>
    private void RemoteVideoStream_DefaultView_RendererUpdated(object? sender, CAR.VideoStreamRendererViewRendererUpdatedEventArgs e)
    {
        _isRendering = e.IsRendering;
        _remoteParticipant.RemoteVideoStreamChanged(Id);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Creates the remote video stream information.
    /// </summary>
    /// <returns>The remote video stream information.</returns>
    private USMC.RemoteVideoStreamInfo CreateRemoteVideoStreamInfo()
    {
        return new USMC.RemoteVideoStreamInfo(Id, _isAvailable, _isRendering, this);
    }

    #endregion
}
