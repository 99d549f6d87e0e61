/*
 * Pairs a required user mapping with a required list of groups.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class UserManagementSearchResult
{
    public required UserMappingModel UserInfo { get; set; }

    public required List<Group> Groups { get; set; } = new List<Group> { };
}
