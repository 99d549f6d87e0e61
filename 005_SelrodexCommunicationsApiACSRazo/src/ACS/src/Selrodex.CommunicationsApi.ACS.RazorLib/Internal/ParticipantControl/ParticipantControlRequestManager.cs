/*
 * Sends and receives participant-control commands (microphone, camera, flashlight, local
 * recording) as JSON messages over one fixed data-channel id of a call, and hands incoming ones to
 * RemoteParticipantControl. Each outgoing command is built by a typed helper into a
 * DataChannelMessage whose Data is a serialized payload. It is then sent by
 * SendRemoteParticipantControlMessageAsync, which sets the channel's recipients and sends under
 * one lock. Incoming messages for the same id arrive through DataChannel_MessageReady, which picks
 * the payload type from message.Type. The handler is registered in the constructor and stays
 * attached until Dispose(true) removes it.
 */
using Microsoft.Extensions.Logging;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl
{
    internal class ParticipantControlRequestManager
    {
        /// <summary>
        /// The same id is used to register the receive handler and to address every send, so this
        /// side and its peers only see each other's traffic on this one channel.
        /// </summary>
        private const int ChannelId = 1100;
        private readonly ILogger _logger = Static.Logging.LoggerFactory.CreateLogger<ParticipantControlRequestManager>();

        private readonly RemoteParticipantControl _remoteParticipantControl;
        private readonly IDataChannel _dataChannel;
        private bool _disposed;
        /// <summary>
        /// A SemaphoreSlim with one slot serves as an async mutex around the
        /// set-recipients-then-send pair.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new SemaphoreSlim(1, 1);

        public ParticipantControlRequestManager(RemoteParticipantControl remoteParticipantControl, Call call)
        {
            _remoteParticipantControl = remoteParticipantControl;
            _dataChannel = call.DataChannel;

            // Registration happens at construction, so messages can start arriving before any
            // send; Dispose must be called to detach the handler from the call's data channel.
            _dataChannel.RegisterMessageReadyEventHandlerForChannelId(ChannelId, DataChannel_MessageReady);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag keeps a second Dispose from unregistering again; with disposing false
        /// only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _dataChannel.UnregisterMessageReadyEventHandlerForChannelId(ChannelId, DataChannel_MessageReady);
                }

                _disposed = true;
            }
        }

        internal async Task MuteAllRemoteParticipantsAsync()
        {
            // Passes a null recipient array straight through to SetParticipantsAsync instead of a
            // one-element array.
            await SendMicrophoneEnableMessageAsync(null, false);
        }

        internal async Task MuteRemoteParticipantAsync(CommunicationIdentifier userId)
        {
            await SendMicrophoneEnableMessageAsync(new CommunicationIdentifier[] { userId }, false);
        }

        internal async Task UnmuteRemoteParticipantAsync(CommunicationIdentifier userId)
        {
            await SendMicrophoneEnableMessageAsync(new CommunicationIdentifier[] { userId }, true);
        }

        /// <summary>
        /// By default the request asks for local and remote audio but not screen share.
        /// </summary>
        internal async Task SendStartLocalRecordingRequestAsync(CommunicationIdentifier userId, bool localAudio = true, bool remoteAudio = true, bool screenShare = false)
        {
            await SendStartLocalRecordingRequestMessage(new CommunicationIdentifier[] { userId }, localAudio, remoteAudio, screenShare);
        }

        internal async Task SendStopLocalRecordingRequestAsync(CommunicationIdentifier userId)
        {
            // Stop is sent as a base LocalRecordingRequestMessage carrying only its type; start
            // uses the derived message with options.
            await SendLocalRecordingRequestMessage(new CommunicationIdentifier[] { userId }, LocalRecordingRequestMessageType.Stop);
        }

        internal async Task EnableCameraAsync(CommunicationIdentifier userId)
        {
            await SendCameraEnableMessageAsync(new CommunicationIdentifier[] { userId }, true);
        }

        internal async Task DisableCameraAsync(CommunicationIdentifier userId)
        {
            await SendCameraEnableMessageAsync(new CommunicationIdentifier[] { userId }, false);
        }

        internal async Task EnableFlashlightAsync(CommunicationIdentifier userId)
        {
            await SendFlashlightEnableMessageAsync(new CommunicationIdentifier[] { userId }, true);
        }

        internal async Task DisableFlashlightAsync(CommunicationIdentifier userId)
        {
            await SendFlashlightEnableMessageAsync(new CommunicationIdentifier[] { userId }, false);
        }

        /// <summary>
        /// The handler is async void, so the surrounding catch is what keeps a malformed message or
        /// a failing handler from escaping; such errors are only logged.
        /// </summary>
        private async void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
        {
            try
            {
            var message = JsonSerializer.Deserialize<DataChannelMessage>(e.Message);

            // Message types not listed here fall through with no action.
            switch (message.Type)
            {
                // Senders in this class never emit MicrophoneMute, but a received one is turned
                // into the enable form by negation, e.g. Mute=true becomes enable=false.
                case MessageType.MicrophoneMute:
                    // A message without Data yields null and is dropped, as in every case below.
                    var muteMessage = message.Data == null ? (MicrophoneMuteMessage?)null : JsonSerializer.Deserialize<MicrophoneMuteMessage>(message.Data.Value);
                    if (muteMessage != null)
                    {
                        await _remoteParticipantControl.HandleMicrophoneEnableMessageAsync(new MicrophoneEnableMessage(!muteMessage.Value.Mute, ""), e.SenderId);
                    }
                    break;
                case MessageType.MicrophoneEnable:
                    var enableMessage = message.Data == null ? (MicrophoneEnableMessage?)null : JsonSerializer.Deserialize<MicrophoneEnableMessage>(message.Data.Value);
                    if (enableMessage != null)
                    {
                        await _remoteParticipantControl.HandleMicrophoneEnableMessageAsync(enableMessage.Value, e.SenderId);
                    }
                    break;
                case MessageType.LocalRecordingRequest:
                    // No nullable cast is needed here because LocalRecordingRequestMessage is a
                    // reference type; the start request travels as a subclass of it.
                    var localRecordingMessage = message.Data == null ? null : JsonSerializer.Deserialize<LocalRecordingRequestMessage>(message.Data.Value);
                    if (localRecordingMessage != null)
                    {
                        await _remoteParticipantControl.HandleLocalRecordingRequestMessageAsync(localRecordingMessage, e.SenderId);
                    }
                    break;
                case MessageType.CameraEnable:
                    var cameraMessage = message.Data == null ? (CameraEnableMessage?)null : JsonSerializer.Deserialize<CameraEnableMessage>(message.Data.Value);
                    if (cameraMessage != null)
                    {
                        await _remoteParticipantControl.HandleCameraEnableMessageAsync(cameraMessage.Value, e.SenderId);
                    }
                    break;
                case MessageType.FlashlightEnable:
                    var flashlightMessage = message.Data == null ? (FlashlightEnableMessage?)null : JsonSerializer.Deserialize<FlashlightEnableMessage>(message.Data.Value);
                    if (flashlightMessage != null)
                    {
                        await _remoteParticipantControl.HandleFlashlightEnableMessageAsync(flashlightMessage.Value, e.SenderId);
                    }
                    break;

            }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(DataChannel_MessageReady)}");
            }
        }

        /// <summary>
        /// All microphone sends use the MicrophoneEnable type, whether muting or unmuting.
        /// </summary>
        private async Task SendMicrophoneEnableMessageAsync(CommunicationIdentifier[]? userIds, bool enable)
        {
            // The payload is serialized to a JsonElement first so it can sit as the Data field
            // inside the outer DataChannelMessage, which is serialized again as a whole at send
            // time.
            var messageBody = JsonSerializer.SerializeToElement(new MicrophoneEnableMessage(enable, ""));
            var message = new DataChannelMessage(MessageType.MicrophoneEnable, messageBody);
            await SendRemoteParticipantControlMessageAsync(userIds, message);
        }

        private async Task SendLocalRecordingRequestMessage(CommunicationIdentifier[]? userIds, LocalRecordingRequestMessageType localRecordingRequest)
        {
            var messageBody = JsonSerializer.SerializeToElement(new LocalRecordingRequestMessage(localRecordingRequest));
            var message = new DataChannelMessage(MessageType.LocalRecordingRequest, messageBody);
            await SendRemoteParticipantControlMessageAsync(userIds, message);
        }

        private async Task SendStartLocalRecordingRequestMessage(CommunicationIdentifier[]? userIds, bool localAudio, bool remoteAudio, bool screenShare)

        {
            // The variable is typed as the base class, so SerializeToElement is called for
            // LocalRecordingRequestMessage, the same type the receiver deserializes into.
            LocalRecordingRequestMessage request = new StartLocalRecordingRequestMessage(new StartLocalRecordingOptions(localAudio, remoteAudio, screenShare));
            var messageBody = JsonSerializer.SerializeToElement(request);
            var message = new DataChannelMessage(MessageType.LocalRecordingRequest, messageBody);
            await SendRemoteParticipantControlMessageAsync(userIds, message);
        }

        private async Task SendCameraEnableMessageAsync(CommunicationIdentifier[]? userIds, bool enable)
        {
            var messageBody = JsonSerializer.SerializeToElement(new CameraEnableMessage(enable, ""));
            var message = new DataChannelMessage(MessageType.CameraEnable, messageBody);
            await SendRemoteParticipantControlMessageAsync(userIds, message);
        }

        private async Task SendFlashlightEnableMessageAsync(CommunicationIdentifier[]? userIds, bool enable)
        {
            // Unlike the camera and microphone messages, the flashlight payload takes only the
            // enable flag.
            var messageBody = JsonSerializer.SerializeToElement(new FlashlightEnableMessage(enable));
            var message = new DataChannelMessage(MessageType.FlashlightEnable, messageBody);
            await SendRemoteParticipantControlMessageAsync(userIds, message);
        }

        /// <summary>
        /// Every outgoing command goes through here, so this is the one place where recipients and
        /// message are paired.
        /// </summary>
        private async Task SendRemoteParticipantControlMessageAsync(CommunicationIdentifier[]? userIds, DataChannelMessage message)
        {
            try
            {
                // The lock is needed because the recipient list is state on the shared channel:
                // without it, two concurrent sends could interleave so that one message goes out
                // to the other call's recipients.
                await _objLock.WaitAsync();

                await _dataChannel.SetParticipantsAsync(ChannelId, userIds);
                await _dataChannel.SendMessageAsync(ChannelId, JsonSerializer.Serialize(message));
            }
            finally
            {
                // Releasing in finally frees the lock even when setting participants or sending
                // throws, so later commands are not blocked.
                _objLock.Release();
            }
        }
    }
}
