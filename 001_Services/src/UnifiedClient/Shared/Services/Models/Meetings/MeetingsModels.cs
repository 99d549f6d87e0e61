/*
 * Enumerations for meetings: invite delivery status, guest admission policy, participant contact
 * channel and meeting notification codes.
 */
using Microsoft.Identity.Client;

namespace Selrodex.UnifiedClient.Services.Models.Meetings;

public enum InviteStatus
{
    NotSent,
    Sent,
    Failed,
    NotRequired
}

public enum MeetingGuestsAllowed
{
    Disabled,
    AlwaysAllowed,
    DefaultEnabled,
    DefaultDisabled
}

public enum MeetingParticipantType
{
    Unknown,
    User,
    Email,
    Sms,
    WhatsApp
}

public enum MeetingNotificationCode
{
    Created,
    Updated,
    Cancelled
}
