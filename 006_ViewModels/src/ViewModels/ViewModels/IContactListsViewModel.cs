using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IContactListsViewModel : IViewModelBase
{
    #region CollectionProperties

    /// <summary>
    /// All Groups for the current user with data linked.
    /// </summary>
    ObservableCollection<GroupDM> Groups { get; }

    string GetExternalGroupLink(string groupId);

    Task UpdateGroupVisibilityAsync(string groupId, List<string> visibleGroupIds);

    #endregion
}
