using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.Meetings
{
    /// <summary>
    /// Used within a MeetingRequest to indicate the set of changes to the participants for an existing meeting.
    /// </summary>
    public class MeetingParticipantRequest
    {
        /// <summary>
        /// Specifies whether to resend invites to all users that are currently invited to the meeting.  Applies to all
        /// users that are currently invited to the meeting.  This flag does not need to accompany a request that adds new
        /// participants, since they will be sent invites by default.
        /// </summary>
        public bool ResendInvites { get; set; }

        /// <summary>
        /// Contains the list of new knowledge network (graph) users' to invite.
        /// </summary>
        public List<UserParticipantRequest> Users { get; set; } = new();

        /// <summary>
        /// Contains the list of new email guest to invite.
        /// </summary>
        public List<string> Emails { get; set; } = new();

        /// <summary>
        /// Contains the list of new phone number guests to invite.
        /// </summary>
        public List<string> PhoneNumbers { get; set; } = new();
    }

    /// <summary>
    /// Used to represent Unified Client (graph) users to invite to the meeting.
    /// </summary>
    public class UserParticipantRequest
    {
        /// <summary>
        /// Graph ID of the user
        /// </summary>
        public required string Id { get; set; }

        /// <summary>
        /// Display name of the user (for those invited, this is captured as their reason for inviting)
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Email of the user
        /// </summary>
        public string? Email { get; set; }

        /// <summary>
        /// True to send the user an invite
        /// </summary>
        public bool SendInvite { get; set; }
    }
}
