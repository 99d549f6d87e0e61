/*
 * Declares metadata tag editing: the collection and item ids pick the target, and MetadataTags is
 * observable. Flags gate adding or removing tags, async commands refresh or apply an
 * UpdateMetadataTagsArgsDM, and a cancellable term search returns tag strings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionManagedMetadataTagsViewModel : IViewModelBase, INotifyPropertyChanged
{
    string? CurrentKnowledgeCollectionId { get; set; }
    string? CurrentKnowledgeItemId { get; set; }
    ObservableCollection<ManagedMetadataTagDM> MetadataTags { get; set; }
    bool CanAddMetadataTag { get; }
    bool CanRemoveMetadataTag { get; }

    IAsyncRelayCommand RefreshMetadataTagsCommand { get; }
    IAsyncRelayCommand<UpdateMetadataTagsArgsDM> UpdateMetadataTagCommand { get; }

    Task<IEnumerable<string>> SearchForMetadataTagsAsync(string searchTerm, CancellationToken cancellationToken);
}
