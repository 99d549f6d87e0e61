namespace Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

/// <summary>
/// An enum to represent what value types are accepted for a ManagedMetadataCategoryDM
/// </summary>
public enum ManagedMetadataAcceptedCategoryValueTypesDM
{
    /// <summary>
    /// Indicates an unrecognized value type
    /// </summary>
    Unknown,

    /// <summary>
    /// Indicates a single value for a category
    /// </summary>
    Single,

    /// <summary>
    /// Indicates multiple values for a category
    /// </summary>
    Multi
}
