using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

/// <summary>
/// ViewModel for the KnowledgeCollectionInfo control
/// </summary>
public interface IKnowledgeCollectionInfoViewModel : IBaseKnowledgeCollectionViewModel, 
    IViewModelBase<KnowledgeCollectionNotificationCodeDM>, INotificationRaiser<KnowledgeCollectionNotificationCodeDM, object>
{
    /// <summary>
    /// Returns true if the user can delete the knowledge collection using all client apps
    /// </summary>
    public bool CanDelete { get; }

    /// <summary>
    /// Deletes the current knowledge collection
    /// </summary>
    /// <returns>True on success; otherwise false</returns>
    public Task<bool> DeleteCollectionAsync();
}
