using Selrodex.UnifiedClient.Services.Models.Reports;
using Selrodex.UnifiedClient.Utility.Messaging;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum EndOfCallNotesMessageType
    {
        ShowOnlyEndOfCallNotes
    }
}
