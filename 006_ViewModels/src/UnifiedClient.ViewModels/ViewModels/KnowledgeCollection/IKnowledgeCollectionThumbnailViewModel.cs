/*
 * Declares one thumbnail in a knowledge collection: read-only item type, URLs, drive and file
 * data, access flags and thumbnail state. A ThumbnailItem command sets them, an async command
 * triggers a browser download, and delete and rename checks are keyed by collection and item id.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionThumbnailViewModel : IViewModelBase, INotifyPropertyChanged
{
    KnowledgeItemTypeDM ItemType { get; }
    string? ThumbnailUrl { get; }
    string? FullUrl { get; }
    string? DriveId { get; }
    string? FileContentType { get; }
    string? FileName { get; }
    bool CanRead { get; }
    bool CanWrite { get; }
    KnowledgeItemThumbnailStateDM ThumbnailState { get; }

    IRelayCommand<ThumbnailItem> SetKnowledgeCollectionItemCommand { get; }
    IAsyncRelayCommand TriggerKnowledgeItemBrowserDownloadCommand { get; }

    bool CanDeleteItem(string collectionId, string itemId);
    bool CanRenameItem(string collectionId, string itemId);
}
