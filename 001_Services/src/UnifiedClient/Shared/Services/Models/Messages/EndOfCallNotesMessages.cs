
/*
 * Message type asking that only the end-of-call notes be shown.
 */
namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum EndOfCallNotesMessageType
    {
        ShowOnlyEndOfCallNotes
    }
}
