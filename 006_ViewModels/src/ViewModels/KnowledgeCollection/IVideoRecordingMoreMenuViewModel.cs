/*
 * Declares one async delete command whose target comes from DeleteSharePointItemParameters.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public interface IVideoRecordingMoreMenuViewModel : IViewModelBase, INotifyPropertyChanged
{
    IAsyncRelayCommand<DeleteSharePointItemParameters> DeleteSharePointItemCommand { get; }
}
