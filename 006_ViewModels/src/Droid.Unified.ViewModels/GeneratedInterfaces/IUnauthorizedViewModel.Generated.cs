/*
 * Declares a view model exposing whether the user is a guest, along with an async logout command.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IUnauthorizedViewModel : IViewModelBase, INotifyPropertyChanged
{
    bool IsGuest { get; }

    IAsyncRelayCommand LogoutCommand { get; }
}
