/*
 * Adds one asynchronous clear command to the chat members shared through IChatViewModelBase.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IIdaChatViewModel : IChatViewModelBase
{
    IAsyncRelayCommand ClearCommand { get; }
}
