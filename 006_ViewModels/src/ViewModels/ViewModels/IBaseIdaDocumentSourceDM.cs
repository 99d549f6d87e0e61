/*
 * Describes one Ida document source: id, name, type, endpoint and key, a default AI search flag,
 * UI expansion state and index status. Implementations also supply equality, cloning, clearing of
 * the index status and conversion to the service-layer IdaDocumentSource.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IBaseIdaDocumentSourceDM
{
    string Id { get; set; }

    IdaDocumentSourceType Type { get; set; }

    string Endpoint { get; set; }

    string Key { get; set; }

    bool UseDefaultAISearch { get; set; }

    bool IsExpanded { get; set; }

    IdaDocumentSourceIndexStatusDM IndexStatus { get; set; }

    bool Equals(object obj);

    void ClearIndexStatus();

    IBaseIdaDocumentSourceDM Clone();

    IdaDocumentSource ToDocumentSource();

    string Name { get; set; }
}
