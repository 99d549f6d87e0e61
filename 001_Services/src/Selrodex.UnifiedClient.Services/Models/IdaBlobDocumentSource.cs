/*
 * A blob-storage document source whose Type is fixed to Blob by a getter override. It adds a
 * storage connection string and a container name to the shared source fields.
 */
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.Services.Models;

public class IdaBlobDocumentSource : IdaDocumentSource
{
    public override IdaDocumentSourceType Type => IdaDocumentSourceType.Blob;

    public string DocumentStorageAccountConnectionString { get; set; } = string.Empty;

    public string DocumentStorageAccountContainerName { get; set; } = string.Empty;

    public IdaBlobDocumentSource()
    {

    }

    /// <summary>
    /// Sets Name and keeps UseDefaultAISearch true. The parameterless constructor leaves every
    /// property at its initializer.
    /// </summary>
    public IdaBlobDocumentSource(string name)
    {
        Name = name;
        UseDefaultAISearch = true;
    }

    /// <summary>
    /// Empty only when the base endpoint and key and both storage fields are null or empty.
    /// </summary>
    public override bool IsEmpty()
    {
        return base.IsEmpty() &&
            DocumentStorageAccountConnectionString.IsNullOrEmpty() &&
            DocumentStorageAccountContainerName.IsNullOrEmpty();
    }
}
