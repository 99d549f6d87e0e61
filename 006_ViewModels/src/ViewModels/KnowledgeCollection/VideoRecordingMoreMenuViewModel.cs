/*
 * Exposes a command, generated from DeleteSharePointItemAsync by the RelayCommand attribute, that
 * removes a SharePoint item from a knowledge collection. It passes the parameter's collection id,
 * item id and bypass flag straight to the knowledge collection service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class VideoRecordingMoreMenuViewModel : ViewModelBase, IVideoRecordingMoreMenuViewModel
{
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;

    public VideoRecordingMoreMenuViewModel(IKnowledgeCollectionService knowledgeCollectionService)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
    }

    [RelayCommand]
    protected async Task DeleteSharePointItemAsync(DeleteSharePointItemParameters parameters)
    {
        await _knowledgeCollectionService.DeleteSharePointKnowledgeItemFromCollectionAsync(parameters.CollectionId, parameters.ItemId, parameters.BypassDeletingFromSharePoint);
    }
}
