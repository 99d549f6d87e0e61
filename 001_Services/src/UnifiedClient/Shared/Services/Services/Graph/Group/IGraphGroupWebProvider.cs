/*
 * Contract for Microsoft Graph group queries: the groups for an application, the users of a group,
 * user ids across groups, paged user search within a group, and an application's object id.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.Graph;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

public interface IGraphGroupWebProvider
{
    Task<List<EntraGroup>> GetGroupsForApplicationAsync(string applicationId);
    Task<GraphGroupUsersResult> GetUsersForGroupAsync(string groupId, CancellationToken cancellationToken = default);
    Task<List<string>> GetUserIdsForGroupsAsync(List<string> groupIds, CancellationToken cancellationToken = default);
    Task<List<Contact>> SearchGroupUsersAsync(string groupId, string searchText, int pageSize, CancellationToken cancellationToken);
    /// <summary>
    /// Takes no group or search text, so it depends on state left by an earlier search call.
    /// </summary>
    Task<List<Contact>> SearchGroupUsersNextPageAsync(CancellationToken cancellationToken);
    Task<string> GetApplicationObjectIdAsync(string applicationId);
}
