/*
 * Declares a collection viewer: InitializeCommand takes a string argument, and the collection may
 * be null.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IKnowledgeCollectionViewerViewModel : IViewModelBase, INotifyPropertyChanged
{
    KnowledgeCollectionDM? KnowledgeCollectionDM { get; }

    IRelayCommand<string> InitializeCommand { get; }
}
