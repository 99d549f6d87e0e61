/*
 * Abstract base giving derived metadata types a Guid ID and a name, both empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public abstract class ManagedMetadata
{
    public Guid Id { get; set; } = Guid.Empty;

    public string Name { get; set; } = string.Empty;
}
