/*
 * Coordinates remote image capture between call participants over data channel 2000. When a call
 * connects, the service registers a channel handler, asks every peer for its capabilities and
 * announces its own; the answers fill RemoteCaptureSupported, keyed by sender id. On the
 * requesting side, RequestRemoteSnapshotAsync sends SnapshotRequested and waits on a completion
 * source. An incoming SnapshotUploading or SnapshotCaptureFailed resolves it, and a timer or a
 * disconnect cancels it; later SnapshotCompleted or SnapshotUploadFailed replies update
 * CurrentRemoteUploads and raise RemoteCaptureMessage for the UI. On the capturing side, an
 * accepted request becomes CurrentLocalSnapshot and is handed to the app as an
 * ImageCaptureMessage, then moves through CurrentLocalUploads as local capture and upload messages
 * arrive, with each step reported back to the requester.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.CommunicationsApi.ACS.RazorLib;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Graph;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using MediaStreamType = Selrodex.UnifiedClient.Services.Models.Call.MediaStreamType;
using CallState = Selrodex.UnifiedClient.Services.Models.Call.CallState;
using CommunicationIdentifierKind = Selrodex.CommunicationsApi.ACS.RazorLib.CommunicationIdentifierKind;

namespace Selrodex.UnifiedClient.Services.Services.Call;

public partial class RemoteCaptureService : ServiceBase, IRemoteCaptureService, IRecipient<ImageCaptureMessage>, IRecipient<ContentManagementMessage>, IRecipient<CallMessage>, IRecipient<AppConfigurationMessage>
{
    /// <summary>
    /// The handler registration and every outgoing send use this id, so all peers must use the same
    /// value for messages to reach this service.
    /// </summary>
    public const int RemoteSnapshotDataChannelId = 2000;       // id for data channel messages
    /// <summary>
    /// Passed to Timer as the due time in milliseconds, so the requester waits 5000 ms (five
    /// seconds) for an uploading or failure reply before the request is canceled.
    /// </summary>
    private const int RemoteSnapshotTimerSeconds = 5000;       // time to wait for the entire remote snapshot
    /// <summary>
    /// Swapped in through Timer.Change when the remote side reports it is prompting for location,
    /// so the wait restarts with 15000 ms.
    /// </summary>
    private const int RemoteSnapshotLocationTimerSeconds = 15000; // when we are prompting for location, allow up to 15 seconds

    #region Properties
    /// <summary>
    /// Set from the "RemoteImageCapture" feature check once configuration arrives. It gates both
    /// sending requests and accepting them, and it is advertised to peers in capability responses.
    /// </summary>
    [ObservableProperty]
    private bool _remoteCaptureEnabled;

    /// <summary>
    /// HandleCaptureRequestAsync rejects new requests while this is non-null. It is cleared when
    /// the local capture succeeds or fails, or when the call disconnects.
    /// </summary>
    [ObservableProperty]
    private RemoteCaptureAction? _currentLocalSnapshot; // the snapshot request from another user that we are capturing in this instance

    /// <summary>
    /// Captures other participants are uploading for us. An entry is added on SnapshotUploading and
    /// removed on SnapshotCompleted, on SnapshotUploadFailed, or when that participant leaves the
    /// call.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<RemoteCaptureAction> _currentRemoteUploads = new();

    /// <summary>
    /// Captures taken here for other participants that are waiting for upload. Upload results are
    /// matched to them by the CaptureUuid in their KnowledgeCollectionContext.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<RemoteCaptureAction> _currentLocalUploads = new();
    #endregion

    private readonly ICallService _callService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly ILogger _logger;
    /// <summary>
    /// Taken from the call service on connect and dropped on disconnect; both send paths do nothing
    /// while it is null.
    /// </summary>
    private IDataChannel? _dataChannel; // current instance of the data channel

    /// <summary>
    /// Non-null only while a RequestRemoteSnapshotAsync call is pending, and that is what refuses a
    /// second concurrent request.
    /// </summary>
    private TaskCompletionSource<bool>? _remoteSnapshotCompletionSource; // task completion source for the entire conversation with remote user
    private Timer? _remoteSnapshotTimer; // timer to protect against errors

    /// <summary>
    /// Incoming SnapshotPromptingForLocation messages must carry this id to extend the timer.
    /// </summary>
    [ObservableProperty]
    private string? _currentRemoteSnapshotUuid; // the unique id of the snapshot request to a remote user that we are waiting for

    /// <summary>
    /// Values come from CapabilitiesResponse messages. Mutating the dictionary raises no change
    /// notification, so OnPropertyChanged is raised by hand after each change.
    /// </summary>
    [ObservableProperty]
    private ConcurrentDictionary<string, bool> _remoteCaptureSupported = new(); // track which participants support remote capture

    public RemoteCaptureService(ICallService callService, IAppConfigurationService appConfigurationService, ILogger<RemoteCaptureService> logger, IBaseServices baseServices) : base(baseServices)
    {
        _callService = callService;
        _appConfigurationService = appConfigurationService;
        _logger = logger;

        // Subscribes every IRecipient interface this class implements, so the four Receive
        // overloads get messenger traffic from here on.
        MessengerService.RegisterAll(this);
    }

    // will return true if successful or false if a remote snapshot could not be taken
    public async Task<bool> RequestRemoteSnapshotAsync(string participantId, string guestToken, MediaStreamType streamType)
    {
        // Returns false without sending anything if remote capture is off, another request is
        // pending, or the participant never reported support. A participant with no capability
        // entry fails TryGetValue and counts as unsupported.
        var supported = false; 
        if (RemoteCaptureEnabled && _remoteSnapshotCompletionSource == null && RemoteCaptureSupported.TryGetValue(participantId, out supported) && supported)
        {
            try
            {
                _remoteSnapshotCompletionSource = new TaskCompletionSource<bool>();
                // The requester keeps this id so replies can be matched to this request, and the
                // capturing side echoes it in every message about the capture.
                CurrentRemoteSnapshotUuid = Guid.NewGuid().ToString(); // start a new Capture UUID unique to this collaboration
                await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotRequested, CurrentRemoteSnapshotUuid, participantId, "", "", guestToken, null, streamType);

                // A period of -1 makes the timer fire once. On expiry it cancels the completion
                // source, the await below throws TaskCanceledException, the catch logs it, and the
                // method returns false.
                _remoteSnapshotTimer = new Timer((o) =>
                {
                    _remoteSnapshotCompletionSource?.TrySetCanceled();  // trigger a TaskCanceledException below - it handles the full loop of the request
                }, null, RemoteSnapshotTimerSeconds, -1);

                // Resolved true by SnapshotUploading and false by SnapshotCaptureFailed in
                // HandleSnapshotMessageAsync. True means the remote side has started uploading,
                // not that the upload has finished.
                return await _remoteSnapshotCompletionSource.Task;
            }
            catch (TaskCanceledException) // an exception may occur when the remote participant leaves the call while we are waiting for the snapshot
            {
                _logger.LogWarning("RequestRemoteSnapshotAsync snapshot for {participantId} failed or timed out", participantId);
            }
            finally
            {
                // Runs on every exit path, so the timer and request state are reset whether the
                // request succeeded, failed or timed out.
                CurrentRemoteSnapshotUuid = null; // stop tracking the capture uuid and allow further snapshot requests
                _remoteSnapshotTimer?.Dispose();
                _remoteSnapshotTimer = null;
                if (_remoteSnapshotCompletionSource != null && !_remoteSnapshotCompletionSource.Task.IsCompleted && !_remoteSnapshotCompletionSource.Task.IsCanceled)
                {
                    _remoteSnapshotCompletionSource.TrySetCanceled();
                }
                // Clearing the source lets the next RequestRemoteSnapshotAsync pass its null
                // check.
                _remoteSnapshotCompletionSource = null;
            }
        }
        return false;
    }

    #region Messaging
    public async void Receive(AppConfigurationMessage message)
    {
        // Until configuration arrives, RemoteCaptureEnabled stays false, so requests are refused
        // in both directions and peers are told capture is unsupported.
        if (message.Type == AppConfigurationMessageType.Configured)
        {
            RemoteCaptureEnabled = await _appConfigurationService.IsEnabledAsync("RemoteImageCapture");
        }
    }

    public async void Receive(CallMessage message)
    {
        if (message.Type == CallMessageType.StateChanged)
        {
            if (message.State == CallState.Connected) // set up the local event handlers for data channel messages, then notify other participants we are ready
            {
                // The handler is registered before the capability request goes out, so replies to
                // that request have somewhere to land.
                _dataChannel = _callService.ActiveCallDataChannel;
                _dataChannel?.RegisterMessageReadyEventHandlerForChannelId(RemoteSnapshotDataChannelId, ReceiveImageCaptureMessageAsync);

                // broadcast our capabilities to other participants
                await SendMessageAsync(RemoteCaptureDataChannelMessageType.CapabilitiesRequest, string.Empty, Array.Empty<string>()); // broadcast to everyone, leave participants empty

                // Peers answer the CapabilitiesRequest with a reply addressed to us. This
                // broadcast also tells them our own support without them having to ask.
                var capabilitesMessage = new RemoteCaptureCapabilitiesMessage()
                {
                    RemoteCaptureVersion = "1", // future proofing in case anything else changes in the future
                    SupportsRemoteCapture = RemoteCaptureEnabled,
                };
                await SendMessageAsync(RemoteCaptureDataChannelMessageType.CapabilitiesResponse, JsonConvert.SerializeObject(capabilitesMessage), Array.Empty<string>());
            }
            else if (message.State == CallState.Disconnected) // clean everything up
            {
                // Unregistering with the same handler reference stops callbacks from the channel
                // of the ended call.
                _dataChannel?.UnregisterMessageReadyEventHandlerForChannelId(RemoteSnapshotDataChannelId, ReceiveImageCaptureMessageAsync);
                // Cancels any pending RequestRemoteSnapshotAsync so it returns false now instead
                // of waiting for its timer.
                _remoteSnapshotCompletionSource?.TrySetCanceled();
                RemoteCaptureSupported.Clear();
                CurrentLocalSnapshot = null;
                OnPropertyChanged(nameof(RemoteCaptureSupported));
                _dataChannel = null;
            }
        }
        else if (message.Type == CallMessageType.RemoteParticipantStateChanged && message.Removed != null) // the remote user left a call, remove them from the list
        {
            // For each removed participant, its support entry is dropped and CurrentRemoteUploads
            // is rebuilt without its uploads. For example, with uploads pending from A and B and A
            // removed, only B's remain.
            foreach (var p in message.Removed)
            {
                if (RemoteCaptureSupported.ContainsKey(p.UserId))
                {
                    RemoteCaptureSupported.Remove(p.UserId, out _);
                }

                // also remove any pending uploads from the removed participant
                CurrentRemoteUploads = new ObservableCollection<RemoteCaptureAction>(CurrentRemoteUploads.Where(u => !u.RemoteParticipantId.Equals(p.UserId)));
            }
            // Notifications are raised once after the loop, and only when the removed list is not
            // empty.
            if (message.Removed.Any())
            {
                OnPropertyChanged(nameof(RemoteCaptureSupported));
                OnPropertyChanged(nameof(CurrentRemoteUploads));
            }
        }
    }

    // capture in progress
    public async void Receive(ImageCaptureMessage message)
    {
        // Only captures started by a remote request carry a uuid; other image capture messages are
        // ignored here.
        if (!string.IsNullOrWhiteSpace(message.RemoteCaptureUuid))
        {
            // The message must belong to the request accepted in HandleCaptureRequestAsync;
            // messages for any other uuid are ignored.
            if (CurrentLocalSnapshot?.CaptureUuid == message.RemoteCaptureUuid)
            {
                var action = CurrentLocalSnapshot;
                switch (message.Type)
                {
                    case ImageCaptureMessageType.ImageCaptured: // finished getting parameters, image is queued for upload
                        // Moving the action into CurrentLocalUploads and clearing
                        // CurrentLocalSnapshot lets a new request be accepted while this image is
                        // still uploading.
                        CurrentLocalUploads.Add(action);
                        OnPropertyChanged(nameof(CurrentLocalUploads));
                        CurrentLocalSnapshot = null; // remove local snapshot so the next one can begin
                        // On the requester, SnapshotUploading resolves the pending request to true
                        // and adds the capture to its CurrentRemoteUploads.
                        await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotUploading, message.RemoteCaptureUuid, action.RemoteParticipantId); // inform the user we are waiting for upload

                        // will receive a SnapshotUploadedMessage (contains uri) or SnapshotUploadFailedMesssage later
                        break;
                    case ImageCaptureMessageType.RemoteImageCaptureFailed: // canceled or failed
                        CurrentLocalSnapshot = null; // remove local snapshot so the next one can begin
                        // On the requester, this resolves the pending request to false and raises
                        // a CaptureFailed alert.
                        await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotCaptureFailed, message.RemoteCaptureUuid, action.RemoteParticipantId);
                        break;
                    case ImageCaptureMessageType.ImageCaptureRequestingLocation: // location request is asking the host user for location
                        // The requester answers this by restarting its timer with the 15000 ms
                        // location wait.
                        await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotPromptingForLocation, message.RemoteCaptureUuid, action.RemoteParticipantId); // inform the remote user we are waiting for the host to get their location
                        break;
                    default:
                        break;
                }
            }
        }
    }

    // upload complete
    public async void Receive(ContentManagementMessage message)
    {
        // Only uploads whose context carries a remote capture uuid belong to this flow, and only a
        // matching entry in CurrentLocalUploads is acted on.
        if (message.Context is KnowledgeCollectionContext context && !string.IsNullOrWhiteSpace(context.RemoteCaptureUuid))
        {
            var uploadItem = CurrentLocalUploads.FirstOrDefault(u => u.CaptureUuid.Equals(context.RemoteCaptureUuid));
            if (uploadItem != null)
            {
                if(message.Type == ContentManagementMessageType.ItemUploaded && message.ItemType == ContentManagementItemType.Image && message.DriveItem is not null)
                {
                    CurrentLocalUploads.Remove(uploadItem);
                    OnPropertyChanged(nameof(CurrentLocalUploads));

                    // The drive item id and drive id are packed into one JSON string sent in the
                    // DriveId field; a missing id becomes an empty string.
                    var driveModel = new DriveIdentifier() { ItemId = message.DriveItem?.Id ?? string.Empty, DriveId = message.DriveItem!.ParentReference?.DriveId ?? string.Empty };
                    var driveIdentifier = JsonConvert.SerializeObject(driveModel);

                    // Missing file names and locations are replaced with an empty string and a
                    // default GeoCoordinate, so the requester always receives a complete metadata
                    // object.
                    var metaData = new RemoteCaptureImageMetadata()
                    {
                        FileName = message.FileName ?? string.Empty,
                        Analysis = message.CVAnalysis,
                        Location = message.Location ?? new GeoCoordinate()
                    };

                    // The requester matches this reply by uuid in CurrentRemoteUploads and raises
                    // a Complete message carrying these fields.
                    await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotCompleted, uploadItem.CaptureUuid, uploadItem.RemoteParticipantId, driveIdentifier, message.DriveItem!.WebUrl, imageMetadata: metaData);
                }
                else if (message.Type == ContentManagementMessageType.ErrorUploadingItem && message.ItemType == ContentManagementItemType.Image)
                {
                    CurrentLocalUploads.Remove(uploadItem);
                    OnPropertyChanged(nameof(CurrentLocalUploads));
                    // The requester removes the matching pending upload and raises a CaptureFailed
                    // alert.
                    await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotUploadFailed, uploadItem.CaptureUuid, uploadItem.RemoteParticipantId);
                }
            }
        }
    }
    #endregion

    #region Private Methods - Messaging
    /// <summary>
    /// Shared send path that wraps the type and JSON payload in a RemoteCaptureDataChannelMessage.
    /// It does nothing when no call is active or no channel is held.
    /// </summary>
    private async Task SendMessageAsync(RemoteCaptureDataChannelMessageType messageType, string jsonMessageData, string[] participantIds)
    {
        if (_callService.IsCallActive && _dataChannel != null)
        {
            var recipients = new List<CommunicationIdentifier>();

            foreach (var id in participantIds)
            {
                // Every recipient is addressed as a CommunicationUser identifier built from the
                // raw id.
                recipients.Add(new CommunicationIdentifier(CommunicationIdentifierKind.CommunicationUser, id));
            }

            await _dataChannel.SetParticipantsAsync(RemoteSnapshotDataChannelId, recipients.ToArray()); // setting the recipients to 0, 1, or more participants - this call does nothing for local/hub

            var message = new RemoteCaptureDataChannelMessage(messageType, jsonMessageData);
            // Recipients are set for the same channel id immediately before the send, so each
            // message goes to the list set for it.
            await _dataChannel.SendMessageAsync(RemoteSnapshotDataChannelId, JsonConvert.SerializeObject(message));
        }
    }

    /// <summary>
    /// Addresses one participant only. Unused optional fields default to empty strings or null;
    /// SnapshotUploading, for example, carries only the uuid and participant id.
    /// </summary>
    private async Task SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType messageType, string captureUuid, string participantId, string driveId = "", string imageUrl = "", string guestAccessToken = "", RemoteCaptureImageMetadata? imageMetadata = null, MediaStreamType? streamType = null)
    {
        if (_callService.IsCallActive && _dataChannel != null)
        {
            var snapshotMessage = new RemoteCaptureSnapshotMessage()
            {
                CaptureUuid = captureUuid,
                ParticipantId = participantId,
                DriveId = driveId,
                ImageUrl = imageUrl,
                GuestAccessToken = guestAccessToken,
                ImageMetadata = imageMetadata,
                StreamType = streamType,
            };
            await SendMessageAsync(messageType, JsonConvert.SerializeObject(snapshotMessage), new string[] { participantId });
        }
    }

    /// <summary>
    /// Handler registered for channel 2000. Capability messages are handled here and every other
    /// type is passed on as a snapshot message; a payload that deserializes to null is ignored.
    /// </summary>
    private async void ReceiveImageCaptureMessageAsync(object? sender, DataChannelMessageReadyEventArgs e)
    {
        var message = JsonConvert.DeserializeObject<RemoteCaptureDataChannelMessage>(e.Message);
        if (message != null)
        {
            switch (message.Type)
            {
                case RemoteCaptureDataChannelMessageType.CapabilitiesRequest:
                    var capabilitesMessage = new RemoteCaptureCapabilitiesMessage()
                    {
                        RemoteCaptureVersion = "1", // future proofing in case anything else changes in the future
                        SupportsRemoteCapture = RemoteCaptureEnabled,
                    };
                    // The reply goes only to the asker, identified by the channel's sender id.
                    await SendMessageAsync(RemoteCaptureDataChannelMessageType.CapabilitiesResponse, JsonConvert.SerializeObject(capabilitesMessage), new string[] { e.SenderId });
                    break;
                case RemoteCaptureDataChannelMessageType.CapabilitiesResponse:
                    var capabilitesResponse = JsonConvert.DeserializeObject<RemoteCaptureCapabilitiesMessage>(message.JsonMessageData);
                    if (capabilitesResponse != null)
                    {
                        // The indexer overwrites any earlier answer from the same sender.
                        RemoteCaptureSupported[e.SenderId] = capabilitesResponse.SupportsRemoteCapture;
                        OnPropertyChanged(nameof(RemoteCaptureSupported));
                    }
                    break;
                default:
                    await HandleSnapshotMessageAsync(message.Type, message.JsonMessageData, e.SenderId);
                    break;
            }
        }
    }

    private async Task HandleSnapshotMessageAsync(RemoteCaptureDataChannelMessageType messageType, string jsonMessageData, string senderParticipantId)
    {
        var message = JsonConvert.DeserializeObject<RemoteCaptureSnapshotMessage>(jsonMessageData);
        if (message != null)
        {
            switch (messageType)
            {
                case RemoteCaptureDataChannelMessageType.SnapshotRequested:
                    // The requester is taken from the channel's sender id, not from the
                    // ParticipantId field in the payload.
                    await HandleCaptureRequestAsync(senderParticipantId, message.CaptureUuid, message.GuestAccessToken, message.StreamType);
                    break;
                case RemoteCaptureDataChannelMessageType.SnapshotPromptingForLocation:
                    // A prompt for any other uuid, such as one arriving after the request has
                    // ended, is ignored and does not extend the timer.
                    if (message.CaptureUuid.Equals(CurrentRemoteSnapshotUuid)) // response from the remote client
                    {
                        MessengerService.Send(new RemoteCaptureMessage(RemoteCaptureMessageType.PromptingForLocation)); // for UI alert
                        // Restarts the one-shot timer from now with 15000 ms, so the request can
                        // stay pending up to 15 seconds after the prompt arrives.
                        _remoteSnapshotTimer?.Change(RemoteSnapshotLocationTimerSeconds, -1);
                    }
                    break;
                case RemoteCaptureDataChannelMessageType.SnapshotUploading:
                    // TrySetResult does nothing if no request is pending or it is already
                    // resolved. Either way the upload is tracked, and the sender's display name
                    // falls back to Strings.Unknown if they are not in RemoteParticipantInfos.
                    _remoteSnapshotCompletionSource?.TrySetResult(true);
                    var participantName = _callService.RemoteParticipantInfos.Find(p => p.UserId == senderParticipantId)?.Name ?? Strings.Unknown;
                    CurrentRemoteUploads.Add(new RemoteCaptureAction() { CaptureUuid = message.CaptureUuid, RemoteParticipantId = senderParticipantId, RemoteParticipantName = participantName });
                    OnPropertyChanged(nameof(CurrentRemoteUploads));
                    MessengerService.Send(new RemoteCaptureMessage(RemoteCaptureMessageType.Captured));  // for UI alert
                    break;
                case RemoteCaptureDataChannelMessageType.SnapshotCaptureFailed:
                    // Makes the pending RequestRemoteSnapshotAsync return false right away instead
                    // of waiting for the timer.
                    _remoteSnapshotCompletionSource?.TrySetResult(false);
                    MessengerService.Send(new RemoteCaptureMessage(RemoteCaptureMessageType.CaptureFailed)); // for UI alert
                    break;
                case RemoteCaptureDataChannelMessageType.SnapshotUploadFailed:
                    // An upload is matched by uuid, and the alert is raised only if it was still
                    // pending here.
                    var uploadFailedItem = CurrentRemoteUploads.FirstOrDefault(u => u.CaptureUuid.Equals(message.CaptureUuid));
                    if (uploadFailedItem != null)
                    {
                        CurrentRemoteUploads.Remove(uploadFailedItem);
                        OnPropertyChanged(nameof(CurrentRemoteUploads));
                        MessengerService.Send(new RemoteCaptureMessage(RemoteCaptureMessageType.CaptureFailed)); // for UI alert
                    }
                    break;
                case RemoteCaptureDataChannelMessageType.SnapshotCompleted:
                    // A matching pending upload is removed, and its drive id, URL and metadata are
                    // forwarded to the UI in a Complete message.
                    var uploadDoneItem = CurrentRemoteUploads.FirstOrDefault(u => u.CaptureUuid.Equals(message.CaptureUuid));
                    if (uploadDoneItem != null)
                    {
                        CurrentRemoteUploads.Remove(uploadDoneItem);
                        OnPropertyChanged(nameof(CurrentRemoteUploads));
                        MessengerService.Send(new RemoteCaptureMessage(RemoteCaptureMessageType.Complete) { DriveId = message.DriveId, ImageUrl = message.ImageUrl, 
                            FileName = message.ImageMetadata?.FileName ?? string.Empty, Location = message.ImageMetadata?.Location ?? new GeoCoordinate(), 
                            Analysis = message.ImageMetadata?.Analysis }); // for UI alert
                    }
                    break;
                default:
                    break;
            }
        }
    }

    private async Task HandleCaptureRequestAsync(string requestingParticipantId, string captureUuid, string guestAccessToken, MediaStreamType? streamType)
    {
        // When capture is disabled or another capture is in progress, the request is answered with
        // SnapshotCaptureFailed, so the requester's await returns false instead of timing out.
        if (RemoteCaptureEnabled && CurrentLocalSnapshot == null) // ignore new requests while we are capturing
        {
            // The guest token from the request is kept with the action for the capture that
            // follows.
            CurrentLocalSnapshot = new RemoteCaptureAction() { CaptureUuid = captureUuid, RemoteParticipantId = requestingParticipantId, GuestAccessToken = guestAccessToken };

            await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotCapturing, captureUuid, requestingParticipantId); // acknowledge the request to capture
            // Falls back to an empty string when no server call id is available.
            var serverCallId = (await _callService.GetServerCallIdAsync()) ?? string.Empty;
            // The collection id comes from the active call's KnowledgeCollectionContext, or is
            // empty. Later ImageCaptureMessages must carry this captureUuid for
            // Receive(ImageCaptureMessage) to match them to CurrentLocalSnapshot.
            MessengerService.Send(new ImageCaptureMessage(ImageCaptureMessageType.RemoteImageCaptureRequested, null, (_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty, serverCallId, null, captureUuid, streamType)); // this will get picked up by the app service
        }
        else
        {
            await SendSnapshotMessageAsync(RemoteCaptureDataChannelMessageType.SnapshotCaptureFailed, captureUuid, requestingParticipantId);
        }
    }
    #endregion

}
