/*
 * Contract for user administration: active user and available license counts, divisions with a
 * selectable id, paged user search within a tenant with sort fields, and user updates that return
 * the mapping.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.Services.Services;

public interface IUserManagementService :
    IServiceBase<UserManagementNotificationCode>
{
    int ActiveUserCount { get; }
    int AvailableLicenseCount { get; }
    List<Division> Divisions { get; }
    string SelectedDivisionId { get; set; }

    Task ReloadDivisions();
    Task<PaginationResult<UserManagementSearchResult>> SearchAsync(string tenantId, string searchTerm, IList<string> orderBy, int page, int pageSize);
    Task<UserMappingModel> UpdateUserAsync(UserUpdateRequest update);
}
