/*
 * Holds one chat thread for the list view, built from an Azure Communication Services ChatThread,
 * from an IdaChatThread, or directly from parts. The ChatThread constructor fills Participants
 * first and then derives AvatarInitials and ProfilePicture from the first participant who is not
 * the local user, so that order matters. Update rebuilds the thread from an IdaChatThread in
 * place, and Names, AnyNewMessages, IsGroupChat and IsIdaChat are computed on each read.
 */
using Azure.Communication.Chat;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Models.Chat;
using Selrodex.UnifiedClient.Services.Models.Ida;
using Selrodex.UnifiedClient.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selrodex.UnifiedClient.ViewModels.Models
{
    public class ChatThreadDM
    {
        /// <summary>
        /// Pairs a participant's raw user id with a display name and an optional picture.
        /// </summary>
        public class ChatParticpantDM
        {
            public ChatParticpantDM(string acsuserid, string name)
            {
                AcsUserId = acsuserid;
                Name = name;
            }

            public string AcsUserId { get; set; }
            public string? Name { get; set; }
            public string? ProfilePicture { get; set; }
        }

        public string ThreadId { get; private set; } = string.Empty;
        public string Topic { get; private set; } = string.Empty;
        public List<ChatParticpantDM> Participants { get; private set; } = new List<ChatParticpantDM>();
        public string LastMessage { get; set; } = string.Empty;
        public string AvatarInitials { get; private set; } = string.Empty;
        public string GroupId { get; private set; } = string.Empty;
        public int NewMessageCount { get; set; }

        public bool AnyNewMessages => NewMessageCount != 0;
        public DateTimeOffset? LastActivityUtc { get; private set; }
        public string? ProfilePicture { get; }
        public bool IsGroupChat => string.IsNullOrEmpty(GroupId) is false;
        /// <summary>
        /// A thread counts as an Ida chat purely by its id prefix, so Ida thread ids need the
        /// "ida-" start.
        /// </summary>
        public bool IsIdaChat => ThreadId.StartsWith("ida-");

        public string Names
        {
            get
            {
                StringBuilder str = new StringBuilder();

                foreach (ChatParticpantDM cp in Participants)
                {
                    // The separator goes before every entry except the first, so three names give
                    // "A, B, C".
                    str.Append(str.Length == 0?string.Empty:", ");
                    // A null entry shows as the localized unknown text.
                    str.Append(cp == null?Strings.Unknown:cp.Name);
                }

                return str.ToString();
            }
        }

        /// <summary>
        /// GetProfilePicture is optional; when null, participants get no picture, otherwise it is
        /// called once per participant with the raw user id.
        /// </summary>
        public ChatThreadDM(ChatThread ct, string localUserid, Func<string, string> GetProfilePicture)
        {
            ThreadId = ct.ChatThreadId;
            Topic = ct.Topic;
            Participants = new List<ChatParticpantDM>(); 
            foreach (ChatParticipant part in ct.Participants)
            {
                var cp = new ChatParticpantDM(part.User.RawId, part.DisplayName);
                if (GetProfilePicture is not null) cp.ProfilePicture = GetProfilePicture(part.User.RawId);
                Participants.Add(cp);
            }
            LastActivityUtc = ct.LastActivityUtc;
            LastMessage = ct.LastMessage;
            NewMessageCount = ct.NewMessageCount;
            // Both lookups need Participants to be filled above.
            AvatarInitials = Initials(localUserid);
            ProfilePicture = ProfilePhoto(localUserid);
            GroupId = ct.GroupId;
        }

        /// <summary>
        /// Builds a thread with no group, zero unread messages and the activity time set to now,
        /// keeping the given list instance as Participants.
        /// </summary>
        public ChatThreadDM(string threadId, string topic, List<ChatParticpantDM> parts, string lastMessage = "", string initials = "")
        {
            ThreadId = threadId;
            Topic = topic;
            Participants = parts;
            LastMessage = lastMessage;
            AvatarInitials = initials;
            GroupId = "";
            LastActivityUtc = DateTimeOffset.UtcNow;
            NewMessageCount = 0;
        }

        public ChatThreadDM(IdaChatThread ict) 
        {
            Update(ict);
        }

        public void Update(IdaChatThread ict)
        {
            ThreadId = ict.ChatThreadId;
            Topic = ict.Topic;
            // A fresh list replaces the old one, so earlier participants are dropped on each
            // update.
            Participants = new List<ChatParticpantDM>();
            foreach (Services.Participant part in ict.Participants) 
            {
                // Participants missing an id or a name are skipped; a repeated id keeps one entry
                // and takes the later name.
                if (part.Id is not null && part.DisplayName is not null)
                {
                    var cp = Participants.FirstOrDefault(cp => cp.AcsUserId == part.Id);
                    if (cp is null)
                    {
                        Participants.Add(new ChatParticpantDM(part.Id, part.DisplayName));
                    }
                    else
                    {
                        cp.Name = part.DisplayName;
                    }
                }
            }
            LastActivityUtc = ict.LastActivityUtc;
            LastMessage = string.IsNullOrWhiteSpace(ict.LastMessage) == false? ict.LastMessage : string.Empty ;
            // Ida threads always start with no unread messages and the localized Ida label as
            // initials.
            NewMessageCount = 0;
            AvatarInitials = Strings.Ida;
            GroupId = ict.GroupId;

        }

        private string? ProfilePhoto(string localUserid)
        {
            string? profilePicture = string.Empty;

            // Picks the first participant who is not the local user, which in a two-person chat is
            // the other side; with no such participant the result stays an empty string.
            var part = Participants.FirstOrDefault(cp => cp.AcsUserId != localUserid);
            if (part != null) profilePicture = part.ProfilePicture;

            return profilePicture;
        }

        private string Initials(string localUserid)
        {
            StringBuilder initials = new StringBuilder();
            var part = Participants.FirstOrDefault(cp => cp.AcsUserId != localUserid);
            if (part != null) initials.Append(part.Name.Initials()); 

            return initials.ToString();
        }
    }
}
