/*
 * Nested records carry video send limits: Constraints holds VideoConstraints, whose Send groups
 * frame height, frame rate and bitrate, each with an optional nullable Max.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public class VideoConstraints
{
    public VideoSendConstraints Send { get; set; }
    
    public VideoConstraints(VideoSendConstraints send)
    {
        Send = send;
    }
}

public record MediaConstraintRange(int? Max);

public record VideoSendConstraints(MediaConstraintRange FrameHeight, MediaConstraintRange FrameRate, MediaConstraintRange Bitrate);

public record Constraints(VideoConstraints Video);
