namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

/// <summary>
/// The <see cref="ParticipantKind"/> enum provides values that can be used to identify the kind of participant in a call.
/// </summary>
public enum ParticipantKind
{
    CommunicationUser,
    PhoneNumber,
    MicrosoftTeamsUser,
    Unknown
}
