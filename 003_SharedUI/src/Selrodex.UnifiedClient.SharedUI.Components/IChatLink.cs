/*
 * Opens chat sources and URLs, optionally in the document viewer, and turns a parsed Markdown link
 * into a URL string.
 */
using Markdig.Syntax.Inlines;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.SharedUI.Components;

public interface IChatLink
{
    Task LaunchSourceAsync(IdaSourceLinkDM source, bool isDocumentViewerEnabled);
    Task LaunchUrlAsync(string url, bool isDocumentViewerEnabled);
    string TransformUrl(LinkInline url);
}
