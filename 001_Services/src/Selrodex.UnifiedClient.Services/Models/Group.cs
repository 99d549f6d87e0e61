/*
 * A group record holding its own id and ExternalGroupId, a display name, and lists of visible
 * group ids and visible group names. It also has its RemoteAppSettings, a fresh instance by
 * default, and a StackRank that starts at 0.
 */
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models;

public class Group
{
    public string Id { get; set; } = string.Empty;
    public string ExternalGroupId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public List<string> VisibleGroupIds { get; set; } = new List<string>();
    public List<string> VisibleGroupNames { get; set; } = new List<string>();
    public RemoteAppSettings GroupSettings { get; set; } = new RemoteAppSettings();
    public int StackRank { get; set; } = 0;
}
