/*
 * Root chat contract that tells whether the chat is an Ida chat and whether Ida is busy. It has
 * async commands for Ida options and for inactivating the chat.
 */
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IChatRootViewModel : IViewModelBase
{
    bool IsIdaChat { get; }
    IAsyncRelayCommand<string> IdaOptionsCommand { get; }
    IAsyncRelayCommand InactivateChatCommand { get; }
    bool IsIdaBusy { get; }
}
