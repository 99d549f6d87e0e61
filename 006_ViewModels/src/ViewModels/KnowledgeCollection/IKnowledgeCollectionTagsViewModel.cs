using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionTagsViewModel : IBaseKnowledgeCollectionViewModel, 
    IViewModelBase<KnowledgeCollectionNotificationCodeDM>, INotificationRaiser<KnowledgeCollectionNotificationCodeDM, object>
{
    /// <summary>
    /// Command to add a tag to the collection
    /// </summary>
    public IAsyncRelayCommand<string> AddTagCommand { get; }

    /// <summary>
    /// Command to remove a tag from the collection
    /// </summary>
    public IAsyncRelayCommand<string> RemoveTagCommand { get; }
}
