/*
 * Declares a view model exposing two read-only media profile lists, one for all profiles and one
 * for those offered in a call, plus an editable list of custom profile items. The items are
 * changed through add, update and delete commands, and two methods return a settings string and
 * reset the item list.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IMediaProfilesViewModel : IViewModelBase, INotifyPropertyChanged
{
  IReadOnlyList<MediaProfileDM> MediaProfiles { get; }

  IReadOnlyList<MediaProfileDM> MediaProfilesAvailableInCall { get; }

  List<CustomMediaProfileItemComponentDM> CustomMediaProfileItems { get; }

  IRelayCommand<CustomMediaProfileItemComponentDM> AddNewMediaProfileCommand { get; }

  IRelayCommand<CustomMediaProfileItemComponentDM> UpdateMediaProfileCommand { get; }

  IRelayCommand<CustomMediaProfileItemComponentDM> DeleteMediaProfileCommand { get; }

  /// <summary>
  /// The parameter is nullable, so the command may be executed with a null name.
  /// </summary>
  IRelayCommand<string?> SetSelectedProfileNameCommand { get; }

  string GetNewCustomMediaProfilesSettingsJson();

  void ResetCustomMediaProfileItems();
}
