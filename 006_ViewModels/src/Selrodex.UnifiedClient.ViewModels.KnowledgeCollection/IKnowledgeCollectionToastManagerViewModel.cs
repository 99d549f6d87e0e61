namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

/// <summary>Passes the knowledge collection service's notifications on as toasts.</summary>
public interface IKnowledgeCollectionToastManagerViewModel : IViewModelBase<KnowledgeCollectionNotificationCodeDM>
{
}
