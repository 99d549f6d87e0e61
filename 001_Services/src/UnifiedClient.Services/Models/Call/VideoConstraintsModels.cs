/*
 * Declares service-side records for pan-zoom state, outgoing video stats and video send
 * constraints, plus an AutoMapper profile that maps the stats and constraint records to and from
 * their RazorLib counterparts in both directions.
 */
using AutoMapper;
using Selrodex.CommunicationsApi.ACS.RazorLib;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Call;

/// <summary>
/// The defaults give the identity transform: scale 1 with no translation.
/// </summary>
public record PanZoomTransformation(float Scale = 1, float TranslateX = 0, float TranslateY = 0)
{
}

public record StreamPanZoomTransformation(string StreamId, string OwnerParticipantId, string TransformerParticipantId, PanZoomTransformation PanZoomTransformation)
{
    /// <summary>
    /// Not serialized; true only when all three ids are non-blank, so an empty StreamId makes it
    /// false, and the transformation itself is not checked.
    /// </summary>
    [JsonIgnore]
    public bool IsValid { get => !string.IsNullOrWhiteSpace(this.OwnerParticipantId) 
            && !string.IsNullOrWhiteSpace(this.StreamId) 
            && !string.IsNullOrWhiteSpace(this.TransformerParticipantId); }
}

/// <summary>
/// Max is nullable, so a range can leave its upper bound unset.
/// </summary>
public record MediaConstraintRange(int? Max)
{
}

public record OutgoingVideoMediaStats(int? Bitrate, int? FrameHeightSent, double? FrameRateSent, int? FrameWidthSent, string Id)
{
}

public record VideoSendConstraints(MediaConstraintRange FrameHeight, MediaConstraintRange FrameRate, MediaConstraintRange Bitrate)
{
}

public class VideoConstraintsModelsProfile : Profile
{
    public VideoConstraintsModelsProfile()
    {
        this.CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.MediaConstraintRange, MediaConstraintRange>()
            .ReverseMap();

        this.CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.OutgoingVideoMediaStats, OutgoingVideoMediaStats>()
            .ReverseMap();

        this.CreateMap<Selrodex.CommunicationsApi.ACS.RazorLib.VideoSendConstraints, VideoSendConstraints>()
            .ReverseMap();
    }
}
