// Stands in for the Microsoft.Graph v4 client library: the v1.0 resource models read and written as Graph JSON, and the DateTimeTimeZone extension.
using System.Globalization;
using System.Text.Json.Serialization;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; } = null!;

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class User : Entity
    {
        public string DisplayName { get; set; } = null!;

        public string GivenName { get; set; } = null!;

        public string Surname { get; set; } = null!;

        public string Mail { get; set; } = null!;

        public string UserPrincipalName { get; set; } = null!;
    }

    /// <summary>
    /// Site carries only the Entity members here, while the library's Site also has properties such
    /// as its display name, web URL and drive.
    /// </summary>
    public class Site : Entity;

    public class Drive : Entity
    {
        public string Name { get; set; } = null!;

        public string WebUrl { get; set; } = null!;
    }

    public class DriveItem : Entity
    {
        public string Name { get; set; } = null!;

        public string WebUrl { get; set; } = null!;

        public long? Size { get; set; }

        public DateTimeOffset? LastModifiedDateTime { get; set; }

        public IdentitySet CreatedBy { get; set; } = null!;

        public ItemReference ParentReference { get; set; } = null!;

        public Folder? Folder { get; set; }
    }

    public class ItemReference
    {
        public string DriveId { get; set; } = null!;
    }

    public class Folder
    {
        public int? ChildCount { get; set; }
    }

    public class IdentitySet
    {
        public Identity? User { get; set; }
    }

    public class Identity
    {
        public string DisplayName { get; set; } = null!;
    }

    public class Thumbnail
    {
        public string Url { get; set; } = null!;
    }

    public class DriveItemUploadableProperties
    {
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; } = null!;

        public DateTimeOffset? ExpirationDateTime { get; set; }

        public IEnumerable<string> NextExpectedRanges { get; set; } = null!;

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class AppRoleAssignment : Entity
    {
        public Guid? PrincipalId { get; set; }

        public string PrincipalType { get; set; } = null!;

        public string PrincipalDisplayName { get; set; } = null!;
    }

    public class Event : Entity
    {
        public string Subject { get; set; } = null!;

        public bool? IsCancelled { get; set; }

        public ItemBody Body { get; set; } = null!;

        public DateTimeTimeZone Start { get; set; } = null!;

        public DateTimeTimeZone End { get; set; } = null!;

        public Location Location { get; set; } = null!;

        public OnlineMeetingInfo OnlineMeeting { get; set; } = null!;

        public Recipient Organizer { get; set; } = null!;

        public IEnumerable<Attendee> Attendees { get; set; } = null!;

        public PatternedRecurrence? Recurrence { get; set; }

        public string SeriesMasterId { get; set; } = null!;
    }

    public class ItemBody
    {
        public string Content { get; set; } = null!;
    }

    public class DateTimeTimeZone
    {
        public string DateTime { get; set; } = null!;

        public string TimeZone { get; set; } = null!;
    }

    public class Location
    {
        public string DisplayName { get; set; } = null!;
    }

    public class OnlineMeetingInfo
    {
        public string JoinUrl { get; set; } = null!;
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; } = null!;
    }

    public class Attendee : Recipient;

    public class EmailAddress
    {
        public string Name { get; set; } = null!;

        public string Address { get; set; } = null!;
    }

    /// <summary>
    /// PatternedRecurrence has no members here, so recurrence details are not read, while the
    /// library's class carries Pattern and Range.
    /// </summary>
    public class PatternedRecurrence;
}

namespace Microsoft.Graph.Extensions
{
    public static class DateTimeTimeZoneExtensions
    {
        /// <summary>The date and time, of kind Utc or Local where its time zone is UTC or the local one, else Unspecified.</summary>
        public static DateTime ToDateTime(this DateTimeTimeZone dateTimeTimeZone)
        {
            var dateTime = DateTime.Parse(dateTimeTimeZone.DateTime, CultureInfo.InvariantCulture, DateTimeStyles.None);
            // A missing or unknown time zone gives an Unspecified result here, whereas the library
            // looks the zone up with FindSystemTimeZoneById and so throws
            // TimeZoneNotFoundException.
            var zone = TimeZoneInfo.TryFindSystemTimeZoneById(dateTimeTimeZone.TimeZone ?? string.Empty, out var found) ? found : null;
            var kind = zone?.Id == TimeZoneInfo.Utc.Id || dateTimeTimeZone.TimeZone == "UTC" ? DateTimeKind.Utc
                : zone?.Id == TimeZoneInfo.Local.Id ? DateTimeKind.Local : DateTimeKind.Unspecified;
            return DateTime.SpecifyKind(dateTime, kind);
        }
    }
}
