namespace Selrodex.UnifiedClient.Services.Call;

using AutoMapper;

using Selrodex.CommunicationsApi.ACS.RazorLib;
using Selrodex.UnifiedClient.Services.Models.Call;
using CommunicationIdentifierKind = Selrodex.UnifiedClient.Services.Models.Call.CommunicationIdentifierKind;
using RemoteParticipantState = Selrodex.UnifiedClient.Services.Models.Call.RemoteParticipantState;

/// <summary>
/// Represents one remote participant in a call.
/// </summary>
internal class RemoteParticipant : IAsyncDisposable
{
    private readonly IMapper _mapper;
    private readonly Call _call;
    private readonly IRemoteParticipant _acsRemoteParticipant;
    private readonly Dictionary<int, RemoteVideoStream> _videoStreams = new Dictionary<int, RemoteVideoStream>();
    private bool _disposed;

    /// <summary>
    /// Gets the remote participant's display name.
    /// </summary>
    public string DisplayName { get; private set; }

    /// <summary>
    /// Gets the remote participant's ID.
    /// </summary>
    public string Id { get; private set; }

    /// <summary>
    /// Gets the remote participant's info.
    /// </summary>
    public RemoteParticipantInfo Info { get { return CreateRemoteParticipantInfo(); } }

    /// <summary>
    /// Gets a value indicating whether the remote participant is muted locally.
    /// </summary>
    public bool IsMuted { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the remote participant is speaking locally.
    /// </summary>
    public bool IsSpeaking { get; private set; }

    /// <summary>
    /// Gets the remote participant's communication identifier kind.
    /// </summary>
    public CommunicationIdentifierKind Kind { get; private set; }

    /// <summary>
    /// Gets the remote participant's state.
    /// </summary>
    public RemoteParticipantState State { get; private set; }

    /// <summary>
    /// Gets a read-only dictionary of video streams that are associated with the remote participant.
    /// </summary>
    public IReadOnlyDictionary<int, RemoteVideoStream> VideoStreams { get { return _videoStreams.AsReadOnly(); } }

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteParticipant"/> class to
    /// represent one remote participant in a call.
    /// </summary>
    /// <param name="mapper">The auto-mapper implementation.</param>
    /// <param name="call">The call that this remote participant is in.</param>
    /// <param name="AcsRemoteParticipant">Defines a remote participant in a video call.</param>
    public RemoteParticipant(IMapper mapper, Call call, IRemoteParticipant AcsRemoteParticipant)
    {
        _mapper = mapper;
        _call = call;
        _acsRemoteParticipant = AcsRemoteParticipant;

        _acsRemoteParticipant.DisplayNameChanged += AcsRemoteParticipant_DisplayNameChanged;
        _acsRemoteParticipant.MutedChanged += AcsRemoteParticipant_MutedChanged;
        _acsRemoteParticipant.SpeakingChanged += AcsRemoteParticipant_SpeakingChanged;
        _acsRemoteParticipant.StateChanged += AcsRemoteParticipant_StateChanged;
        _acsRemoteParticipant.VideoStreamsUpdated += AcsRemoteParticipant_VideoStreamsUpdated;

        DisplayName = _acsRemoteParticipant.DisplayName;
        Id = _acsRemoteParticipant.Id;
        IsMuted = _acsRemoteParticipant.IsMuted;
        IsSpeaking = _acsRemoteParticipant.IsSpeaking;
        State = _mapper.Map<RemoteParticipantState>(_acsRemoteParticipant.State);
        Kind = _mapper.Map<CommunicationIdentifierKind>(_acsRemoteParticipant.Kind);

        foreach (IRemoteVideoStream stream in _acsRemoteParticipant.VideoStreams.Values)
        {
            _videoStreams.Add(stream.Id, new RemoteVideoStream(_mapper, this, stream));
        }
    }

    /// <summary>
    /// Enables asynchronous dispose.
    /// </summary>
    /// <returns> A <see cref="ValueTask"/> representing the asynchronous operation.</returns>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Perform the asynchronous dispose.
    /// </summary>
    /// <returns> A <see cref="ValueTask"/> representing the asynchronous operation.</returns>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            foreach (RemoteVideoStream stream in _videoStreams.Values)
            {
                await stream.DisposeAsync();
            }

            _videoStreams.Clear();

            if (_acsRemoteParticipant != null)
            {
                _acsRemoteParticipant.DisplayNameChanged -= AcsRemoteParticipant_DisplayNameChanged;
                _acsRemoteParticipant.MutedChanged -= AcsRemoteParticipant_MutedChanged;
                _acsRemoteParticipant.SpeakingChanged -= AcsRemoteParticipant_SpeakingChanged;
                _acsRemoteParticipant.StateChanged -= AcsRemoteParticipant_StateChanged;
                _acsRemoteParticipant.VideoStreamsUpdated -= AcsRemoteParticipant_VideoStreamsUpdated;
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Mutes this remote participant.
    /// </summary>
    /// <returns>Async task.</returns>
    public async Task MuteAsync()
    {
        await _acsRemoteParticipant.MuteAsync();
    }

    /// <summary>
    /// Start the spotlight of a remote participant. 
    /// </summary>
    /// <returns>Async task.</returns>
    /// <remarks>May require Microsoft Teams license.</remarks>
    public async Task StartSpotlightAsync()
    {
        await _acsRemoteParticipant.StartSpotlightAsync();
    }

    /// <summary>
    /// Stop the spotlight of a remote participant.
    /// </summary>
    /// <returns>Async task.</returns>
    /// <remarks>May require Microsoft Teams license.</remarks>
    public async Task StopSpotlightAsync()
    {
        await _acsRemoteParticipant.StopSpotlightAsync();
    }

    private void AcsRemoteParticipant_DisplayNameChanged(object sender, DisplayNameChangedEventArgs e)
    {
        if (_acsRemoteParticipant != null)
        {
            DisplayName = _acsRemoteParticipant.DisplayName;

            _call.HandleRemoteParticipantUpdated(Id);
        }
    }

    private void AcsRemoteParticipant_StateChanged(object sender, RemoteParticipantStateChangedEventArgs e)
    {
        if (_acsRemoteParticipant != null)
        {
            State = _mapper.Map<RemoteParticipantState>(e.State);

            _call.HandleRemoteParticipantUpdated(Id);
        }
    }

    private void AcsRemoteParticipant_MutedChanged(object sender, RemoteParticipantMutedChangedEventArgs e)
    {
        if (_acsRemoteParticipant != null && IsMuted != e.IsMuted)
        {
            IsMuted = e.IsMuted;

            if (IsMuted)
            {
                IsSpeaking = false;
            }
            else
            {
                IsSpeaking = _acsRemoteParticipant.IsSpeaking;
            }

            _call.HandleRemoteParticipantUpdated(Id);
        }
    }

    private void AcsRemoteParticipant_SpeakingChanged(object sender, RemoteParticipantSpeakingChangedEventArgs e)
    {
        if (_acsRemoteParticipant != null)
        {
            bool isSpeaking = e.IsSpeaking && !IsMuted;

            if (isSpeaking != IsSpeaking)
            {
                IsSpeaking = e.IsSpeaking;

                _call.HandleRemoteParticipantUpdated(Id);
            }
        }
    }

    private async void AcsRemoteParticipant_VideoStreamsUpdated(object sender, VideoStreamsUpdatedEventArgs e)
    {
        var changed = false;

        foreach (IRemoteVideoStream stream in e.Removed)
        {

            if (_videoStreams.TryGetValue(stream.Id, out var remoteVideoStream))
            {
                await remoteVideoStream.DisposeAsync();

                _videoStreams.Remove(remoteVideoStream.Id);

                changed = true;
            }
        }

        foreach (IRemoteVideoStream stream in e.Added)
        {
            var remoteVideoStream = new RemoteVideoStream(_mapper, this, stream);
            _videoStreams.Add(remoteVideoStream.Id, remoteVideoStream);

            changed = true;
        }

        if (changed)
        {
            _call.HandleRemoteVideoStreamsUpdated(Id);
        }
    }

    internal void RemoteVideoStreamChanged(int remoteVideoStreamId)
    {
        if (_videoStreams.ContainsKey(remoteVideoStreamId))
        {
            _call.HandleRemoteVideoStreamsUpdated(Id);
        }
    }

    private RemoteParticipantInfo CreateRemoteParticipantInfo()
    {
        List<RemoteVideoStreamInfo> remoteVideoStreams = new List<RemoteVideoStreamInfo>();

        foreach (RemoteVideoStream stream in _videoStreams.Values)
        {
            remoteVideoStreams.Add(stream.Info);
        }

        return new RemoteParticipantInfo(Id,
                                         DisplayName,
                                         IsMuted,
                                         IsSpeaking,
                                         State,
                                         Kind,
                                         remoteVideoStreams);
    }
}
