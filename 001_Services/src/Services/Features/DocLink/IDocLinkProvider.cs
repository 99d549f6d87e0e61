/*
 * Contract that builds a doc link from a search term synchronously, looks up link info
 * asynchronously, and reads a URL's metadata as a string pair.
 */
using Selrodex.UnifiedClient.Services.Models.Search;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IDocLinkProvider
{
    public const string APIName = "DOCLINK_API";

    string GetDocLink(string searchTerm);

    Task<DoclinkResult> GetDocLinkInfoAsync(string searchTerm, CancellationToken cancellationToken);

    Task<(string, string)> GetMetadataAsync(string url, CancellationToken cancellationToken);
}
