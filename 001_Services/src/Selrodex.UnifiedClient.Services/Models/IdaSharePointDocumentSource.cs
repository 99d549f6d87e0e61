/*
 * A SharePoint document source whose Type is fixed to SharePoint. It adds a site, a query, a query
 * path and an Azure tenant id to the shared fields.
 */
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.Services.Models;

public class IdaSharePointDocumentSource : IdaDocumentSource
{
    public override IdaDocumentSourceType Type => IdaDocumentSourceType.SharePoint;

    public string SharePointSite { get; set; } = string.Empty;

    public string Query { get; set; } = string.Empty;

    public string QueryPath { get; set; } = string.Empty;

    public string AzureTenantId { get; set; } = string.Empty;

    /// <summary>
    /// Empty only when the base endpoint and key and all four SharePoint fields are null or empty.
    /// </summary>
    public override bool IsEmpty()
    {
        return
            base.IsEmpty() &&
            SharePointSite.IsNullOrEmpty() &&
            Query.IsNullOrEmpty() &&
            QueryPath.IsNullOrEmpty() &&
            AzureTenantId.IsNullOrEmpty();
    }

    public IdaSharePointDocumentSource()
    {

    }

    /// <summary>
    /// Sets Name and keeps UseDefaultAISearch true. The parameterless constructor leaves every
    /// property at its initializer.
    /// </summary>
    public IdaSharePointDocumentSource(string name)
    {
        Name = name;
        UseDefaultAISearch = true;
    }
}
