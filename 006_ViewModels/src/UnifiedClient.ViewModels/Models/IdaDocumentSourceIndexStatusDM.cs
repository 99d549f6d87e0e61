/*
 * Holds the status text and finish time of a document source's indexing, read from the service
 * status's resolved values, with equality based on those two fields.
 */
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public class IdaDocumentSourceIndexStatusDM
{
    /// <summary>
    /// The status of the index operation.
    /// </summary>
    public string? Status { get; init; }

    /// <summary>
    /// The finished time of the most recently finished index operation.
    /// </summary>
    public DateTime? IndexTime { get; init; }

    /// <summary>
    /// Matches by substring, so any status text containing "InProgress" counts; a null status gives
    /// false.
    /// </summary>
    public bool InProgress => Status?.Contains("InProgress") ?? false;

    public override string ToString()
    {
        // Returns empty text unless both status and time are set, so a status without a time
        // displays nothing.
        if (Status is null || !IndexTime.HasValue)
            return string.Empty;

        return $"Indexing {Status} at {IndexTime}";
    }

    public static IdaDocumentSourceIndexStatusDM FromIdaDocumentSourceIndexStatus(IdaDocumentSourceIndexStatus status)
    {
        return new IdaDocumentSourceIndexStatusDM
        {
            IndexTime = status.Resolved.IndexTime,
            Status = status.Resolved.Status
        };
    }

    public override bool Equals(object? obj)
    {
        if (obj is not IdaDocumentSourceIndexStatusDM o)
            return false;

        return o.Status == Status &&
            o.IndexTime == IndexTime;
    }

    /// <summary>
    /// Hashes the same two fields that Equals compares, so equal instances hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Status, IndexTime);
    }
}
