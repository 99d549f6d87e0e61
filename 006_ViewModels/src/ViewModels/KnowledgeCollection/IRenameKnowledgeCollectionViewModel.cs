using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IRenameKnowledgeCollectionViewModel : IBaseKnowledgeCollectionViewModel, 
    IViewModelBase<KnowledgeCollectionNotificationCodeDM>, INotificationRaiser<KnowledgeCollectionNotificationCodeDM, object>
{
    /// <summary>
    /// Name associated with the knowledge collection
    /// </summary>
    public string? CollectionName { get; set; }

    /// <summary>
    /// Command to rename collection with the value provided in the CollectionName property
    /// </summary>
    public IAsyncRelayCommand RenameCollectionCommand { get; }
}
