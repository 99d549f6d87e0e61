/*
 * Backs the info panel for the current knowledge collection. Whenever the base class reports a new
 * current collection, it derives a CanDelete flag, and on request it deletes that collection
 * through the service.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class KnowledgeCollectionInfoViewModel : BaseKnowledgeCollectionViewModel, IKnowledgeCollectionInfoViewModel
{
    public KnowledgeCollectionInfoViewModel(
        IKnowledgeCollectionService knowledgeCollectionService,
        IAuthService authService,
        IMapper mapper) : 
        base(knowledgeCollectionService, authService, mapper)
    {    
    }

    [ObservableProperty]
    private bool _canDelete;

    public async Task<bool> DeleteCollectionAsync()
    {
        // Returns false without calling the service when there is no collection, the view model is
        // busy or the user is not the author. Otherwise it returns whatever the service reports.
        bool deleted = (CurrentKnowledgeCollection != null) && CanDeleteCollection();

        if (deleted)
        {
            deleted = await _knowledgeCollectionService.DeleteKnowledgeCollectionAsync(CurrentKnowledgeCollection!.Id);
        }

        return deleted;
    }

    protected override void OnCurrentKnowledgeCollectionChanged()
    {
        // An author still cannot delete the collection that the active call is using.
        CanDelete = IsAuthor && !IsActiveCallCollection;
    }

    private bool CanDeleteCollection()
    {
        return (!IsBusy) && IsAuthor;
    }
}
