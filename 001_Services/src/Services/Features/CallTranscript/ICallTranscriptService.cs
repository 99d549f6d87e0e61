using Selrodex.UnifiedClient.Services.Models.CallTranscript;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

/// <summary>
/// Interface for Call Transcript.
/// </summary>
public interface ICallTranscriptService : IServiceBase, INotifyPropertyChanged
{
    /// <summary>
    /// Gets transcript from a collection by callId.
    /// </summary>
    /// <param name="knowledgeCollectionId"></param>
    /// <param name="callId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>An object containing transcript or null if transcript not found.</returns>
    Task<CallTranscript?> GetTranscriptAsync(string knowledgeCollectionId, string callId, CancellationToken? cancellationToken = default);

    /// <summary>
    /// Gets transcript status from a collection.
    /// </summary>
    /// <param name="knowledgeCollectionId"></param>
    /// <param name="callId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>Transcript status.</returns>
    Task<CallTranscriptStatus> GetTranscriptStatusAsync(string knowledgeCollectionId, string callId, CancellationToken? cancellationToken = default);

    /// <summary>
    /// Gets Transcript summary
    /// </summary>
    /// <param name="knowledgeCollectionId"></param>
    /// <param name="callId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A list containing transcript summary or null if transcript not found.</returns>
    Task<CallTranscriptSummary?> GetTranscriptSummaryAsync(string knowledgeCollectionId, string callId, CancellationToken? cancellationToken = default);

    /// <summary>
    /// Updates a given call transcript summary in a collection.
    /// </summary>
    /// <param name="knowledgeCollectionId"></param>
    /// <param name="callId"></param>
    /// <param name="updatedSummary"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task UpdateTranscriptSummaryAsync(string knowledgeCollectionId, string callId, string updatedSummary, CancellationToken? cancellationToken = default);
}
