/*
 * Passes document feedback lookups, upserts and searches straight through to a web provider,
 * adding the signed-in user's tenant id to each call. It keeps no state of its own beyond its
 * dependencies.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.CognitiveSearch;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models.Ida;
using System.Threading;

namespace Selrodex.UnifiedClient.Services
{
    public class IdaFeedbackService : ServiceBase, IIdaFeedbackService
    {
        private readonly IIdaFeedbackWebProvider _idaFeedbackWebProvider;
        private readonly IAuthService _authService;

        public IdaFeedbackService(IBaseServices baseServices, IAuthService authService, IIdaFeedbackWebProvider idaFeedbackWebProvider) : base(baseServices)
        {
            _authService = authService;
            _idaFeedbackWebProvider = idaFeedbackWebProvider;
        }

        public async Task<DocumentFeedback> GetDocumentFeedbackAsync(string feedbackId)
        {
            return await _idaFeedbackWebProvider.GetDocumentFeedbackAsync(TenantId, feedbackId);
        }
        
        public async Task<DocumentFeedback> AddOrUpdateDocumentFeedbackAsync(DocumentFeedback feedback)
        {
            return await _idaFeedbackWebProvider.AddOrUpdateDocumentFeedbackAsync(TenantId, feedback);
        }

        /// <summary>
        /// All search arguments, including the cancellation token, go to the provider unchanged;
        /// the other two calls take no token.
        /// </summary>
        public async Task<IdaFeedbackSearchResults> SearchDocumentsAsync(string sourceId, string search, IList<DocumentType> documentTypes, IList<string> orderBy, int page,
            int pageSize, CancellationToken ct)
        {
            return await _idaFeedbackWebProvider.SearchDocuments(TenantId, sourceId, search, documentTypes, orderBy, page, pageSize, ct);
        }


        /// <summary>
        /// Read again on every call, so it follows login changes; it is an empty string when no
        /// user is signed in.
        /// </summary>
        private string TenantId => _authService.User?.TenantId ?? string.Empty;
    }
}
