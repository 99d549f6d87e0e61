/*
 * An external group with its display name and the ids of the groups it lists as visible, all empty
 * until set.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models;

public class EntraGroup
{
    public string ExternalGroupId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public List<string> VisibleGroupIds { get; set; } = new List<string>();
}
