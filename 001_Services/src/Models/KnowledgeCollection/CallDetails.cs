/*
 * Records a finished call: identifiers, topic, timing, participants and end-of-call notes.
 * Duration and the notes display text are computed from the stored fields on each read.
 * Participants are added through AddParticipant, which keeps one entry per user id.
 */
using Resources = Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public record CallDetailsParticipant(string Name, string UserId, bool IsTeamsUser);

/// <summary>
/// Object that contains the results of a call once it has ended
/// </summary>
public class CallDetails
{
    public string ServerCallId { get; set; } = string.Empty;

    public string MeetingId { get; set; } = string.Empty;

    public string Topic { get; set; } = string.Empty;

    public DateTime StartTime { get; set; } = DateTime.UtcNow;

    public DateTime LastActivity { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Example: start 10:00, last activity 10:45 gives 45 minutes; a last activity before the start
    /// gives zero instead of a negative span.
    /// </summary>
    public TimeSpan Duration
    {
        get
        {
            if (LastActivity >= StartTime)
                return LastActivity - StartTime; // Calculate the duration
            else
                return TimeSpan.Zero;
        }
    }

    public bool IsTeamsCall { get; set; }

    public List<CallDetailsParticipant> Participants { get; set; }
        = new List<CallDetailsParticipant>();

    public string EndOfCallNotes { get; set; } = string.Empty;

    public string EndOfCallNotesDisplayText
    {
        // Null or empty notes show the localized "no notes" text; whitespace-only notes are
        // returned unchanged.
        get
        {
            if (string.IsNullOrEmpty(EndOfCallNotes))
                return Resources.Strings.NoNotesAvailable;
            return EndOfCallNotes;
        }
    }

    /// <summary>
    /// Matches on UserId with case-sensitive ordinal equality. The first entry for an id is kept,
    /// and a later one with the same id but a different name is ignored.
    /// </summary>
    public void AddParticipant(CallDetailsParticipant participant)
    {
        var existingParticipant = Participants.Find(p => p.UserId.Equals(participant.UserId));
        if (existingParticipant == null)
        {
            Participants.Add(participant);
        }
    }
}
