using System;
using AutoMapper.Extensions.EnumMapping;
using Selrodex.UnifiedClient.ViewModels.Call;

namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public record ParticipantStreamInfo
{
    /// <summary>
    /// The Acs user id for this participant obtained via the <see cref="Azure.Communication.Chat.ChatParticipant" />.CommunicationIdentifier
    /// </summary>
    public string UserId { get; init; } = String.Empty;
    public string DisplayName { get; init; } = String.Empty;
    public int DominantSpeakerRank { get; init; } = -1;
    public bool IsMuted { get; init; }
    public bool IsSpeaking { get; init; }
    public bool IsAcsUser => Kind == ParticipantKind.CommunicationUser;
    public string ProfilePicture { get; set; } = String.Empty; // base 64 string
    public ParticipantState State { get; init; } = new();
    public ParticipantKind Kind { get; init; }

    public int VideoElementWidth { get; set; } = 0;

    public VideoStreamInfo? VideoStreamInfo { get; set; }
    public SpotlightedImageDM? SpotlightedImage { get; set; }

    public StreamPanZoomViewModel StreamPanZoomViewModel { get; init; } = null!;

    public event EventHandler? VideoAspectRatioChanged;

    double _videoAspectRatio = 16d / 9d;

    public double VideoAspectRatio
    {
        get { return _videoAspectRatio; }
        set
        {
            if (value != _videoAspectRatio)
            {
                _videoAspectRatio = value;
                VideoAspectRatioChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public bool IsLocal { get; init; }
    public bool IsPinned { get; init; }

    // While it is a little redundant, we need to persist the information about the stream's spotlighted state here
    // because we need to communicate this information (and changes to it) to the UI layer and the stream's view model is only
    // available via an dependency injection call and nothing references it directly. 
    public bool IsSpotlighted { get; set; }
    public bool IsScreenShare => VideoStreamInfo != null && VideoStreamInfo.VideoStreamViewModel.MediaStreamType == MediaStreamType.ScreenSharing;
    public bool IsSpotlightedImage => SpotlightedImage is not null;

    // local recording data
    public LocalRecordingParticipantInfo LocalRecordingParticipantInfo { get; set; } = new(String.Empty, LocalRecordingParticipantRequestState.Idle, false, false, false, false);
    public bool HasLocalRecordingCapability { get; set; } = false;

    // flashlight data
    public bool IsFlashlightEnabled { get; set; } = false;
    public bool IsFlashlightSupported { get; set; } = false;

    #region Utility

    public string Key => UserId + ":" + (VideoStreamInfo?.VideoStreamId ?? SpotlightedImage?.SpotlightId ?? String.Empty);

    #endregion
}

internal class ParticipantStateMapping : AutoMapper.Profile
{
    public ParticipantStateMapping()
    {
        CreateMap<CallState, ParticipantState>()
            .ConvertUsingEnumMapping(opt =>
            {
                opt.MapValue(CallState.Disconnected, ParticipantState.Disconnected);
                opt.MapValue(CallState.Accepting, ParticipantState.Connecting);
                opt.MapValue(CallState.Connecting, ParticipantState.Connecting);
                opt.MapValue(CallState.Ringing, ParticipantState.Ringing);
                opt.MapValue(CallState.InLobby, ParticipantState.InLobby);
                opt.MapValue(CallState.Connected, ParticipantState.Connected);
                opt.MapValue(CallState.Disconnecting, ParticipantState.Disconnected);
            });
    }
}
