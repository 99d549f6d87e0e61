/*
 * Home-page view model that copies state from the contacts, calendar, knowledge-collection, call
 * and chat services into observable properties for the page's widgets. Service events and
 * callbacks drive the private handlers, which remap data through AutoMapper and raise property
 * changes. RegisterContactsServiceEvents binds those handlers to the current contacts service and
 * can move them to a new instance. The customization settings JSON decides which widgets are shown
 * and so which collection lists get refreshed. The call and chat commands share the IsBusy flag
 * and raise CommandCompletedEvent after the service call succeeds.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Selrodex.UnifiedClient.ViewModels;
/// <summary>
/// Class IndexViewModel.
/// </summary>
/// <seealso cref="Selrodex.UnifiedClient.ViewModels.ViewModelBase" />
public partial class IndexViewModel : ViewModelBase, IIndexViewModel
{
    /// <summary>
    /// Each cap is used twice: as the count requested from the service and as a Take limit on the
    /// mapped, ordered result.
    /// </summary>
    const int MaxAuthoredCollections = 10;
    const int MaxSharedWithCollections = 8;

    readonly IKnowledgeCollectionService _knowledgeCollectionService;
    readonly IContactsServiceSingleton _contactsServiceSingleton;
    readonly ICalendarService _calendarService;
    readonly IAuthService _authService;
    readonly ISettingsProvider _settingsProvider;
    readonly ICallService _callService;
    readonly IChatService _chatService;
    readonly IMapper _mapper;

    /// <summary>
    /// Not readonly because RegisterContactsServiceEvents replaces it with the singleton's current
    /// Instance.
    /// </summary>
    IContactsService _contactsService;

    [ObservableProperty]
    [NotNull]
    string? name;

    #region Widgets

    [ObservableProperty]
    private bool showUpcomingEventsWidget = false;

    [ObservableProperty]
    private bool showOpenCollectionsWidget = false;

    [ObservableProperty]
    private bool showAllCollectionsWidget = false;

    [ObservableProperty]
    private bool showFavoriteContactsWidget = false;

    [ObservableProperty]
    private bool isLoadingFavorites;

    [ObservableProperty]
    private bool isCalendarEnabled;

    [ObservableProperty]
    [NotNull]
    private CalendarEventDMList? events;

    [ObservableProperty]
    private bool isCalendarBusy;

    [ObservableProperty]
    [NotNull]
    private string? activeCallCollectionId;

    [ObservableProperty]
    [NotNull]
    private List<KnowledgeCollectionDM>? authoredCollections;

    [ObservableProperty]
    [NotNull]
    private List<KnowledgeCollectionDM>? sharedWithMeKnowledgeCollections;

    [ObservableProperty]
    [NotNull]
    private List<ContactDM>? authors;

    [ObservableProperty]
    [NotNull]
    private List<ContactDM>? favorites;

    /// <summary>
    /// Changing this re-evaluates CanStartCall, so the call command's enabled state follows the
    /// active-call state.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCallCommand))]
    private bool isCallActive;

    #endregion

    /// <summary>
    /// Occurs when [command completed event].
    /// </summary>
    public event EventHandler<ContactActionEventArgs>? CommandCompletedEvent;

    /// <summary>
    /// Registers the contacts service events.
    /// </summary>
    private void RegisterContactsServiceEvents(bool initialization)
    {
        // Handlers are removed from the old instance before the field is swapped, so the old
        // service stops invoking this view model.
        if (!initialization) // Destroy the currently registered events
        {
            _contactsService.RemovePropertyChangedCallback(nameof(_contactsService.State), HandleContactsServiceStateChanged);
            _contactsService.AllContacts.CollectionChanged -= HandleContactsChanged;
            _contactsService.FavoriteIds.CollectionChanged -= HandleFavoriteIdsChanged;
            _contactsService.ContactPictureUpdated -= HandleContactPictureUpdated;
            _contactsService.ContactDetailsLoaded -= HandleContactDetailsLoaded;
            _contactsService = _contactsServiceSingleton.Instance;
        }

        // With initialization true this subscribes to whatever instance the field already holds,
        // and nothing is removed first.
        _contactsService.RegisterPropertyChangedCallback(s => s.State, HandleContactsServiceStateChanged);
        _contactsService.AllContacts.CollectionChanged += HandleContactsChanged;
        _contactsService.FavoriteIds.CollectionChanged += HandleFavoriteIdsChanged;
        _contactsService.ContactPictureUpdated += HandleContactPictureUpdated;
        _contactsService.ContactDetailsLoaded += HandleContactDetailsLoaded;
    }

    [RelayCommand(CanExecute = nameof(CanStartCall))]
    public async Task StartCallAsync(StartCallParameters parameters)
    {
        // Returns quietly while another call or chat command is running; CanStartCall also checks
        // IsBusy, but this guard still covers direct calls.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            await _callService.StartCallAsync(parameters.CalleeIds, parameters.WithVideo);
            // The event reports the AudioCall action with an empty id whatever WithVideo holds.
            CommandCompletedEvent?.Invoke(this, new ContactActionEventArgs(ContactSelectorAction.AudioCall, string.Empty));
        }
        finally
        {
            // Runs even when the service throws; the exception still propagates and no completion
            // event is raised.
            IsBusy = false;
        }
    }

    #region Chat Command

    [RelayCommand(CanExecute = nameof(CanStartChat))]
    public async Task StartChatAsync(StartChatParameters parameters)
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            // The returned thread id is passed on in the completion event so the listener can open
            // that chat.
            string chatThreadId = await _chatService.StartChatWithUsersAsync(parameters.Topic, parameters.ChatParticipantIds);

            CommandCompletedEvent?.Invoke(this, new ContactActionEventArgs(ContactSelectorAction.NewChat, chatThreadId));
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion

    /// <summary>
    /// Only lists whose widget is shown are fetched, so a hidden widget's list keeps its previous
    /// value; loadMore is passed straight to the service.
    /// </summary>
    private async Task RefreshKnowledgeCollectionsAsync(bool loadMore)
    {
        if (ShowAllCollectionsWidget)
        {
            var sharedWithCollections = await _knowledgeCollectionService.GetSharedWithCollectionsAsync(MaxSharedWithCollections, loadMore);
            // Ordering happens before Take, so if the service returns 12 collections the first 8
            // after OrderCollections are kept.
            SharedWithMeKnowledgeCollections = new List<KnowledgeCollectionDM>(_mapper.Map<List<KnowledgeCollectionDM>>(sharedWithCollections).OrderCollections().Take(MaxSharedWithCollections));
        }

        if (ShowOpenCollectionsWidget)
        {
            var authoredCollections = await _knowledgeCollectionService.GetAuthoredCollectionsAsync(MaxAuthoredCollections, loadMore);
            AuthoredCollections = new List<KnowledgeCollectionDM>(_mapper.Map<List<KnowledgeCollectionDM>>(authoredCollections).OrderCollections().Take(MaxAuthoredCollections));
        }
    }

    private void HandleContactPictureUpdated(object? sender, Services.Models.Contacts.Contact e)
    {
        // Picture updates for the signed-in user are skipped; other favorites are matched by
        // ExternalId and changed in place without a Favorites property notification.
        if (e.UserId != _authService.User?.UserId)
        {
            ContactDM? match = Favorites.Find(c => c.ExternalId == e.ExternalId);
            if (match != null)
            {
                match.ProfilePicture = e.ProfilePicture;
            }
        }
    }

    private void HandleLoggedInChanged()
    {
        // Logging out empties the favorites; nothing here reloads them on login.
        if (!_authService.IsLoggedIn)
        {
            Favorites = new List<ContactDM>();
        }
    }

    /// <summary>
    /// True only while the service is in the Loading state; any other state clears it.
    /// </summary>
    private void HandleContactsServiceStateChanged() => IsLoadingFavorites = _contactsService.State == Services.ContactsServiceState.Loading;

    private void HandleEventsChanged()
    {
        // Replaces Events with a freshly mapped list and ends the busy state that
        // LoadUpcomingEventsAsync started.
        Events = _mapper.Map<CalendarEventDMList>(_calendarService.Events);
        IsCalendarBusy = false;
    }

    private void HandleIsCalendarEnabledChanged()
    {
        IsCalendarEnabled = _calendarService.IsCalendarEnabled;

        if (IsCalendarEnabled)
        {
            // Fire-and-forget, so an exception from the load is not observed here.
            _ = LoadUpcomingEventsAsync();
        }

    }

    private void HandleContactsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // NewItems and OldItems are null for a Reset notification, so a reset neither adds nor
        // removes authors.
        IEnumerable<Services.Models.Contacts.Contact>? newContacts = e.NewItems?.OfType<Services.Models.Contacts.Contact>();
        if (newContacts != null && newContacts.Count() > 0)
        {
            foreach (Services.Models.Contacts.Contact newContact in newContacts)
            {
                Authors.Add(_mapper.Map<ContactDM>(newContact));
            }
        }

        // Each removed contact removes at most one author, the first whose ExternalId matches.
        IEnumerable<string>? oldContacts = e.OldItems?.OfType<Services.Models.Contacts.Contact>().Select(c => c.ExternalId);
        if (oldContacts != null && oldContacts.Count() > 0)
        {
            foreach (string id in oldContacts)
            {
                ContactDM? match = Authors.Find(author => author.ExternalId == id);
                if (match != null)
                {
                    Authors.Remove(match);
                }
            }
        }

        // Authors is a plain List, so bindings learn of edits only through this explicit
        // notification, raised only when something was added or removed.
        if ((newContacts != null && newContacts.Count() > 0) || (oldContacts != null && oldContacts.Count() > 0))
        {
            OnPropertyChanged(nameof(Authors));
        }
    }

    private void HandleCustomizationSettingsChanged()
    {
        HomePageCustomizationSettingsDM settings = HomePageCustomizationSettingsDM.FromJson(_settingsProvider.HomepageCustomizationJson);

        // A widget missing from the settings or with no Enabled value counts as disabled.
        ShowAllCollectionsWidget = settings.Widgets.Find(a => a.Name == "allCollections")?.Enabled ?? false;
        ShowOpenCollectionsWidget = settings.Widgets.Find(a => a.Name == "myCollections")?.Enabled ?? false;
        ShowUpcomingEventsWidget = settings.Widgets.Find(a => a.Name == "upcomingEvents")?.Enabled ?? false;
        ShowFavoriteContactsWidget = settings.Widgets.Find(a => a.Name == "favoriteContacts")?.Enabled ?? false;

        // Runs after the flags are set so only the now-visible lists are refreshed; loadMore is
        // true.
        _ = RefreshKnowledgeCollectionsAsync(true);
    }

    public async Task LoadUpcomingEventsAsync()
    {
        // IsCalendarBusy is cleared only in HandleEventsChanged, so it stays true until that
        // handler runs.
        IsCalendarBusy = true;
        // Events must already be non-null here; the old entries are cleared before the new range
        // is requested.
        Events.Clear();

        await LoadUpcomingEventsForTodayAndTomorrowAsync();
    }

    private async Task LoadUpcomingEventsForTodayAndTomorrowAsync()
    {
        DateTime startTime = DateTime.Now;

        // The range runs from now to the end of the following day; at 14:30 on Monday it ends at
        // the end of Tuesday.
        await _calendarService.LoadEventsForDateRangeAsync(startTime, startTime.AddDays(1).EndOfDay());
    }

    /// <summary>
    /// Every condition must hold: valid parameters, a Registered call service, no active or
    /// incoming call and no running command.
    /// </summary>
    private bool CanStartCall(StartCallParameters scp) =>
        scp.IsValid() &&
        _callService.RegistrationState == Services.Models.Call.RegistrationState.Registered &&
        !IsCallActive &&
        !_callService.IsIncomingActive &&
        !IsBusy;

    /// <summary>
    /// Chat also needs valid parameters and a Ready chat service, and shares the IsBusy guard with
    /// calls.
    /// </summary>
    private bool CanStartChat(StartChatParameters scp) => scp.IsValid() && _chatService.State == ChatServiceState.Ready && !IsBusy;
}
