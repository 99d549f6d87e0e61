/*
 * Declares the feedback service: it fetches a DocumentFeedback by id, saves it with add-or-update,
 * and runs paged searches of documents filtered by type and sorted by keys the caller gives, with
 * cancellation.
 */
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;
using Selrodex.UnifiedClient.Services.Models.Ida;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IIdaFeedbackService : IServiceBase
    {
        Task<DocumentFeedback> GetDocumentFeedbackAsync(string feedbackId);
        Task<DocumentFeedback> AddOrUpdateDocumentFeedbackAsync(
            DocumentFeedback feedback);
        /// <summary>
        /// page and pageSize choose the window of results returned, and ct lets a caller cancel a
        /// search that is still running.
        /// </summary>
        Task<IdaFeedbackSearchResults> SearchDocumentsAsync(
            string sourceId, //which index (knowledge collection vs. admin console)
            string search,
            IList<DocumentType> documentTypes,
            IList<string> orderBy, //orderBy value, usually specific to document type
            int page,
            int pageSize,
            CancellationToken ct);
    }
}
