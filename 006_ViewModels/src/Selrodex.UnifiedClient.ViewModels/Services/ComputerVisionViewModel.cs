/*
 * Mirrors the computer vision service's analysis and image knowledge item into mapped observable
 * properties, and lets the user clear the analysis or add and remove tags on the image. Service
 * callbacks registered in the constructor push each change through AutoMapper into PropertiesDM
 * and ImageKnowledgeItem. Those setters in turn re-evaluate the Clear and tag commands. Tag edits
 * change the service's own item in place, save it through the knowledge collection service, and
 * replace the displayed item with the mapped saved copy.
 */
using System.Collections.ObjectModel;

using AutoMapper;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;
using Selrodex.UnifiedClient.Services.Services.AI;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class ComputerVisionViewModel : ViewModelBase, IComputerVisionViewModel
{
    private readonly IComputerVisionService _cvService;
    private readonly IMapper _mapper;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ClearCommand))]
    private ObservableCollection<CVPropertyDM> propertiesDM;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddTagToImageCommand))]
    [NotifyCanExecuteChangedFor(nameof(RemoveTagFromImageCommand))]
    private ImageKnowledgeItemDM imageKnowledgeItem;

    public ComputerVisionViewModel(IComputerVisionService cvService, IMapper mapper, IKnowledgeCollectionService knowledgeCollectionService)
    {
        _cvService = cvService;
        _mapper = mapper;
        _knowledgeCollectionService = knowledgeCollectionService;

        _cvService.RegisterPropertyChangedCallback(s => s.Analysis, HandleAnalysisChanged);
        _cvService.RegisterPropertyChangedCallback(s => s.ImageKnowledgeItem, HandleImageKnowledgeItemChanged);
    }

    #region COMMAND IMPLEMENTATIONS
    [RelayCommand(CanExecute = nameof(CanClear))]
    private void Clear()
    {
        // Only the service is cleared here; PropertiesDM changes only when the service raises its
        // Analysis callback.
        _cvService.ClearAnalysis();
    }

    [RelayCommand(CanExecute = nameof(CanUpdateTags))]
    protected async Task AddTagToImageAsync(string tag)
    {
        if (IsBusy) return;
        try
        {
            // IsBusy is set here and cleared in finally, so a second tag command started while the
            // save is pending returns at the guard above.
            IsBusy = true;
            var imageKnowledgeItem = _cvService.ImageKnowledgeItem;
            if (imageKnowledgeItem is not null)
            {
                // The tag is added to the service's item before saving, so that item keeps the tag
                // even when the update returns null.
                imageKnowledgeItem.Tags.Add(tag);
                var knowledgeItem = await _knowledgeCollectionService.UpdateKnowledgeItem(imageKnowledgeItem);
                if (knowledgeItem is not null)
                {
                    ImageKnowledgeItem = _mapper.Map<ImageKnowledgeItemDM>(knowledgeItem);
                }
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanUpdateTags))]
    protected async Task RemoveTagFromImageAsync(string tag)
    {
        if (IsBusy) return;
        try
        {
            IsBusy = true;
            var imageKnowledgeItem = _cvService.ImageKnowledgeItem;
            if (imageKnowledgeItem is not null)
            {
                // Nothing is saved when the tag was not present, because Remove then returns
                // false.
                if (imageKnowledgeItem.Tags.Remove(tag))
                {
                    var knowledgeItem = await _knowledgeCollectionService.UpdateKnowledgeItem(imageKnowledgeItem);
                    if (knowledgeItem is not null)
                    {
                        ImageKnowledgeItem = _mapper.Map<ImageKnowledgeItemDM>(knowledgeItem);
                    }
                }
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion
    private void HandleImageKnowledgeItemChanged()
    {
        ImageKnowledgeItem = _mapper.Map<ImageKnowledgeItemDM>(_cvService.ImageKnowledgeItem);
    }

    private void HandleAnalysisChanged()
    {
        // A null analysis yields a null PropertiesDM, which disables Clear.
        PropertiesDM = _cvService.Analysis is not null ? _mapper.Map<ObservableCollection<CVPropertyDM>>(_cvService.Analysis.Properties) : null;
    }

    #region CAN EXECUTE IMPLEMENTATIONS
    private bool CanClear()
    {
        return PropertiesDM is not null;
    }

    private bool CanUpdateTags()
    {
        return ImageKnowledgeItem is not null;
    }
    #endregion
}
