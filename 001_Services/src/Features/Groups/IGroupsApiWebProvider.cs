/*
 * Contract for managing groups through a web API: list, look up by id or external id, create from
 * an EntraGroup returning a Group, update, delete and reorder.
 */
using Selrodex.UnifiedClient.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IGroupsApiWebProvider
{
    Task<List<Group>> GetGroupsAsync();

    Task<Group> GetGroupByIdAsync(string groupId);

    Task<Group> GetGroupByExternalIdAsync(string externalId);

    Task<Group> CreateGroupAsync(EntraGroup group);

    Task<Group> UpdateGroupAsync(Group group);

    Task<bool> DeleteGroupAsync(string groupId);

    Task<bool> UpdateGroupsListOrderAsync(string[] reorderedGuids);
}
