/*
 * Extends the base app configuration contract with groups: an observable group list, the selected
 * group, import state and an Entra app link. Commands import from Entra, create groups from
 * EntraGroupDM entries, rename a group and delete one. SetSelectedGroup picks a group by id. The
 * awaitable update, reorder and visibility methods return bool.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IGroupSettingsAppConfigurationViewModel : IBaseAppConfigurationViewModel
{
    /// <summary>
    /// All Groups.
    /// </summary>
    public ObservableCollection<GroupDM> Groups { get; }

    /// <summary>
    /// Selected Group.
    /// </summary>
    public GroupDM SelectedGroup { get; }

    public bool IsImporting { get; }

    public string EntraAppLink { get; }


    #region Commands

    public IAsyncRelayCommand ImportFromEntraCommand { get; }

    public IAsyncRelayCommand<List<EntraGroupDM>> CreateGroupsCommand { get; }

    public IAsyncRelayCommand<string> UpdateGroupNameCommand { get; }

    public IAsyncRelayCommand<string> DeleteGroupCommand { get; }

    /// <summary>
    /// These plain methods sit in the Commands region; only the IAsyncRelayCommand properties are
    /// commands.
    /// </summary>
    public string GetExternalGroupLink(string groupId);

    public void SetSelectedGroup(string groupId);
    public void ResetGroups();

    public Task<bool> UpdateAppSettingsForSelectedGroupAsync();

    /// <summary>
    /// Takes the whole reordered list rather than a single move.
    /// </summary>
    public Task<bool> UpdateGroupsListOrderAsync(List<GroupDM> reorderedGroups);

    public Task<bool> IsSettingCategoryVisibleAsync(SettingsCategoriesDM category);

    #endregion
}
