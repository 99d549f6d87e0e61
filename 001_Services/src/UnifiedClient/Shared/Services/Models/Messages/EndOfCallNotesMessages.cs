using Selrodex.UnifiedClient.Services.Models.Reports;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum EndOfCallNotesMessageType
    {
        ShowOnlyEndOfCallNotes
    }
}
