/*
 * Declares what a view binds to for one page: four widget visibility flags, loading, busy and
 * calendar flags, call state, upcoming calendar events loaded by an awaitable method, knowledge
 * collection and contact lists, and async commands that start a call or a chat. Because it extends
 * INotifyPropertyChanged, a view can re-read these mostly read-only properties whenever the
 * implementation raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IIndexViewModel : IViewModelBase, INotifyPropertyChanged
{
  string Name { get; }
  bool ShowUpcomingEventsWidget { get; }
  bool ShowOpenCollectionsWidget { get; }
  bool ShowAllCollectionsWidget { get; }
  bool ShowFavoriteContactsWidget { get; }
  bool IsLoadingFavorites { get; }
  bool IsCalendarEnabled { get; }
  bool IsCallActive { get; }
  Task LoadUpcomingEventsAsync();
  CalendarEventDMList Events { get; }
  string ActiveCallCollectionId { get; }
  List<KnowledgeCollectionDM> AuthoredCollections { get; }
  /// <summary>
  /// This is the only list here with a setter, so code outside the view model can replace it
  /// wholesale.
  /// </summary>
  List<KnowledgeCollectionDM> SharedWithMeKnowledgeCollections { get; set; }
  event EventHandler<ContactActionEventArgs> CommandCompletedEvent;
  List<ContactDM> Authors { get; }
  List<ContactDM> Favorites { get; }
  IAsyncRelayCommand<StartCallParameters> StartCallCommand { get; }
  IAsyncRelayCommand<StartChatParameters> StartChatCommand { get; }
  bool IsCalendarBusy { get; }
}
