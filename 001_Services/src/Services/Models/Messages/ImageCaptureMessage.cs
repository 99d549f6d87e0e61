/*
 * Carries an image capture message type and an image reference together with optional context: a
 * knowledge collection id, a server call id, a location, a remote capture id, a media stream type
 * and a source image id.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Camera;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class ImageCaptureMessage
    {
        /// <summary>
        /// Only the type and image reference are required. serverCallId defaults to an empty string
        /// while every other optional value defaults to null, so readers test ServerCallId for
        /// empty rather than null.
        /// </summary>
        public ImageCaptureMessage(ImageCaptureMessageType type, JSImageReference jsImageReference, string? knowledgeCollectionId = null, string serverCallId = "", GeoCoordinate? location = null, string? remoteCaptureUuid = null, MediaStreamType? streamType = null, string? sourceImageId = null)
        {
            Type = type;
            JSImageReference = jsImageReference;
            KnowledgeCollectionId = knowledgeCollectionId;
            ServerCallId = serverCallId;
            Location = location;
            RemoteCaptureUuid = remoteCaptureUuid;
            StreamType = streamType;
            SourceImageId = sourceImageId;
        }

        public ImageCaptureMessageType Type { get; }
        public JSImageReference JSImageReference { get; }
        public string? KnowledgeCollectionId { get; }
        public string ServerCallId { get; }
        public string? RemoteCaptureUuid { get; }
        public GeoCoordinate? Location { get; }
        public MediaStreamType? StreamType { get; }
        public string? SourceImageId { get; }
    }
}
