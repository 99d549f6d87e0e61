/*
 * Contract for fetching call transcripts, their summaries and the status of each, keyed by
 * knowledge collection id and call id, plus replacing a summary with new lines.
 */
using Selrodex.UnifiedClient.Services.Models.CallTranscript;
using System.Threading.Tasks;
using System.Threading;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Interface for Call Transcript Provider.
/// </summary>
public interface ICallTranscriptProvider
{
    /// <summary>
    /// The token is supplied here, apart from the request methods, which take no token parameter.
    /// </summary>
    void SetBearerToken(string bearerToken);

    /// <summary>
    /// Each fetch returns a nullable result and accepts a cancellation token.
    /// </summary>
    Task<CallTranscript?> DownloadTranscriptAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken);

    Task<CallTranscriptStatus?> GetTranscriptStatusAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken);

    Task<CallTranscriptSummary?> GetTranscriptSummaryAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken);

    Task<CallTranscriptStatus?> GetTranscriptSummaryStatusAsync(string knowledgeCollectionId, string callId, CancellationToken cancellationToken);

    Task<CallTranscriptSummary?> UpdateTranscriptSummaryAsync(string knowledgeCollectionId, string callId, string[] updatedSummary, CancellationToken cancellationToken);
}
