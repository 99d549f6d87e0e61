using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IVideoRecordingMoreMenuViewModel : IViewModelBase, INotifyPropertyChanged
{
    IAsyncRelayCommand<DeleteSharePointItemParameters> DeleteSharePointItemCommand { get; }
}
