/*
 * Declares a panel for one knowledge item: a command taking SetCurrentKnowledgeItemParams selects
 * it, exposed as nullable CurrentKnowledgeItem beside FileSize.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionItemInfoViewModel : IViewModelBase, INotifyPropertyChanged
{
    KnowledgeItemDM? CurrentKnowledgeItem { get; }

    long FileSize { get; }

    IRelayCommand<SetCurrentKnowledgeItemParams> SetCurrentKnowledgeItemCommand { get; }
}
