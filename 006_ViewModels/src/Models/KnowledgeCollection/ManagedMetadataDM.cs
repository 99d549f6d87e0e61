/*
 * Managed metadata models: categories with a value type and a list of values, values that point
 * back to their category by id and name, and tags. Argument objects pair one affected value or tag
 * with an Adding flag.
 */
using System;

namespace Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

public abstract class ManagedMetadataDM()
{
    public Guid Id { get; set; } = Guid.Empty;
    public string Name { get; set; } = string.Empty;
}

public class ManagedMetadataCategoryDM : ManagedMetadataDM
{
    public ManagedMetadataAcceptedCategoryValueTypesDM Type { get; set; }
    public List<ManagedMetadataCategoryValueDM> Values { get; set; } = [];
}

public class ManagedMetadataCategoryValueDM : ManagedMetadataDM
{
    public Guid CategoryId { get; set; } = Guid.Empty;
    public string CategoryName { get; set; } = string.Empty;
    /// <summary>
    /// New values count as saved unless IsSaved is set to false.
    /// </summary>
    public bool IsSaved { get; set; } = true;
}

public class UpdateMetadataCategoryValuesArgsDM
{
    public ManagedMetadataCategoryValueDM AffectedCategoryValue { get; set; }
    public bool Adding { get; set; }
}

public class ManagedMetadataTagDM : ManagedMetadataDM
{
    public bool IsSaved { get; set; } = true;
}

public class UpdateMetadataTagsArgsDM
{
    public ManagedMetadataTagDM AffectedTag { get; set; }
    public bool Adding { get; set; }
}
