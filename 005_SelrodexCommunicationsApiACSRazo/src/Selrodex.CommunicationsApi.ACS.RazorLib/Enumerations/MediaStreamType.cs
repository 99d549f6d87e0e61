/*
 * Kinds of media stream: camera video, screen share, live stream, raw media and audio.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum MediaStreamType
{
    Video,
    ScreenSharing,
    LiveStream,
    RawMedia,
    Audio
}
