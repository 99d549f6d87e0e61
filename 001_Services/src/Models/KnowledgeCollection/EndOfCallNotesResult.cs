/*
 * Carries end-of-call notes, a success flag and the locking user's id.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class EndOfCallNotesResult
{
    public bool Success { get; set; }

    public string LockedByUserId { get; set; } = string.Empty;

    public string EndOfCallNotes { get; set; } = string.Empty;
}
