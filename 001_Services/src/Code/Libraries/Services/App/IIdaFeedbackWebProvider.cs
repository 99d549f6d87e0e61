/*
 * Declares web-side feedback calls that match IIdaFeedbackService, but every method takes an
 * explicit tenantId, so the caller must supply the tenant.
 */
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;
using Selrodex.UnifiedClient.Services.Models.Ida;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IIdaFeedbackWebProvider
    {
        Task<DocumentFeedback> GetDocumentFeedbackAsync(string tenantId, string feedbackId);

        Task<DocumentFeedback> AddOrUpdateDocumentFeedbackAsync(string tenantId,
            DocumentFeedback feedback);


        /// <summary>
        /// Differs from the service method: it names the index indexId instead of sourceId and
        /// takes document types as IEnumerable rather than IList.
        /// </summary>
        Task<IdaFeedbackSearchResults> SearchDocuments(
            string tenantId,
            string indexId,
            string searchText,
            IEnumerable<DocumentType> documentTypes,
            IList<string> orderBy,
            int page, int pageSize,
            CancellationToken ct);
    }
}
