/*
 * Shows the details of one knowledge item, chosen by collection id and item id and looked up among
 * the collections the service already holds. Selecting an item maps it to a display model, shows
 * its cached file size and then asks the service for fresh file info. The service's file-info
 * event later overwrites FileSize for the matching item id. The event subscription made in the
 * constructor is removed only through Dispose.
 */
using System;

using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class KnowledgeCollectionItemInfoViewModel : ViewModelBase, IKnowledgeCollectionItemInfoViewModel
{
    [ObservableProperty]
    protected KnowledgeItemDM? _currentKnowledgeItem;

    /// <summary>
    /// A value of -1 marks that no item is selected; a failed lookup resets the size to it.
    /// </summary>
    [ObservableProperty]
    protected long _fileSize = -1;

    public KnowledgeCollectionItemInfoViewModel(
        IKnowledgeCollectionService knowledgeCollectionService,
        IAuthService authService,
        IAppConfigurationService appConfigurationService,
        IMapper mapper)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
        _mapper = mapper;

        _knowledgeCollectionService.KnowledgeItemFileInfoUpdated += HandleKnowledgeItemFileInfoUpdated;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            _knowledgeCollectionService.KnowledgeItemFileInfoUpdated -= HandleKnowledgeItemFileInfoUpdated;
        }

        _disposed = true;
    }

    [RelayCommand]
    public void SetCurrentKnowledgeItem(SetCurrentKnowledgeItemParams itemParams)
    {
        // Reselecting the same pair is skipped, so no new file-info request is sent. For example,
        // with collection A item 5 shown, the pair (A, 5) does nothing, while (B, 5) runs the
        // lookup again.
        if (itemParams.CollectionId != _currentKnowledgeCollectionId || itemParams.ItemId != CurrentKnowledgeItem?.Id)
        {
            Selrodex.UnifiedClient.Services.Models.KnowledgeCollection.KnowledgeCollection? knowledgeCollection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == itemParams.CollectionId);

            ISharePointKnowledgeItem? knowledgeItem = knowledgeCollection?.SharePointItems?.Find(i => i.Id == itemParams.ItemId);

            if (knowledgeItem != null)
            {
                CurrentKnowledgeItem = _mapper.Map<KnowledgeItemDM>(knowledgeItem as KnowledgeItem);
                _currentKnowledgeCollectionId = itemParams.CollectionId;

                // The cached size is shown at once, so the view has a value before the requested
                // info arrives.
                FileSize = knowledgeItem.FileSize;

                _knowledgeCollectionService.RequestFileInfo(knowledgeItem);
            }
            else
            {
                // An unknown collection or item clears the selection and forgets the collection
                // id, so the next request for any pair runs the lookup.
                CurrentKnowledgeItem = null;
                _currentKnowledgeCollectionId = string.Empty;

                FileSize = -1;
            }
        }
    }

    private void HandleKnowledgeItemFileInfoUpdated(object? sender, ISharePointKnowledgeItem e)
    {
        // Updates are matched by item id only, and updates for other items are ignored.
        if (CurrentKnowledgeItem?.Id == e.Id)
        {
            FileSize = e.FileSize;
        }
    }

    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly IMapper _mapper;
    private bool _disposed;

    private string _currentKnowledgeCollectionId = string.Empty;
}
