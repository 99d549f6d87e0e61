/*
 * Declares metadata category editing: the collection and item ids pick the target, and
 * MetadataCategories holds categories as an observable collection. Flags gate adding or removing
 * values, async commands refresh or apply an UpdateMetadataCategoryValuesArgsDM, and a cancellable
 * search returns candidate values.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionManagedMetadataCategoriesViewModel : IViewModelBase, INotifyPropertyChanged
{
    string? CurrentKnowledgeCollectionId { get; set; }
    string? CurrentKnowledgeItemId { get; set; }
    ObservableCollection<ManagedMetadataCategoryDM> MetadataCategories { get; set; }
    bool CanAddMetadataCategoryValue { get; }
    bool CanRemoveMetadataCategoryValue { get; }

    IAsyncRelayCommand RefreshMetadataCategoriesCommand { get; }
    IAsyncRelayCommand<UpdateMetadataCategoryValuesArgsDM> UpdateMetadataCategoryValueCommand { get; }

    /// <summary>
    /// Takes a CancellationToken, so a newer search can stop an earlier one.
    /// </summary>
    Task<IEnumerable<ManagedMetadataCategoryValueDM>> SearchForMetadataCategoryValuesAsync(
        SearchMetadataCategoriesParameters searchParameters, CancellationToken cancellationToken);
}
