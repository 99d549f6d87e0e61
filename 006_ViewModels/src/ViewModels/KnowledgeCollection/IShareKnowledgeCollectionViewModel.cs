using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
public interface IShareKnowledgeCollectionViewModel : IBaseKnowledgeCollectionViewModel,
    IViewModelBase<KnowledgeCollectionNotificationCodeDM>, INotificationRaiser<KnowledgeCollectionNotificationCodeDM, object>
{
    /// <summary>
    /// True if the contacts shared with the collection changes are pending
    /// </summary>
    public bool IsUpdatingSharedWith { get; }

    /// <summary>
    /// Returns the author of the collection as a ContactDM
    /// </summary>
    public ContactDM Author { get; }

    /// <summary>
    /// Gets or sets the contacts that are used to populate the ContactsSelector
    /// </summary>
    public List<ContactDM> SelectedContacts { get; set; }

    /// <summary>
    /// Invokes the command to update the \"shared with\" contacts of the collection
    /// </summary>
    public IAsyncRelayCommand UpdateSharedWithCommand { get; }

    /// <summary>
    /// Resets the SelectedContacts state to the collection shared with state
    /// </summary>
    public IRelayCommand ResetCommand { get; }
}
