using System;
using System.Collections.Generic;
using JsonSubTypes;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Services.Models.Meetings
{
    /// <summary>
    /// Contains a high level description of a meeting for external consumers.
    /// </summary>
    public class Meeting
    {
        /// <summary>
        /// uniquely identifies a meeting
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// Graph Id for the user who owns and created the meeting
        /// </summary>
        public required string OwnerId { get; init; }

        /// <summary>
        /// A free-form text field where the creator can provide more context (e.g. is this a recurring meeting?)
        /// </summary>
        public string Topic { get; init; } = string.Empty;

        /// <summary>
        /// Indicates whether or not guests are allowed to join the meeting.
        /// </summary>
        public required bool AllowGuests { get; init; }

        /// <summary>
        /// Indicates whether or not the meeting should be hidden from participants in management user experiences
        /// </summary>
        public required bool Private { get; init; }

        /// <summary>
        /// The scheduled start time of the meeting.
        /// </summary>
        public DateTimeOffset? StartTime { get; init; }

        /// <summary>
        /// The scheduled endtime of the meeting.
        /// </summary>
        public DateTimeOffset? EndTime { get; init; }

        /// <summary>
        /// A free-form sentence or two in addition to the meeting description.
        /// </summary>
        public string? Message { get; init; }

        /// <summary>
        /// All of the participants in the meeting.
        /// </summary>
        public IEnumerable<MeetingParticipant>? Participants { get; init; }

        /// <summary>
        /// Url to join the meeting.
        /// </summary>
        public required string JoinUrl { get; init; }

        /// <summary>
        /// Default spoken language of the meeting
        /// </summary>
        public string? DefaultSpokenLanguage { get; init; }

        /// <summary>
        /// Flag denoting whether the meeting was cancled
        /// </summary>
        public bool Cancelled { get; init; }
    }

    /// <summary>
    /// Contains a description of a participant in a meeting.  Note that the base class does not have a user ID, and it is up to the child classes
    /// to provide IDs as needed.  For instance, email participants Ids are the emial addresses themselves, since we don't have an ID that we track
    /// for email addresses.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), nameof(Type))]
    [JsonSubtypes.KnownSubType(typeof(UserParticipant), MeetingParticipantType.User)]
    [JsonSubtypes.KnownSubType(typeof(EmailParticipant), MeetingParticipantType.Email)]
    [JsonSubtypes.KnownSubType(typeof(SmsParticipant), MeetingParticipantType.Sms)]
    public abstract class MeetingParticipant
    {
        /// <summary>
        /// Indicates the type of the participant (e.g. User or Email).  This allows meeting management UX to determine how the participant ID should be used.
        /// </summary>
        public abstract MeetingParticipantType Type { get; init; }

        /// <summary>
        /// ID for the meeting for which this participant belong
        /// </summary>
        public required string MeetingId { get; init; }

        /// <summary>
        /// Informs the user of the participant's invite status.
        /// </summary>
        public virtual InviteStatus InviteStatus { get; set; }
    }

    /// <summary>
    /// Used to describe a participant that is represented by a pre-existing user ID (e.g. in Graph).
    /// </summary>
    public class UserParticipant : MeetingParticipant
    {
        /// <summary>
        /// Graph ID of the user
        /// </summary>
        public required string UserId { get; init; }

        /// <summary>
        /// Display name of the user.
        /// </summary>
        public string? Name { get; init; }

        /// <summary>
        /// Email address of the user.
        /// </summary>
        public string? Email { get; init; }

        /// <inheritdoc/>
        public override MeetingParticipantType Type { get; init; } = MeetingParticipantType.User;
    }

    /// <summary>
    /// Used to describe a participant that is represented by an email address.
    /// </summary>
    public class EmailParticipant : MeetingParticipant
    {
        /// <summary>
        /// User's email address
        /// </summary>
        public required string Email { get; init; }

        /// <inheritdoc/>
        public override MeetingParticipantType Type { get; init; } = MeetingParticipantType.Email;
    }

    /// <summary>
    /// Used to describe a participant that is being invited via SMS message.
    /// </summary>
    public class SmsParticipant : MeetingParticipant
    {
        /// <summary>
        /// Phone number for the participant
        /// </summary>
        public required string PhoneNumber { get; init; }

        /// <inheritdoc/>
        public override MeetingParticipantType Type { get; init; } = MeetingParticipantType.Sms;
    }
}
