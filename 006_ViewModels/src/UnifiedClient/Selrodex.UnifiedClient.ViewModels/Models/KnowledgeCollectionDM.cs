/*
 * Defines the view-layer models for a knowledge collection and its items. KnowledgeCollectionDM
 * keeps every item in one Items list of the base type. Convenience members filter that list by
 * runtime type or interface to get images, calls, meetings, recordings and SharePoint-backed
 * items. Those members build new lists on each read, so adding to a returned list does not change
 * Items. Defaults give new GUID ids, empty strings and UtcNow times, while Integration, Thumbnail
 * and Analysis start null.
 */
using Humanizer;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;
using Selrodex.UnifiedClient.PlatformInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class KnowledgeCollectionDM
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Author { get; set; } = string.Empty;
        public string AuthorId { get; set; } = string.Empty;
        public DateTime StartTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// MinValue means the collection has never been updated; LastUpdatedText then falls back to
        /// StartTime.
        /// </summary>
        public DateTime LastUpdated { get; set; } = DateTime.MinValue;
        public List<KnowledgeItemDM> Items { get; set; } = new List<KnowledgeItemDM>();
        public KnowledgeCollectionStateDM State { get; set; } = KnowledgeCollectionStateDM.Unknown;
        public List<string> SharedWith { get; set; } = new List<string>();
        public KnowledgeIntegrationDM Integration { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public string ReportUrl { get; set; } = string.Empty;

        //Convenience properties
        public List<ImageKnowledgeItemDM> Images => Items.FindAll(i => i is ImageKnowledgeItemDM).ConvertAll(input => (ImageKnowledgeItemDM)input);
        public List<CallKnowledgeItemDM> Calls => Items.FindAll(i => i is CallKnowledgeItemDM).ConvertAll(input => (CallKnowledgeItemDM)input);
        public List<MeetingKnowledgeItemDM> Meetings => Items.FindAll(i => i is MeetingKnowledgeItemDM).ConvertAll(input => (MeetingKnowledgeItemDM)input);
        public List<CallRecordingKnowledgeItemDM> CallRecordings => Items.FindAll(i => i is CallRecordingKnowledgeItemDM).ConvertAll(input => (CallRecordingKnowledgeItemDM)input);
        public List<VideoRecordingKnowledgeItemDM> VideoRecordings => Items.FindAll(i => i is VideoRecordingKnowledgeItemDM).ConvertAll(input => (VideoRecordingKnowledgeItemDM)input);
        /// <summary>
        /// Uses plain string equality. Because ServerCallId defaults to empty, passing "" returns
        /// the images not tied to any call.
        /// </summary>
        public List<ImageKnowledgeItemDM> ImagesForCall(string serverCallId) => Images.Where(i => i.ServerCallId == serverCallId).ToList();
        
        /// <summary>
        /// Sorted newest first, so element 0 is the recording with the latest RecordingStartTime.
        /// </summary>
        public List<CallRecordingKnowledgeItemDM> CallRecordingsForCall(string serverCallId) => CallRecordings
            .Where(i => i.ServerCallId == serverCallId)
            .OrderByDescending(i => i.RecordingStartTime)
            .ToList();
        
        public List<VideoRecordingKnowledgeItemDM> VideoRecordingsForCall(string serverCallId) => VideoRecordings.Where(i => i.ServerCallId == serverCallId).ToList();
        
        /// <summary>
        /// Selects every item implementing the interface, for example image, file and video
        /// recording items.
        /// </summary>
        public List<ISharePointKnowledgeItemDM> SharePointItems => Items.FindAll(i => i is ISharePointKnowledgeItemDM).ConvertAll(input => (ISharePointKnowledgeItemDM)input);

        /// <summary>
        /// Humanizer turns the chosen time into relative text, so a value two hours old becomes "2
        /// hours ago" inside the localized format. By default it treats the value as UTC, which
        /// matches the UtcNow defaults.
        /// </summary>
        public string LastUpdatedText =>
            string.Format(Strings.LastUpdatedPartial,
                (LastUpdated != DateTime.MinValue ? LastUpdated : StartTime).Humanize());
    }

    public class KnowledgeItemDM
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string AuthorId { get; set; } = string.Empty;
        public string Author { get; set; } = string.Empty;
        public KnowledgeItemTypeDM ItemType { get; set; }
        public DateTime CreatedDateTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// For base items, mapping ignores Location, so this empty coordinate stays unless the item
        /// is an image.
        /// </summary>
        public GeoCoordinate Location { get; set; } = new GeoCoordinate();
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Gives a one-line summary of id, names and type; the author, times, location and tags are
        /// left out.
        /// </summary>
        public override string ToString()
        {
            return $"Id: {Id}, Name: {Name}, DisplayName: {DisplayName}, Type: {ItemType}";
        }
    }

    public class ImageKnowledgeItemDM : KnowledgeItemDM, ISharePointKnowledgeItemDM
    {
        /// <summary>
        /// -1 marks a size that has not been set, as opposed to a real zero-byte file.
        /// </summary>
        public long FileSize { get; set; } = -1;
        public KnowledgeItemThumbnailDM Thumbnail { get; set; }
        public string Url { get; set; } = string.Empty;
        public string DriveId { get; set; } = string.Empty;
        public bool CanReadFile { get; set; } = false;
        public bool CanWriteFile { get; set; } = false;
        public CVAnalysisDM Analysis { get; set; }
        public string ServerCallId { get; set; } = string.Empty;
    }

    public class KnowledgeItemThumbnailDM
    {
        public string KnowledgeItemId { get; set; } = string.Empty;
        public string ThumbnailUrl { get; set; } = string.Empty;
        public KnowledgeItemThumbnailStateDM State { get; set; }
        public string Url { get; set; } = string.Empty;
    }

    public class CallKnowledgeItemDM : KnowledgeItemDM
    {
        public string ServerCallId { get; set; } = string.Empty;
        public string GroupCallId { get; set; } = string.Empty;
        public string GroupCallTopic { get; set; } = string.Empty;
        public DateTime StartTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Mapping ignores Duration, so after mapping it stays Zero unless set separately.
        /// </summary>
        public TimeSpan Duration { get; set; } = TimeSpan.Zero;
        public string TranscriptUrl { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public string CallSummaryId { get; set; } = string.Empty;
    }

    public class MeetingKnowledgeItemDM : KnowledgeItemDM
    {
        public string MeetingId { get; set; } = string.Empty;
        public bool IsTeamsMeeting { get; set; } = false;
    }

    public class FileKnowledgeItemDM : KnowledgeItemDM, ISharePointKnowledgeItemDM
    {
        public long FileSize { get; set; } = -1;
        public KnowledgeItemThumbnailDM Thumbnail { get; set; }
        
        public string Url { get; set; } = string.Empty;
        public string DriveId { get; set; } = string.Empty;
        public bool CanReadFile { get; set; } = false;
        public bool CanWriteFile { get; set; } = false;
        public string ContentType { get; set; } = string.Empty;
    }
    
    public class KnowledgeIntegrationDM
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// A positional record, so two participants with the same name, user id and Teams flag compare
    /// equal.
    /// </summary>
    public record CallDetailsParticipantDM(string Name, string UserId, bool IsTeamsUser);

    public class CallDetailsDM
    {
        public string ServerCallId { get; set; } = string.Empty;
        public string MeetingId { get; set; } = string.Empty;
        public string Topic { get; set; } = string.Empty;
        public DateTime StartTime { get; set; } = DateTime.UtcNow;
        public DateTime LastActivity { get; set; } = DateTime.UtcNow;
        public List<CallDetailsParticipantDM> Participants { get; set; } = new List<CallDetailsParticipantDM>();
        /// <summary>
        /// For a 10:00 start with last activity at 10:45, the duration is 45 minutes. If the last
        /// activity comes before the start, it clamps to zero instead of going negative.
        /// </summary>
        public TimeSpan Duration => LastActivity >= StartTime ? (LastActivity - StartTime) : TimeSpan.Zero;
        public bool IsTeamsCall { get; set; } = false;
        public string EndOfCallNotes { get; set; } = string.Empty;
        /// <summary>
        /// Returns the localized "no notes" text when the notes are null or empty.
        /// </summary>
        public string EndOfCallNotesDisplayText => string.IsNullOrEmpty(EndOfCallNotes) ? Strings.NoNotesAvailable : EndOfCallNotes;
    }

    public class EndOfCallNotesResultDM
    {
        public bool Success { get; set; } = false;
        public string LockedByUserId { get; set; } = string.Empty;
        public string EndOfCallNotes { get; set; } = string.Empty;
    }
}
