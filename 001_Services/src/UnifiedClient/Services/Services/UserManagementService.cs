using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Models;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services.Services;

/// <summary>
/// IUserManagementService implementation
/// </summary>
public partial class UserManagementService : ServiceBase<UserManagementNotificationCode>, IUserManagementService
{
    private readonly IUserService _userService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IGroupsApiWebProvider _groupsApiWebProvider;
    private readonly IAuthService _authService;
    private readonly IDivisionsService _divisionsService;
    private readonly ILogger<UserManagementService> _logger;
    
    private bool _disposed;

    [ObservableProperty]
    private int _activeUserCount;

    [ObservableProperty]
    private int _availableLicenseCount;

    private readonly ConcurrentDictionary<string, Group> _groups = new();

    private CancellationTokenSource _searchCts = new();
    
    /// <summary>
    /// SelectedDivisionId
    /// </summary>
    [ObservableProperty]
    private string _selectedDivisionId = string.Empty;

    /// <summary>
    /// Division collection
    /// </summary>
    [ObservableProperty]
    private List<Division> _divisions = [];

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="baseServices">base_services</param>
    /// <param name="authService"></param>
    /// <param name="userService">user_service</param>
    /// <param name="groupsApiWebProvider">web_provider</param>
    /// <param name="appConfigurationService"></param>
    /// <param name="divisionsService"></param>
    /// <param name="logger">logger</param>
    public UserManagementService(IBaseServices baseServices,
        IAuthService authService,
        IUserService userService,
        IGroupsApiWebProvider groupsApiWebProvider,
        IAppConfigurationService appConfigurationService,
        IDivisionsService divisionsService,
        ILogger<UserManagementService> logger) : base(baseServices)
    {
        _userService = userService;
        _authService = authService;
        _appConfigurationService = appConfigurationService;
        _divisionsService = divisionsService;
        _groupsApiWebProvider = groupsApiWebProvider;
        _logger = logger;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }

    /// <inheritdoc/>
    public async Task<PaginationResult<UserManagementSearchResult>?> SearchAsync(string tenantId, string searchTerm, IList<string> orderBy,
        int page, int pageSize)
    {
        await _searchCts.CancelAsync();
        _searchCts.Dispose();
        _searchCts = new CancellationTokenSource();

        try
        {
            var usersResult = await _userService.SearchAsync(tenantId, searchTerm, orderBy, page, pageSize, _searchCts.Token);
            if (usersResult == null)
            {
                return null;
            }

            var result = new PaginationResult<UserManagementSearchResult>
            {
                NextPage = usersResult.NextPage,
                PrevPage = usersResult.PrevPage,
                RequestedPageSize = usersResult.RequestedPageSize,
                TotalCount = usersResult.TotalCount
            };

            var items = await Task.WhenAll(usersResult.Values.Select(x => GetUserManagementSearchResult(x)));
            result.Values = items.ToList();

            return result;
        }
        catch (TaskCanceledException)
        {
            // We can just ignore the cancellation here. These are raised because a new search term
            // was typed before the previous search completed and will return correct for the latest typed search term.
        }
        catch (Exception e)
        {
            _logger.LogError(e,"SearchAsync: {message}", e.Message);

            NotificationHelper.RaiseError(UserManagementNotificationCode.SearchError,
                Strings.FailedToSearchUsers);
        }

        return null;
    }  
    
        
    /// <inheritdoc/>
    public async Task<UserMappingModel?> UpdateUserAsync(UserUpdateRequest update)
    {
        var result = await _userService.UpdateUserAsync(update);
        // a user was updated so we need to refresh the default app configuration 
        await _appConfigurationService.RefreshActiveUserCount();

        ActiveUserCount = await _userService.GetActiveUserCount(SelectedDivisionId);

        return result;
    }
    
    /// <inheritdoc/>
    public async Task ReloadDivisions()
    {
        if (_authService.User?.IsTenantSuperAdministrator ?? false)
        {
            var divisions = await _divisionsService.GetDivisionsAsync();
            Divisions = divisions?.OrderBy(x => x.Name).ToList() ?? [];
        }
        else
        {
            SelectedDivisionId = _authService.User?.TenantId ?? string.Empty;
        }
    }

    /// <summary>
    /// Retrieves a cached group by its external ID.
    /// If the group is not cached, it fetches the group from the external service and caches it.
    /// </summary>
    /// <param name="id">The external ID of the group to retrieve.</param>
    /// <returns>A cached group object, or null if the group does not exist.</returns>
    private async Task<Group?> GetCachedGroupAsync(string id)
    {
        if (!_groups.TryGetValue(id, out var cachedGroup))
        {
            cachedGroup = await _groupsApiWebProvider.GetGroupByExternalIdAsync(id);
            if (cachedGroup == null)
            {
                return null;
            }
            _groups.AddOrUpdate(id, cachedGroup, (_, _) => cachedGroup);
        }
        return cachedGroup;
    }
    
    /// <summary>
    /// Retrieves a collection of groups based on their external IDs.
    /// If a group is not cached, it fetches the group from the external service and caches it.
    /// </summary>
    /// <param name="ids">List of external IDs of the groups to retrieve.</param>
    /// <returns>A list containing the cached group objects.</returns>
    private async Task<List<Group>> GetGroupsFromExternalIdsAsync(List<string> ids)
    {
        return (await Task.WhenAll(ids.Select(GetCachedGroupAsync))).Where(x => x != null).Cast<Group>().ToList();
    }
    
    /// <summary>
    /// Retrieves a UserManagementSearchResult based on a UserMappingModel.
    /// </summary>
    /// <param name="userMappingModel">The UserMappingModel to base the UserManagementSearchResult on.</param>
    /// <returns>The resulting UserManagementSearchResult.</returns>
    private async Task<UserManagementSearchResult> GetUserManagementSearchResult(UserMappingModel userMappingModel)
    {
        var result = new UserManagementSearchResult
        {
            UserInfo = userMappingModel, 
            Groups = await GetGroupsFromExternalIdsAsync(userMappingModel.GroupExternalIds)
        };

        return result;
    }
    
    /// <summary>
    /// Handles changes to the currently-selected division.
    /// </summary>
    /// <param name="value"></param>
    async partial void OnSelectedDivisionIdChanged(string value)
    {
        if (SelectedDivisionId.IsNullOrEmpty())
        {
            ActiveUserCount = 0;
            AvailableLicenseCount = 0;
            return;
        }
        
        var activeUserCountTask = _userService.GetActiveUserCount(SelectedDivisionId);
        var licenseKeyTask = _appConfigurationService.GetLicenseKey(SelectedDivisionId);
        
        await Task.WhenAll(activeUserCountTask, licenseKeyTask);
        
        ActiveUserCount = activeUserCountTask.Result;
        AvailableLicenseCount = licenseKeyTask.Result is not null && licenseKeyTask.Result.Licenses.ContainsKey("Users") && licenseKeyTask.Result.Licenses["Users"] is License<int> license ? license.Value : 0;
        
    }
}
