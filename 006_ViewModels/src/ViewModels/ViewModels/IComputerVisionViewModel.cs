/*
 * Computer vision contract: an observable list of CV properties and an image knowledge item. It
 * has a synchronous clear command and async commands that add or remove a tag given as a string.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.ComputerVision;
using System.Collections.ObjectModel;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IComputerVisionViewModel : IViewModelBase
{
    #region Properties

    ObservableCollection<CVPropertyDM> PropertiesDM { get; }

    ImageKnowledgeItemDM ImageKnowledgeItem { get; }

    #endregion

    #region Commands

    IRelayCommand ClearCommand { get; }

    IAsyncRelayCommand<string> AddTagToImageCommand { get; }

    IAsyncRelayCommand<string> RemoveTagFromImageCommand { get; }

    #endregion
}
