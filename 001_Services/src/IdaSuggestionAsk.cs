/*
 * Extends the base ask with a chat message history, empty by default.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaSuggestionAsk : IdaAsk
{
    public IList<IdaChatMessageDto> ChatHistory { get; set; } = new List<IdaChatMessageDto>();
}
