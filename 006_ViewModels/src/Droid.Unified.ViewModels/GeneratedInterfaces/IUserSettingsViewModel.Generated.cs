/*
 * Declares a view model holding a settable UserSettingsDM, with an async command to update it and
 * a synchronous command to reset it.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IUserSettingsViewModel : IViewModelBase, INotifyPropertyChanged
{
  UserSettingsDM UserSettings { get; set; }

  IAsyncRelayCommand UpdateUserSettingsCommand { get; }

  IRelayCommand ResetUserSettingsCommand { get; }
}
