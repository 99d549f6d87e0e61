/*
 * Wires the home page view model to its services. The constructor copies initial values from the
 * auth, knowledge collection and call services, loads favourites, and then registers
 * property-changed callbacks so later service changes flow back into its properties. Favourites
 * are rebuilt from the contacts service when its favourite ids change or contact details load.
 * Customization settings are applied once at the end of construction, and calendar handling runs
 * then only if a user is already signed in.
 */
using System.Collections.Specialized;
using AutoMapper;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class IndexViewModel
{
    public IndexViewModel(IKnowledgeCollectionService knowledgeCollectionService, IContactsServiceSingleton contactsServiceSingleton, ICalendarService calendarService,
        IAuthService authService, ISettingsProvider settingsProvider, ICallService callService, IChatService chatService, IMapper mapper)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
        _contactsServiceSingleton = contactsServiceSingleton;
        // Read once from the singleton at construction; ReloadFavorites reads this field.
        _contactsService = contactsServiceSingleton.Instance;
        _calendarService = calendarService;
        _authService = authService;
        _settingsProvider = settingsProvider;
        _callService = callService;
        _chatService = chatService;
        _mapper = mapper;
        // Empty when no user is signed in.
        Name = authService.User?.DisplayName ?? string.Empty;
        Events = new CalendarEventDMList();
        Authors = new List<ContactDM>();
        AuthoredCollections = new List<KnowledgeCollectionDM>();
        SharedWithMeKnowledgeCollections = new List<KnowledgeCollectionDM>();
        ActiveCallCollectionId = knowledgeCollectionService.ActiveCallCollectionId ?? string.Empty;
        IsCallActive = callService.IsCallActive;
        // Favourites load before any subscription, so the first list reflects the contacts service
        // as it is at construction.
        ReloadFavorites();

        RegisterContactsServiceEvents(initialization: true);
        // When the singleton reports a new instance, contact event registration runs again with
        // initialization false.
        _contactsServiceSingleton.InstanceChanged += (s, e) => RegisterContactsServiceEvents(initialization: false);
        _authService.RegisterPropertyChangedCallback(a => a.IsLoggedIn, HandleLoggedInChanged);
        _calendarService.RegisterPropertyChangedCallback(c => c.Events, HandleEventsChanged);
        _calendarService.RegisterPropertyChangedCallback(c => c.IsCalendarEnabled, HandleIsCalendarEnabledChanged);
        _settingsProvider.RegisterPropertyChangedCallback(s => s.HomepageCustomizationJson, HandleCustomizationSettingsChanged);
        // Each callback reads the service value again on change; a null collection id becomes
        // empty, as at construction.
        _knowledgeCollectionService.RegisterPropertyChangedCallback(k => k.ActiveCallCollectionId, () => ActiveCallCollectionId = _knowledgeCollectionService.ActiveCallCollectionId ?? string.Empty);
        _callService.RegisterPropertyChangedCallback(c => c.IsCallActive, () => IsCallActive = _callService.IsCallActive);
        // Called once directly so the current customization settings apply before any change
        // arrives.
        HandleCustomizationSettingsChanged();
        // Calendar handling runs now only for a user who is already signed in.
        if (authService.IsLoggedIn)
        {
            HandleIsCalendarEnabledChanged();
        }
    }

    private void HandleFavoriteIdsChanged(object? sender, NotifyCollectionChangedEventArgs e) => ReloadFavorites();

    private void HandleContactDetailsLoaded(object? sender, EventArgs e) => ReloadFavorites();

    /// <summary>Reloads the favourite contacts shown on the home page, leaving out the signed-in user.</summary>
    private void ReloadFavorites()
    {
        // Filters before mapping to ContactDM. With no signed-in user the compared id is null, so
        // contacts whose UserId is null are dropped too.
        Favorites = _mapper.Map<List<ContactDM>>(_contactsService.GetFavoriteContacts().Where(c => c.UserId != _authService.User?.UserId).ToList());
    }
}
