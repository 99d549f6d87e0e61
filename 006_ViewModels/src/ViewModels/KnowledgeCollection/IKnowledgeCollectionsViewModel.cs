/*
 * Declares the collection list: SearchTerm and ListFilter narrow FilteredKnowledgeCollections,
 * which may be null. GetNextPageAsync loads further pages while HasMoreResults holds, and async
 * commands search, filter and create collections.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionsViewModel : IViewModelBase<KnowledgeCollectionNotificationCodeDM>,
       INotificationRaiser<KnowledgeCollectionNotificationCodeDM, object>
{
    string? ActiveCallCollectionId { get; }
    string? SelectedKnowledgeCollectionId { get; set; }
    List<KnowledgeCollectionDM>? FilteredKnowledgeCollections { get; set; }
    KnowledgeCollectionDM? LastCreatedKnowledgeCollection { get; }
    string SearchTerm { get; set; }
    bool HasMoreResults { get; }
    KnowledgeCollectionsListFilters ListFilter { get; }

    Task<bool> GetNextPageAsync();

    /// <summary>
    /// The bool argument is passed to the async command on execution.
    /// </summary>
    IAsyncRelayCommand<bool> CreateNewCollectionCommand { get; }
    IAsyncRelayCommand SearchCollectionsCommand { get; }
    IAsyncRelayCommand<KnowledgeCollectionsListFilters> SetCollectionsFilterCommand { get; }

    /// <summary>
    /// Subscribers get KnowledgeCollectionsEventArgs describing the creation request.
    /// </summary>
    event EventHandler<KnowledgeCollectionsEventArgs> CreateNewCollectionInvoked;
}
