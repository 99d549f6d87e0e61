/*
 * Contract for managing a tenant's document sources: get one or all, create, update, delete, begin
 * indexing, and resolve a document URL. Every method is scoped by tenant id.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.SearchResults;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IIdaDocumentSourceProvider
{
    Task<IdaDocumentSource> GetSourceAsync(string tenantId, string sourceId);
    Task<IList<IdaDocumentSource>> GetSourcesAsync(string tenantId);
    Task<IdaDocumentSource> UpdateSourceAsync(string tenantId, IdaDocumentSource source);
    Task<IdaDocumentSource> CreateSourceAsync(string tenantId, IdaDocumentSource source);
    /// <summary>
    /// Returns a plain Task with no result, unlike the other calls.
    /// </summary>
    Task BeginIndexSourceAsync(string tenantId, string Id);
    Task<bool> DeleteSourceAsync(string tenantId, string sourceId);
    Task<string> GetDocumentUrlAsync(string tenantId, string baseUrl);
}
