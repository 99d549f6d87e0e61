/*
 * Declares a view model that raises events carrying ChatGoToThreadActionEventArgs and offers one
 * parameterless relay command.
 */
using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IPushNotificationActionHandlerViewModel : IViewModelBase, INotifyPropertyChanged
{
    event EventHandler<ChatGoToThreadActionEventArgs> ChatGoToThreadActionEventHandler;
    IRelayCommand RaiseOpenChatInCallFromNotificationCommand { get; }
}
