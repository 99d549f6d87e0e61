/*
 * Shared knowledge-collection contract with notifications typed by
 * KnowledgeCollectionNotificationCodeDM: a settable nullable collection id, author, authorization
 * and active-call flags, the current collection, and a synchronous command that sets it and
 * accepts null.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public interface IBaseKnowledgeCollectionViewModel : IViewModelBase<KnowledgeCollectionNotificationCodeDM>
    {
        string? KnowledgeCollectionId { get; set; }
        bool IsAuthor { get; }
        bool IsAuthorized { get; }
        bool IsActiveCallCollection { get; }
        public KnowledgeCollectionDM? CurrentKnowledgeCollection { get; }
        public IRelayCommand<KnowledgeCollectionDM?> SetCurrentKnowledgeCollectionCommand { get; }
    }
}
