/*
 * Requires each search result model to expose a read-only Url string.
 */
using System.Diagnostics.CodeAnalysis;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface ISearchResultDM
{
    string Url { get; }
}
