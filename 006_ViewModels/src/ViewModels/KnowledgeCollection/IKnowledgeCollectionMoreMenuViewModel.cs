/*
 * Declares a knowledge item menu: delete, rename and spotlight are async commands taking a
 * KCMoreMenuItem, with spotlight gated per collection and image id. It is IDisposable.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionMoreMenuViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable
{
    bool IsSpotlighted { get; }
    bool IsCallActive { get; }

    /// <summary>
    /// Async, unlike the flags above, so callers must await it.
    /// </summary>
    Task<bool> GetImageViewerFeatureEnabledAsync();
    
    IAsyncRelayCommand<KCMoreMenuItem> DeleteItemCommand { get; }
    IAsyncRelayCommand<KCMoreMenuItem> RenameItemCommand { get; }
    bool CanSpotlightImage(string collectionId, string imageId);
    IAsyncRelayCommand<KCMoreMenuItem> SpotlightImageCommand { get; }
}
