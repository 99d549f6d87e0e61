/*
 * Presents one calendar event together with its meeting record, knowledge-collection id and the
 * signed-in user's email. Assigning Event triggers the generated OnEventChanged hook, which loads
 * the meeting and looks up the collection for meeting events and clears both otherwise. Service
 * events keep the state current: a calendar update for the same id replaces Event and so repeats
 * that lookup, and a collection notification for this meeting sets CollectionId directly. Dispose
 * must be called to detach the handlers that the constructor attaches to the services.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Calendar;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class CalendarEventViewModel : ViewModelBase<MeetingNotificationCodeDM>, ICalendarEventViewModel
{
    [ObservableProperty]
    private CalendarEventDM _event = new CalendarEventDM();

    [ObservableProperty]
    private MeetingDM? _meeting;

    [ObservableProperty]
    private string _collectionId = string.Empty;

    [ObservableProperty]
    private string? _userEmail;

    private readonly IKnowledgeCollectionService knowledgeCollectionService;

    private readonly ICalendarService calendarService;

    private readonly IMeetingService meetingService;

    private readonly IAuthService authService;

    private readonly IMapper mapper;

    /// <summary>
    /// Guards Dispose so the handlers are detached at most once.
    /// </summary>
    private bool disposed;

    public CalendarEventViewModel(ICalendarService calendarService, IKnowledgeCollectionService knowledgeCollectionService, IMeetingService meetingService, IAuthService authService, IMapper mapper)
    {
        this.knowledgeCollectionService = knowledgeCollectionService;
        this.knowledgeCollectionService.NotificationRaised += this.KnowledgeCollectionService_NotificationRaised;

        this.calendarService = calendarService;
        this.calendarService.EventUpdated += this.HandleEventUpdated;

        this.meetingService = meetingService;

        this.authService = authService;

        this.mapper = mapper;

        this.authService.RegisterPropertyChangedCallback(nameof(IAuthService.User), this.HandleAuthUserChanged);
        // Reads the current user immediately so UserEmail is filled from the start rather than
        // staying null until the first change.
        this.HandleAuthUserChanged();
    }

    public void Dispose()
    {
        this.Dispose(true);

        // Suppress finalization.
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // A repeated Dispose call returns here and never unsubscribes twice.
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            this.knowledgeCollectionService.NotificationRaised -= this.KnowledgeCollectionService_NotificationRaised;
            this.calendarService.EventUpdated -= this.HandleEventUpdated;
            this.authService.RemovePropertyChangedCallback(nameof(IAuthService.User), this.HandleAuthUserChanged);
        }

        this.disposed = true;
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        // With no meeting loaded, an empty id is passed and the result still decides which
        // notification is raised.
        if (await this.meetingService.CancelMeetingAsync(Meeting?.Id ?? string.Empty))
        {
            NotificationHelper.RaiseSuccess(MeetingNotificationCodeDM.CancelledSuccessfully);
        }
        else
        {
            NotificationHelper.RaiseError(MeetingNotificationCodeDM.CancelFailed);
        }
    }

    private void KnowledgeCollectionService_NotificationRaised(Utility.Notification.NotificationArgs<KnowledgeCollectionNotificationCode, object?> args)
    {
        if (args.Payload is KCItemResult result)
        {
            // Additions count regardless of result, while updates count only when successful.
            if ((args.Code == KnowledgeCollectionNotificationCode.AddedToCollection)
                || ((args.Code == KnowledgeCollectionNotificationCode.ItemUpdated) && (result.Result == KCItemResultCode.Success)))
            {
                // Only meeting items whose reference id equals this event's are applied, so
                // notifications about other items are ignored.
                if ((result.ItemType == KnowledgeItemType.Meeting) && (result.ItemReferenceId == Event.ReferenceIdForCollections))
                {
                    CollectionId = result.CollectionId ?? string.Empty;
                    // Raised by hand because Event itself is unchanged, so views bound to it
                    // refresh without OnEventChanged repeating the lookups.
                    OnPropertyChanged(nameof(Event));
                }
            }
        }
    }

    private void HandleEventUpdated(object? sender, CalendarEvent e)
    {
        // Updates for other events are ignored; a match replaces Event with a fresh mapped copy,
        // which reruns OnEventChanged.
        if (e.Id == Event.Id)
        {
            Event = mapper.Map<CalendarEventDM>(e);
        }
    }

    private void HandleAuthUserChanged()
    {
        UserEmail = authService.User?.Email;
    }

    /// <summary>
    /// Runs as async void after each change of Event, so Meeting and CollectionId are assigned only
    /// once the awaited service calls complete.
    /// </summary>
    async partial void OnEventChanged(CalendarEventDM value)
    {
        if (value is not null && value.IsMeeting)
        {
            // A meeting that is not an Onsight event gets no meeting record, but its collection is
            // still looked up below.
            if (value.IsOnsightEvent)
            {
                Meeting = mapper.Map<MeetingDM>(await meetingService.GetMeetingAsync(Event.MeetingId));
            }
            else
            {
                Meeting = null;
            }

            Services.Models.KnowledgeCollection.KnowledgeCollection? collection = null;

            // An empty reference id skips the lookup, leaving collection null so CollectionId
            // becomes empty.
            if (!string.IsNullOrEmpty(value.ReferenceIdForCollections))
            {
                collection = await knowledgeCollectionService.GetKnowledgeCollectionForItem(KnowledgeItemType.Meeting, value.ReferenceIdForCollections);
            }

            CollectionId = collection?.Id ?? string.Empty;
        }
        else
        {
            Meeting = null;
            CollectionId = string.Empty;
        }
    }
}
