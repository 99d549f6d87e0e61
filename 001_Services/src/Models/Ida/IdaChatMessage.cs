/*
 * Builds a chat message from plain fields plus a JSON string of references, which it turns into a
 * list of IdaReference.
 */
using System.Text.Json;

namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaChatMessage
{
    public IdaChatMessage(
        string? sequenceId,
        string? senderId,
        string? senderDisplayName,
        string? message,
        string? context,
        string? rawContext,
        DateTimeOffset createdOn,
        string? references)
    {
        SequenceId = sequenceId;
        SenderId = senderId;
        SenderDisplayName = senderDisplayName;
        Message = message;
        Context = context;
        RawContext = rawContext;
        CreatedOn = createdOn;

        // A null or empty string, or any JSON that fails to deserialize, yields an empty list
        // instead of an exception. The literal JSON "null" deserializes to null, so References can
        // still end up null.
        try
        {
            References = string.IsNullOrEmpty(references) ? new List<IdaReference>() : JsonSerializer.Deserialize<List<IdaReference>>(references);
        }
        catch
        {
            References = new List<IdaReference>();
        }
    }

    public string? SequenceId { get; set; }
    public string? SenderId { get; set; }
    public string? SenderDisplayName { get; set; }
    public string? Message { get; set; }
    public string? Context { get; set; }
    public string? RawContext { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public List<IdaReference>? References { get; set; }
}
