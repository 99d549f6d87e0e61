/*
 * Records which Microsoft permission scopes were granted, with one boolean per scope. The record
 * is built from a list of scope strings and is compared with another record field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration
{
    public sealed class MicrosoftPermissions : IEquatable<MicrosoftPermissions>
    {
        public bool FilesReadWriteAll { get; set; }
        public bool FilesReadAll { get; set; }
        public bool SitesSelected { get; set; }
        public bool MailRead { get; set; }
        public bool UserReadAll { get; set; }
        public bool CalendarsRead { get; set; }
        public bool ApplicationReadAll { get; set; }
        public bool GroupMemberReadAll { get; set;  }

        public static MicrosoftPermissions FromScopes(IEnumerable<string> scopes)
        {
            // Each flag is set when its exact scope string is in scopes. Matching uses default
            // string equality, so case must match and unknown scopes are ignored. For example,
            // {"Mail.Read", "User.Read.All"} sets only MailRead and UserReadAll. A null scopes
            // argument throws.
            var permissions = new MicrosoftPermissions
            {
                FilesReadWriteAll = scopes.Contains("Files.ReadWrite.All"),
                FilesReadAll = scopes.Contains("Files.Read.All"),
                SitesSelected = scopes.Contains("Sites.Selected"),
                MailRead = scopes.Contains("Mail.Read"),
                UserReadAll = scopes.Contains("User.Read.All"),
                CalendarsRead = scopes.Contains("Calendars.Read"),
                ApplicationReadAll = scopes.Contains("Application.Read.All"),
                GroupMemberReadAll = scopes.Contains("GroupMember.Read.All"),
            };

            return permissions;
        }

        /// <summary>
        /// Two records are equal only when all eight flags match, and a null other gives false.
        /// </summary>
        public bool Equals(MicrosoftPermissions? other)
        {
            if (other == null) { return false; }
            return (FilesReadWriteAll == other.FilesReadWriteAll &&
                FilesReadAll == other.FilesReadAll &&
                SitesSelected == other.SitesSelected &&
                MailRead == other.MailRead &&
                UserReadAll == other.UserReadAll &&
                CalendarsRead == other.CalendarsRead &&
                ApplicationReadAll == other.ApplicationReadAll &&
                GroupMemberReadAll == other.GroupMemberReadAll);
        }
    }
}
