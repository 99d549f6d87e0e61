namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// The meeting participant type.
/// </summary>
public enum MeetingParticipantType
{
    User,
    Email,
    Sms
}
