/*
 * Integration entry holding a string ID and name, both empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class KnowledgeIntegration
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}
