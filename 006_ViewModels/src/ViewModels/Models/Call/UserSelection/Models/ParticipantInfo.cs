using System;

namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public record ParticipantInfo
{
    /// <summary>
    /// The Acs user id for this participant obtained via the <see cref="Azure.Communication.Chat.ChatParticipant" />.CommunicationIdentifier
    /// </summary>
    public string AcsUserId { get; init; } = String.Empty;
    public string DisplayName { get; init; } = String.Empty;
    public bool IsMuted { get; init; }
    public bool IsGuest { get; init; }
    public bool IsLocal { get; init; }
    /// <summary>
    /// if true, this participant has video
    /// </summary>
    public bool HasVideo { get; init; }
    public bool IsSpotlightImage => !String.IsNullOrEmpty(SpotlightImageId);
    public string SpotlightImageId { get; init; } = String.Empty;
    /// <summary>
    /// provides the state the underlying ACS user e.g. value indicates the users online/offline state
    /// </summary>
    public ParticipantState State { get; init; } = new();

    public string ProfilePicture { get; set; } = String.Empty; // base 64 string
    /// <summary>
    /// Boolean value will be true if the participant's video is spotlighted
    /// </summary>
    public bool IsSpotlighted { get; set; } = false;
    /// <summary>
    /// contains a value of when this ParticipantInfo object is reflecting the annotation pen color for the user (when annotations are 
    /// enabled for the call)
    /// </summary>
    public System.Drawing.Color AnnotationColor { get; set; } = System.Drawing.Color.Empty;

}
