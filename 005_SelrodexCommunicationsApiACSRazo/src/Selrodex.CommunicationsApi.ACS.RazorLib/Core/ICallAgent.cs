namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ICallAgent
{
    /// <summary>
    /// The corresponding <see cref="ICallClient"/>.
    /// </summary>
    ICallClient CallClient { get; }

    /// <summary>
    /// The display name of the local user.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Collection of active calls.
    /// </summary>
    IReadOnlyCollection<ICall> Calls { get; }

    CallRecordingOptions CallRecordingOptions { get; }

    CaptionTranslationOptions CaptionTranslationOptions { get; }

    CustomClosedCaptionsOptions CustomClosedCaptionsOptions { get; }

    ParticipantControlOptions ParticipantControlOptions { get; }

    /// <summary>
    /// Collection of incoming calls related to the current local participant.
    /// </summary>
    IReadOnlyCollection<IIncomingCall> IncomingCalls { get; }

    string TenantId { get; set; }

    /// <summary>
    /// Required for start call, and join group operations.
    /// </summary>
    CommunicationIdentifier UserId { get; }

    event EventHandler CallsCollectionChanged;

    event EventHandler IncomingCallsCollectionChanged;

    event EventHandler<IncomingCallEventArgs> IncomingCall;

    event EventHandler? DisposeStarted;

    /// <summary>
    /// Start one-to-one call.
    /// </summary>
    /// <param name="userId">mri containing teams, or acs id</param>
    Task<ICall> StartCallAsync(CommunicationIdentifier userId, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null);

    /// <summary>
    /// Start one-to-many call.
    /// </summary>
    Task<ICall> StartCallAsync(CommunicationIdentifier[] userIds, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null);

    /// <summary>
    /// Join a group call.
    /// </summary>
    Task<ICall> JoinGroupCallAsync(string groupId, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null);

    /// <summary>
    /// Join a Teams meeting.
    /// </summary>
    /// <seealso href="https://docs.microsoft.com/azure/communication-services/resources/faq/#how-can-i-add-users-to-an-existing-call"/>
    /// <seealso href="https://stackoverflow.com/a/67896120"/>
    Task<ICall> JoinTeamsMeetingAsync(string teamsMeetingLink, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null);

    //(Share the RoomId of the call with others to allow them to join the call.)
    //Join a Room.
    Task<ICall> JoinRoomAsync(string roomId, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null);

    Task HandlePushNotificationAsync(string incomingCallContext);

    void SetCallRecordingEnabled(bool enabled);

    void SetClosedCaptionsTranslationEnabled(bool enabled);

    void SetParticipantControlOptions(ParticipantControlOptions options);

    Task ShutdownAsync();
}
