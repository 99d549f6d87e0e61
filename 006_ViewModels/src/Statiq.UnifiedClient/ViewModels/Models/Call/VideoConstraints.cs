/*
 * Defines view-model records for outgoing video limits and sent-video statistics. AutoMapper maps
 * each of them both ways to the service-layer records of the same names.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public record VideoSendConstraints(MediaConstraintRange FrameHeight,
                                   MediaConstraintRange FrameRate,
                                   MediaConstraintRange Bitrate);

/// <summary>
/// Only an upper bound is held, and it is nullable, so a range may carry no bound at all.
/// </summary>
public record MediaConstraintRange(int? Max);

public record OutgoingVideoMediaStats(int? Bitrate,
                                      int? FrameHeightSent,
                                      double? FrameRateSent,
                                      int? FrameWidthSent,
                                      string? Id);

public class VideoConstraintsModelsProfile : Profile
{
    public VideoConstraintsModelsProfile()
    {
        // ReverseMap lets values travel back to the service layer. This range map also serves the
        // nested range members when VideoSendConstraints is mapped.
        CreateMap<Selrodex.UnifiedClient.Services.Models.Call.MediaConstraintRange, MediaConstraintRange>().ReverseMap();
        CreateMap<Selrodex.UnifiedClient.Services.Models.Call.OutgoingVideoMediaStats, OutgoingVideoMediaStats>().ReverseMap();
        CreateMap<Selrodex.UnifiedClient.Services.Models.Call.VideoSendConstraints, VideoSendConstraints>().ReverseMap();
    }
}
