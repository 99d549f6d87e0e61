/*
 * Plain data types for remote capture: a capture action with a generated identifier and
 * participant details, a data-channel envelope pairing a message type with a JSON payload, a
 * capabilities message, and a snapshot message that points at a captured image and carries its
 * metadata.
 */
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Services.Services.Call
{
    public class RemoteCaptureAction
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string, and the setter lets a caller replace it with
        /// a known identifier.
        /// </summary>
        public string CaptureUuid { get; set; } = Guid.NewGuid().ToString();
        
        public string RemoteParticipantId { get; init; } = string.Empty;
        public string RemoteParticipantName { get; init; } = string.Empty;
        public string GuestAccessToken { get; init; } = string.Empty;
    }

    /// <summary>
    /// The explicit properties take their initial values from the positional parameters, so Type
    /// and JsonMessageData can only be changed with a with-expression or an initializer.
    /// </summary>
    public record RemoteCaptureDataChannelMessage(RemoteCaptureDataChannelMessageType Type, string JsonMessageData)
    {
        public RemoteCaptureDataChannelMessageType Type { get; init; } = Type;
        public string JsonMessageData { get; init; } = JsonMessageData;
    }

    public class RemoteCaptureCapabilitiesMessage
    {
        public bool SupportsRemoteCapture { get; set; }
        public string RemoteCaptureVersion { get; set; }
    }

    public class RemoteCaptureSnapshotMessage
    {
        /// <summary>
        /// Because of required, an object initializer must still assign this, even though a default
        /// is declared.
        /// </summary>
        public required string CaptureUuid { get; set; } = string.Empty;
        public required string ParticipantId { get; set; } = string.Empty;
        public string DriveId { get; set; } = string.Empty;
        public string ImageUrl { get; set; } = string.Empty;
        public string GuestAccessToken { get; set; } = string.Empty;

        public RemoteCaptureImageMetadata ImageMetadata { get; set; }

        /// <summary>
        /// Left null when no stream type is given.
        /// </summary>
        public MediaStreamType? StreamType { get; set; }
    }

    public class RemoteCaptureImageMetadata
    {
        public string FileName { get; set; } = string.Empty;
        public GeoCoordinate Location { get; set; } = new GeoCoordinate();
        public CVAnalysis Analysis { get; set; } 
    }
}
