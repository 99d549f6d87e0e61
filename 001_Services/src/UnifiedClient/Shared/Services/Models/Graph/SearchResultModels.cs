/*
 * Minimal contract for a search result: the only member this interface exposes is a read-only Url.
 */
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Search;
using System.Reflection.Metadata;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.SearchResults
{
    public interface ISearchResult
    {
        string Url { get; }
    }
}
