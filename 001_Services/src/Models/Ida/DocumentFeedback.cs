namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class DocumentFeedback
{
    public enum FeedbackType
    {
        State = 0,
        Vote = 1
    }

    /// <summary>
    /// A value indicating that a document is "hidden" from chat responses. This 
    /// will be used in the underlying document source filter in the chat (retrieval) 
    /// service when generating a response.
    /// </summary>
    public enum StateValue
    {
        Excluded = 0,
        Included = 1
    }

    /// <summary>
    /// Represents a simple user-based vote indicating the usefulness of the associated 
    /// document.
    /// </summary>
    /// <remarks>
    /// Do not change the underlying numeric values of these types as they correspond
    /// to the database schema.
    /// </remarks>
    public enum VoteValue
    {
        Down = -1,
        None = 0,
        Up = 1
    }

    public DocumentFeedback() { }

    public DocumentFeedback(string id, string documentId, string documentSourceId, FeedbackType type, int value)
    {
        Id = id;
        DocumentId = documentId;
        DocumentSourceId = documentSourceId;
        Type = type;
        Value = value;
    }

    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string DocumentId { get; set; } = string.Empty;

    public string DocumentSourceId { get; set; } = string.Empty;

    public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// 0 = State
    /// 1 = Vote
    /// </summary>
    public FeedbackType Type { get; set; }

    /// <summary>
    /// Values depend on the feedback type:
    /// FeedbackType.State (StateValue)
    ///		0 = Excluded
    ///		1 = Included
    /// FeedbackType.Vote (VoteValue)
    ///		-1 = Down
    ///		0 = None
    ///		1 = Up
    /// </summary>
    public int Value { get; set; }
}
