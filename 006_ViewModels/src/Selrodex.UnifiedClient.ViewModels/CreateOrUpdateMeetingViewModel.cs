/*
 * Holds the editable state of a meeting form and sends it to IMeetingService to create or update a
 * meeting. That state is the parameters, a participant map keyed by each participant's Key, and an
 * optional knowledge collection. One of the two Initialize methods has to run first: each fills
 * the form, then snapshots parameters and participants into the _original fields, which IsChanged
 * compares against and Reset restores from. User edits go through StartTimeChanged,
 * EndTimeChanged, ToggleParticipant and CreateEmailOrSmsParticipant, and CreateParticipantRequest
 * turns the participant map into request lists when saving. A configuration callback keeps the
 * guest settings in step with the effective app settings, and IsBusy stops the network commands
 * from overlapping.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using PhoneNumbers;
using System.Globalization;
using System.Net.Mail;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class CreateOrUpdateMeetingViewModel : ViewModelBase<MeetingNotificationCodeDM>, ICreateOrUpdateMeetingViewModel
{
    [ObservableProperty]
    private MeetingParametersDM _meetingParameters = new();
    [ObservableProperty]
    private Dictionary<string, MeetingParticipantDM> _meetingParticipants = [];
    [ObservableProperty]
    private KnowledgeCollectionDM? _knowledgeCollection;
    [ObservableProperty]
    private MeetingDM? _currentMeeting;
    [ObservableProperty]
    private bool _canToggleGuests;
    [ObservableProperty]
    private bool _isScheduledMeeting;

    /// <summary>
    /// Shared parser instance used by IsPhoneNumber to parse, format and validate numbers.
    /// </summary>
    private readonly PhoneNumberUtil _phoneNumberUtil = PhoneNumberUtil.GetInstance();
    /// <summary>
    /// False after a fresh create, true after loading an existing meeting. CreateParticipantRequest
    /// copies it into every participant request, including those sent by
    /// AddParticipantsToMeetingAsync.
    /// </summary>
    private bool resendInvites;
    /// <summary>
    /// Snapshot taken at the end of initialization. IsChanged compares against it and Reset copies
    /// it back.
    /// </summary>
    private MeetingParametersDM _originalMeetingParameters = new();
    /// <summary>
    /// Participant snapshot whose values are clones, so edits to the live participants do not leak
    /// into it.
    /// </summary>
    private Dictionary<string, MeetingParticipantDM> _originalMeetingParticipants = [];

    private readonly IMeetingService _meetingService;
    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IAuthService _authService;
    private readonly IContactsServiceSingleton _contactsServiceSingleton;
    private readonly IMapper _mapper;

    public CreateOrUpdateMeetingViewModel(
        IMeetingService meetingService,
        IKnowledgeCollectionService knowledgeCollectionService,
        IAppConfigurationService appConfigurationService,
        IAuthService authService,
        IContactsServiceSingleton contactsServiceSingleton,
        IMapper mapper)
    {
        _meetingService = meetingService;
        _knowledgeCollectionService = knowledgeCollectionService;
        _appConfigurationService = appConfigurationService;
        _authService = authService;
        _contactsServiceSingleton = contactsServiceSingleton;
        _mapper = mapper;

        // Runs whenever EffectiveSettings changes. A missing setting makes CanToggleGuests false,
        // and then AllowGuests becomes false too, because null is not AlwaysAllowed.
        _appConfigurationService.RegisterPropertyChangedCallback(s => s.EffectiveSettings, () =>
        {
            var guestsAllowed = _appConfigurationService.EffectiveSettings?.MeetingGuestsAllowed?.EffectiveValue;
            CanToggleGuests = guestsAllowed.HasValue ? guestsAllowed.Value.CanToggle() : false;

            if (!CanToggleGuests)
            {
                // When the user may not toggle, the setting dictates the value: AlwaysAllowed
                // forces true and anything else forces false. The current MeetingParameters object
                // is changed in place.
                MeetingParameters.AllowGuests = guestsAllowed == MeetingGuestsAllowed.AlwaysAllowed;
            }
        });
    }

    public async Task InitializeScheduledCreateMeetingAsync(
        DateTime selectedDate,
        DateTime currentTime,
        string? knowledgeCollectionId = null)
    {
        // Only currentTime supplies a time of day, so any time part of selectedDate is dropped.
        selectedDate = selectedDate.Date;

        // Rounds up to the next half hour from the hour alone: 14:10 gives 14:30, 14:45 gives
        // 15:00, and 14:30 stays 14:30 because only minutes above 30 jump to the next hour. At
        // 23:45 the result is 24:00, i.e. one day and zero hours.
        TimeSpan from = TimeSpan.FromHours(currentTime.Hour) + (currentTime.Minute > 30 ? TimeSpan.FromHours(1) : TimeSpan.FromMinutes(30));
        // The default slot is 30 minutes. At 23:45 this gives 24:30.
        TimeSpan to = from + TimeSpan.FromMinutes(30);

        DateTime toDateTime;
        // Adding past DateTime.MaxValue on the last representable day throws
        // ArgumentOutOfRangeException. In that case the end date falls back to the selected day.
        try
        {
            toDateTime = selectedDate + to;
        }
        catch (ArgumentOutOfRangeException)
        {
            toDateTime = selectedDate;
        }

        IsScheduledMeeting = true;
        // If the start rolled past midnight (from.Days > 0), both dates use the next day, and the
        // times keep only hours and minutes. Example: 23:45 gives 00:00 to 00:30 on the next day,
        // while 23:15 gives 23:30 today to 00:00 tomorrow.
        MeetingParameters = new MeetingParametersDM()
        {
            FromDate = from.Days > 0 ? toDateTime.Date : selectedDate,
            ToDate = toDateTime.Date,
            FromTime = TimeSpan.FromHours(from.Hours) + TimeSpan.FromMinutes(from.Minutes),
            ToTime = TimeSpan.FromHours(to.Hours % 24) + TimeSpan.FromMinutes(to.Minutes),
            AllowGuests = GetDefaultGuestsAllowed()
        };
        MeetingParticipants = [];
        if (!string.IsNullOrEmpty(knowledgeCollectionId))
        {
            // The collection is only loaded when an id is given. The service result is mapped to
            // the view-model type.
            var knowledgeCollection = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(knowledgeCollectionId);
            KnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(knowledgeCollection);
        }
        else
        {
            KnowledgeCollection = null;
        }

        // A null CurrentMeeting makes CreateOrUpdateMeetingAsync create rather than update.
        CurrentMeeting = null;

        resendInvites = false;

        // The snapshot is taken after filling in the defaults, so a fresh form starts out not
        // dirty.
        _originalMeetingParameters = MeetingParameters.Clone();
        _originalMeetingParticipants = [];
    }

    public async Task InitializeWithExistingMeetingAsync(MeetingDM existingMeeting)
    {
        // A non-null CurrentMeeting sends later saves through UpdateMeetingAsync.
        CurrentMeeting = existingMeeting;
        IsScheduledMeeting = true;

        resendInvites = true;
        // Start and end are converted with ToLocalTime and split into a date and a time of day. A
        // missing start or end leaves both of its halves null.
        var meeting = new MeetingParametersDM
        {
            Topic = existingMeeting.Topic,
            Message = existingMeeting.Message ?? string.Empty,
            FromDate = existingMeeting.StartTime?.ToLocalTime().Date,
            ToDate = existingMeeting.EndTime?.ToLocalTime().Date,
            FromTime = existingMeeting.StartTime?.ToLocalTime().TimeOfDay,
            ToTime = existingMeeting.EndTime?.ToLocalTime().TimeOfDay,
            AllowGuests = existingMeeting.AllowGuests
        };
        MeetingParameters = meeting;

        var meetingParticipants = new Dictionary<string, MeetingParticipantDM>();
        if (existingMeeting.Participants != null)
        {
            foreach (var participantDM in existingMeeting.Participants)
            {
                // Participant types other than the three handled below leave this null and are
                // skipped.
                MeetingParticipantDM? meetingParticipant = null;
                if (participantDM is UserParticipant userParticipant)
                {
                    // we don't need to add the owner to the participants list, since the owner gets added automatically on the server side.
                    if (existingMeeting.OwnerId == _authService.User?.UserId && existingMeeting.OwnerId == userParticipant.UserId)
                    {
                        continue;
                    }

                    // Looks the id up as a user id first, then as a contact id.
                    var contact = _contactsServiceSingleton.Instance.FindContactByUserId(userParticipant.UserId) ??
                        _contactsServiceSingleton.Instance.FindContactById(userParticipant.UserId);
                    ContactDM contactDM;
                    if (contact != null)
                    {
                        contactDM = _mapper.Map<ContactDM>(contact);
                    }
                    else
                    {
                        // For an unknown user a minimal contact is made from the participant data,
                        // with the same id as both UserId and ExternalId and the localized Unknown
                        // text as the name fallback.
                        contactDM = new ContactDM
                        {
                            UserId = userParticipant.UserId,
                            ExternalId = userParticipant.UserId,
                            Name = !string.IsNullOrEmpty(userParticipant.Name) ? userParticipant.Name : Strings.Unknown,
                            Email = userParticipant.Email ?? string.Empty,
                            UserPrincipalName = userParticipant.Email ?? string.Empty
                        };
                    }
                    meetingParticipant = new UserParticipantDM { Contact = contactDM };
                }
                else if (participantDM is EmailParticipant emailParticipant)
                {
                    meetingParticipant = new EmailParticipantDM { Email = emailParticipant.Email };
                }
                else if (participantDM is SmsParticipant smsParticipant)
                {
                    meetingParticipant = new SmsParticipantDM { PhoneNumber = smsParticipant.PhoneNumber };
                }
                if (meetingParticipant != null)
                {
                    // Dictionary.Add throws if two participants produce the same Key.
                    meetingParticipants.Add(meetingParticipant.Key, meetingParticipant);
                }
            }
        }
        MeetingParticipants = meetingParticipants;
        // The collection linked to this meeting is found by the meeting's id and item type.
        KnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(await _knowledgeCollectionService.GetKnowledgeCollectionForItem(KnowledgeItemType.Meeting, existingMeeting.Id));

        _originalMeetingParameters = MeetingParameters.Clone();
        // Each participant is cloned, so editing the live entries later leaves the snapshot
        // unchanged.
        _originalMeetingParticipants = MeetingParticipants.Select(kvp => new { kvp.Key, kvp.Value }).ToDictionary(x => x.Key, x => x.Value.Clone());
    }

    /// <summary>
    /// Call after the user edits the start. If the start is now strictly after the end, the end
    /// moves to five minutes past the start, with seconds dropped. Example: start 10:00 with end
    /// 09:30 gives end 10:05. Equal times are left alone.
    /// </summary>
    public void StartTimeChanged()
    {
        DateTime? start = MeetingParameters.StartTime;
        DateTime? end = MeetingParameters.EndTime;

        if (start != null && end != null)
        {
            if (start > end)
            {
                try
                {
                    end = start + TimeSpan.FromMinutes(5);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Overflow past DateTime.MaxValue falls back to a zero-length meeting.
                    end = start;
                }

                MeetingParameters.ToDate = end.Value.Date;
                MeetingParameters.ToTime = TimeSpan.FromHours(end.Value.Hour) + TimeSpan.FromMinutes(end.Value.Minute);
            }
        }
    }

    /// <summary>
    /// Mirror of StartTimeChanged. An end strictly before the start pulls the start to five minutes
    /// earlier, e.g. end 09:00 with start 09:30 gives start 08:55.
    /// </summary>
    public void EndTimeChanged()
    {
        DateTime? start = MeetingParameters.StartTime;
        DateTime? end = MeetingParameters.EndTime;

        if (start != null && end != null)
        {
            if (end < start)
            {
                try
                {
                    // Subtracting below DateTime.MinValue throws, so the start then equals the
                    // end.
                    start = end - TimeSpan.FromMinutes(5);
                }
                catch (ArgumentOutOfRangeException)
                {
                    start = end;
                }

                MeetingParameters.FromDate = start.Value.Date;
                MeetingParameters.FromTime = TimeSpan.FromHours(start.Value.Hour) + TimeSpan.FromMinutes(start.Value.Minute);
            }
        }
    }

    /// <summary>
    /// Removes the participant if its Key is present, otherwise adds it.
    /// </summary>
    public void ToggleParticipant(MeetingParticipantDM participant)
    {
        if (!MeetingParticipants.Remove(participant.Key))
        {
            MeetingParticipants.Add(participant.Key, participant);
        }

        // The dictionary is changed in place, so the generated setter never runs and the change
        // notification has to be raised by hand.
        OnPropertyChanged(nameof(MeetingParticipants));
    }

    /// <summary>
    /// Input is trimmed. Returns null for blank input or for input that is neither a valid email
    /// nor a valid phone number, and email is tried before phone.
    /// </summary>
    public MeetingParticipantDM? CreateEmailOrSmsParticipant(string emailOrPhone)
    {
        emailOrPhone = emailOrPhone.Trim();
        if (!string.IsNullOrWhiteSpace(emailOrPhone))
        {
            if (IsValidEmail(emailOrPhone))
            {
                return new EmailParticipantDM { Email = emailOrPhone };
            }
            if (IsPhoneNumber(emailOrPhone, out var phoneNumber))
            {
                return new SmsParticipantDM { PhoneNumber = phoneNumber };
            }
        }
        return null;
    }

    public void SetKnowledgeCollection(KnowledgeCollectionDM? knowledgeCollection)
    {
        KnowledgeCollection = knowledgeCollection;
    }

    public void SetMeetingParticipants(Dictionary<string, MeetingParticipantDM> meetingParticipants)
    {
        MeetingParticipants = meetingParticipants;
        // The generated setter skips notification when the same dictionary instance is assigned
        // again, so the notification is raised unconditionally.
        OnPropertyChanged(nameof(MeetingParticipants));
    }

    // Compares current and original meetings to determine if meeting parameters have changed (and therefore are 'dirty').
    // Needed so that cancel/save buttons can be enabled/disabled appropriately.
    public bool IsChanged => !MeetingParameters.Equals(_originalMeetingParameters) ||
        !MeetingParticipants.Keys.OrderDescending().SequenceEqual(_originalMeetingParticipants.Keys.OrderDescending());


    /// <summary>
    /// Builds one request and routes it to create or update depending on CurrentMeeting. A null
    /// result raises an error notification; exceptions propagate after the finally block clears
    /// IsBusy.
    /// </summary>
    private async Task CreateOrUpdateMeetingAsync(CancellationToken cancellationToken = default)
    {
        if (IsBusy)
            return;

        try
        {
            IsBusy = true;

            // Unscheduled meetings send no message or times. The culture sent is the current UI
            // culture name.
            var request = new MeetingRequest
            {
                Topic = MeetingParameters.Topic,
                Message = IsScheduledMeeting ? MeetingParameters.Message : null,
                StartTime = IsScheduledMeeting ? MeetingParameters.StartTime : null,
                EndTime = IsScheduledMeeting ? MeetingParameters.EndTime : null,
                AllowGuests = MeetingParameters.AllowGuests,
                Private = MeetingParameters.Private,
                Culture = CultureInfo.CurrentUICulture.Name,
                Participants = CreateParticipantRequest()
            };
            bool creating = CurrentMeeting == null;

            Meeting? meeting;
            if (creating)
            {
                meeting = await _meetingService.CreateMeetingAsync(request, cancellationToken);
            }
            else
            {
                meeting = await _meetingService.UpdateMeetingAsync(CurrentMeeting!.Id, request, cancellationToken);
            }
            if (meeting != null)
            {
                // Only newly created, non-private meetings are linked to a knowledge collection.
                // The selected collection is used if there is one; otherwise a new one is created
                // and stored.
                if (creating && !meeting.Private)
                {
                    if (KnowledgeCollection != null)
                    {
                        await _knowledgeCollectionService.AddMeetingToCollection(KnowledgeCollection.Id, meeting.Id, meeting.Topic, false);
                    }
                    else
                    {
                        var knowledgeCollection = await _knowledgeCollectionService.CreateCollectionForMeetingAsync(meeting.Id, false, meeting.Topic);
                        KnowledgeCollection = _mapper.Map<KnowledgeCollectionDM>(knowledgeCollection);
                    }
                }

                // Storing the returned meeting makes a later save update it instead of creating
                // another.
                CurrentMeeting = _mapper.Map<MeetingDM>(meeting);
                if (creating)
                {
                    NotificationHelper.RaiseSuccess(MeetingNotificationCodeDM.CreatedSuccessfully);
                }
                else
                {
                    NotificationHelper.RaiseSuccess(MeetingNotificationCodeDM.UpdatedSuccessfully);
                }
            }
            else
            {
                if (creating)
                {
                    NotificationHelper.RaiseError(MeetingNotificationCodeDM.CreateFailed);
                }
                else
                {
                    NotificationHelper.RaiseError(MeetingNotificationCodeDM.UpdateFailed);
                }
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Both commands run the same routine. The CanExecute check uses IsChanged.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsChanged))]
    public async Task CreateMeetingAsync(CancellationToken cancellationToken = default) => await CreateOrUpdateMeetingAsync(cancellationToken);

    [RelayCommand(CanExecute = nameof(IsChanged))]
    public async Task UpdateMeetingAsync(CancellationToken cancellationToken = default) => await CreateOrUpdateMeetingAsync(cancellationToken);

    [RelayCommand(CanExecute = nameof(IsChanged))]
    public void Reset()
    {
        // Copies are restored, so later edits cannot alter the snapshots.
        MeetingParameters = _originalMeetingParameters.Clone();
        MeetingParticipants = _originalMeetingParticipants.Select(kvp => new { kvp.Key, kvp.Value }).ToDictionary(x => x.Key, x => x.Value.Clone());
    }

    [RelayCommand()]
    public async Task AddParticipantsToMeetingAsync(CancellationToken cancellationToken = default)
    {
        if (IsBusy)
            return;

        try
        {
            IsBusy = true;

            bool success = false;
            // Without a CurrentMeeting nothing is sent and the share-failed error is raised.
            // Otherwise every current participant is submitted.
            if (CurrentMeeting != null)
            {
                success = await _meetingService.AddParticipantsToMeetingAsync(CurrentMeeting.Id, CreateParticipantRequest(), cancellationToken);
            }
            if (success)
            {
                NotificationHelper.RaiseSuccess(MeetingNotificationCodeDM.SharedSuccessfully);
            }
            else
            {
                NotificationHelper.RaiseError(MeetingNotificationCodeDM.ShareFailed);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool GetDefaultGuestsAllowed()
    {
        var guestsAllowed = _appConfigurationService.EffectiveSettings?.MeetingGuestsAllowed?.EffectiveValue;
        // Guests are on by default only for AlwaysAllowed or DefaultEnabled. A missing setting
        // gives false.
        return guestsAllowed == MeetingGuestsAllowed.AlwaysAllowed || guestsAllowed == MeetingGuestsAllowed.DefaultEnabled;
    }

    private static bool IsValidEmail(string email)
    {
        if (email.EndsWith('.')) return false; // exceptions thrombarding causes debugger hiccups
        try
        {
            var addr = new MailAddress(email);
            // MailAddress also accepts forms such as a display name with an address in angle
            // brackets. Requiring the parsed address to equal the input accepts only bare
            // addresses, and any parse exception yields false.
            return addr.Address == email;
        }
        catch
        {
            return false;
        }
    }

    private bool IsPhoneNumber(string phoneNumberString, out string formatedNumber)
    {
        formatedNumber = string.Empty;
        try
        {
            // Parse is called with no default region, so input without a leading plus is treated
            // as an international number by adding one.
            if (!phoneNumberString.StartsWith('+'))
            {
                phoneNumberString = '+' + phoneNumberString;
            }

            var phoneNumber = _phoneNumberUtil.Parse(phoneNumberString, null);
            // The E.164 text is set before validation, so it can hold a value even when the method
            // returns false. CreateEmailOrSmsParticipant only uses it on true.
            formatedNumber = _phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.E164);

            return _phoneNumberUtil.IsValidNumber(phoneNumber);
        }
        catch
        {
            return false;
        }
    }

    private MeetingParticipantRequest CreateParticipantRequest()
    {
        var request = new MeetingParticipantRequest { ResendInvites = resendInvites };
        foreach (var participant in MeetingParticipants.Values)
        {
            if (participant is UserParticipantDM u)
            {
                // A contact is sent as a user when it has a UserId, or failing that an ExternalId.
                // Otherwise its email is sent if it is valid and not already listed
                // (case-insensitive), and it is dropped if not.
                var userId = !string.IsNullOrEmpty(u.Contact.UserId) ? u.Contact.UserId : u.Contact.ExternalId;
                if (!string.IsNullOrEmpty(userId))
                    request.Users.Add(new UserParticipantRequest
                    {
                        Id = userId,
                        Name = u.Contact.Name,
                        Email = u.Contact.Email,
                        SendInvite = true
                    });
                else if (IsValidEmail(u.Contact.Email) && !request.Emails.Contains(u.Contact.Email, StringComparer.InvariantCultureIgnoreCase)) // skip invalid emails
                {
                    request.Emails.Add(u.Contact.Email);
                }
            }
            else if (MeetingParameters.AllowGuests)
            {
                // Email and SMS guests are only sent when AllowGuests is set. Otherwise they stay
                // in the map but are left out of the request. Emails are de-duplicated
                // case-insensitively.
                if (participant is EmailParticipantDM e && !request.Emails.Contains(e.Email, StringComparer.InvariantCultureIgnoreCase))
                {
                    request.Emails.Add(e.Email);
                }
                else if (participant is SmsParticipantDM s)
                {
                    request.PhoneNumbers.Add(s.PhoneNumber);
                }
            }
        }

        // The signed-in user is added when not already listed. This puts the owner back in, since
        // InitializeWithExistingMeetingAsync drops them from the map. They only get an invite for
        // scheduled meetings.
        if (_authService.User?.UserId != null &&
            !request.Users.Any(p => p.Id == _authService.User.UserId))
        {
            request.Users.Add(new UserParticipantRequest
            {
                Id = _authService.User.UserId,
                Name = _authService.User.Name,
                Email = _authService.User.Email,
                SendInvite = IsScheduledMeeting
            });
        }
        return request;
    }
}
