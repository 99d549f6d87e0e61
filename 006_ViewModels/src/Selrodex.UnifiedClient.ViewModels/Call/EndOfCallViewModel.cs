/*
 * Drives the end-of-call notes dialog. It listens on the messenger for call state changes and
 * show-notes requests, loads the matching knowledge collection and call, fetches the current
 * notes, and manages an edit lock on those notes through the knowledge collection service. One
 * System.Timers.Timer tracks the lock: while it is held, a one-second timer releases it after the
 * hold expiry passes; while it is not held, a five-second timer keeps asking for it again. Every
 * server result is mapped into CurrentEndOfCallNotes, whose change handler derives HasLock and
 * Notes, and each change to Notes pushes the expiry back out. ResetAsync releases a held lock and
 * clears all state.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// View model for managing the end of call notes. 
/// </summary>
public partial class EndOfCallViewModel : ViewModelBase<EndOfCallNotesNotificationCode>, IEndOfCallViewModel
{
    /// <summary>
    /// Minutes a lock may sit without a Notes change before the has-lock timer gives it up.
    /// </summary>
    private static readonly int MaxLockHoldMinutes = 5;
    /// <summary>
    /// Passed straight to the Timer constructor, which takes milliseconds, so 1000 is a one-second
    /// check while the lock is held and 5000 is a five-second retry while it is not.
    /// </summary>
    private static readonly int HasLockTimerIntervalSeconds = 1000;
    private static readonly int DoesNotHaveLockTimerIntervalSeconds = 5000;
    private System.Timers.Timer? timer;
    /// <summary>
    /// DateTime.MaxValue means no expiry is pending, because a SignalTime can never be later than
    /// it, so the has-lock handler cannot release the lock.
    /// </summary>
    private DateTime lockHoldExpiryTime = DateTime.MaxValue;
    /// <summary>
    /// Captured when a call connects. It is the fallback call id in SetCollectionDetails, and the
    /// dialog only opens on disconnect when it is set.
    /// </summary>
    private string? activeCallServerCallId;

    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly ICallService _callService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IAuthService _authService;
    private readonly IMessengerService _messengerService;
    private readonly IMapper _mapper;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="EndOfCallViewModel"/> class.
    /// </summary>
    /// <param name="knowledgeCollectionService"><see cref="IKnowledgeCollectionService"/></param>
    /// <param name="callService"><see cref="ICallService"/></param>
    /// <param name="appConfigurationService"><see cref="IAppConfigurationService"/></param>
    /// <param name="authService"><see cref="IAuthService"/></param>
    /// <param name="messengerService"><see cref="IMessengerService"/></param>
    /// <param name="mapper"><see cref="IMapper"/></param>
    /// <param name="logger"><see cref="ILogger"/></param>
    public EndOfCallViewModel(
        IKnowledgeCollectionService knowledgeCollectionService,
        ICallService callService,
        IAppConfigurationService appConfigurationService,
        IAuthService authService,
        IMessengerService messengerService,
        IMapper mapper,
        ILogger<EndOfCallViewModel> logger)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
        _callService = callService;
        _appConfigurationService = appConfigurationService;
        _authService = authService;
        _messengerService = messengerService;
        _mapper = mapper;
        _logger = logger;
        // Registering here means messages are handled from construction onward, with no separate
        // initialize call.
        RegisterEvents();

    }

    /// <summary>
    /// Gets or sets a value indicating whether call summarization is enabled.
    /// </summary>
    [ObservableProperty]
    private bool _callSummarizationEnabled;

    /// <summary>
    /// Gets or sets the details of the current call.
    /// </summary>
    [ObservableProperty]
    private CallKnowledgeItemDM? _currentCallDetails;

    /// <summary>
    /// Gets or sets the current knowledge collection.
    /// </summary>
    [ObservableProperty]
    private KnowledgeCollectionDM? _currentCollection;

    /// <summary>
    /// Gets or sets the current end of call notes result.
    /// </summary>
    [ObservableProperty]
    private EndOfCallNotesResultDM? _currentEndOfCallNotes;

    /// <summary>
    /// Gets or sets a value indicating whether end of call notes are enabled.
    /// </summary>
    [ObservableProperty]
    private bool _endOfCallNotesEnabled;

    /// <summary>
    /// Gets or sets a value indicating whether the current notes are being fetched.
    /// </summary>
    [ObservableProperty]
    private bool _fetchingCurrentNotes;

    /// <summary>
    /// Gets or sets a value indicating whether the lock is being fetched.
    /// </summary>
    [ObservableProperty]
    private bool _fetchingLock;

    /// <summary>
    /// Gets or sets a value indicating whether the user has the lock.
    /// </summary>
    [ObservableProperty]
    private bool _hasLock;

    /// <summary>
    /// Gets or sets the notes for the end of call.
    /// </summary>
    [ObservableProperty]
    private string _notes = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the end of call dialog should be shown.
    /// </summary>
    [ObservableProperty]
    private bool _showEndOfCallDialog;

    /// <summary>
    /// Gets or sets a value indicating whether access has been requested.
    /// </summary>
    [ObservableProperty]
    private bool _requestedAccess;

    /// <summary>
    /// Gets or sets a value indicating whether only the end of call notes should be shown.
    /// </summary>
    [ObservableProperty]
    private bool _showOnlyEndOfCallNotes;

    /// <summary>
    /// Resets the view model to its initial state.
    /// </summary>
    [RelayCommand]
    protected async Task ResetAsync()
    {
        ShowEndOfCallDialog = false;
        ShowOnlyEndOfCallNotes = false;
        // Stopping the timer first keeps the elapsed handlers from requesting or releasing the
        // lock while the state below is cleared.
        KillTimer();
        // Releasing the lock needs CurrentCollection and CurrentCallDetails, so this must run
        // before they are nulled.
        if (HasLock)
        {
            await GiveupLockAsync();
        }
        CurrentCollection = null;
        CurrentCallDetails = null;
        CurrentEndOfCallNotes = null;
        Notes = string.Empty;
        FetchingCurrentNotes = false;
        FetchingLock = false;
        activeCallServerCallId = null;
    }

    /// <summary>
    /// Requests the end of call notes lock.
    /// </summary>
    [RelayCommand]
    protected async Task RequestEndOfCallNotesLockAsync()
    {
        try
        {
            // Without a loaded collection and call there is nothing to lock, and the current timer
            // is left as it is.
            if (CurrentCollection == null || CurrentCallDetails == null)
            {
                return;
            }
            // Disposes any previous timer, including the five-second one whose elapsed event may
            // have called this method, so only one timer ever exists.
            KillTimer();
            FetchingLock = true;
            // Mapping the result sets CurrentEndOfCallNotes, whose change handler recomputes
            // HasLock from Success before the checks below; a null result leaves the earlier state
            // unchanged.
            HandleEndOfCallNotesResult(await _knowledgeCollectionService.CheckoutEndOfCallNotesResultAsync(
                CurrentCollection.Id, CurrentCallDetails.ServerCallId),
                requestedAccess: true);
            if (HasLock)
            {
                NotificationHelper.RaiseInfo(EndOfCallNotesNotificationCode.LockRetrieved);
            }
            // With the lock, the check runs every second, waiting for the hold to expire; without
            // it, the method is called again every five seconds until the lock is granted.
            timer = new(HasLock ? HasLockTimerIntervalSeconds : DoesNotHaveLockTimerIntervalSeconds);
            timer.Elapsed += HasLock ? OnHasLockTimerElapsedEvent : OnDoesNotHaveLockTimerElapsedEvent;
            timer.Enabled = true;
            // Also sets the expiry to five minutes from now when the lock was granted.
            StartTimer(HasLock);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RequestEndOfCallNotesLockAsync: Error retrieving the end of call notes lock: {Message}", e.Message);
        }
        finally
        {
            // Cleared even when the call throws, so the UI never stays in the fetching state.
            FetchingLock = false;
        }
    }

    /// <summary>
    /// Submits the notes.
    /// </summary>
    [RelayCommand]
    protected async Task SubmitNotesAsync()
    {
        try
        {
            if (CurrentCollection == null || CurrentCallDetails == null)
            {
                return;
            }
            // Only a true result closes the dialog; ResetAsync then expires the lock if HasLock is
            // still set. A false result keeps the dialog and the typed notes.
            if (await _knowledgeCollectionService.SubmitEndOfCallNotesResultAsync(
                CurrentCollection.Id, CurrentCallDetails.ServerCallId, Notes))
            {
                await ResetAsync();
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "SubmitNotesAsync: Error submitting the end of call notes: {Message}", e.Message);
        }
    }

    private void SetCollectionDetails(string collectionId, string? serverCallId = null)
    {
        // Looked up in the service's cached collections; an unknown id leaves CurrentCollection
        // and CurrentCallDetails at their previous values.
        var collection = _knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == collectionId);
        if (collection != null)
        {
            CurrentCollection = _mapper.Map<KnowledgeCollectionDM>(collection);
            // An id passed in from a message wins; otherwise the id captured when the call
            // connected is used.
            string? serverCallIdToUse = serverCallId ?? activeCallServerCallId;
            CallKnowledgeItem? call = collection.Calls.Find(c => c.ServerCallId == serverCallIdToUse);
            if (call != null)
            {
                CurrentCallDetails = _mapper.Map<CallKnowledgeItemDM>(call);
            }
        }
    }

    private async Task SetEndOfCallNotesAsync()
    {
        try
        {
            // Set to true even when the guard below skips the fetch, and reset in finally either
            // way.
            FetchingCurrentNotes = true;
            if (CurrentCollection != null && CurrentCallDetails != null)
            {
                var result = await _knowledgeCollectionService.GetCurrentEndOfCallNotesResultAsync(
                    CurrentCollection.Id, CurrentCallDetails.ServerCallId);
                // A null result keeps any notes already shown.
                if (result != null)
                {
                    CurrentEndOfCallNotes = _mapper.Map<EndOfCallNotesResultDM>(result);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "SetEndOfCallNotesAsync: Error setting the end of call notes: {Message}", e.Message);
        }
        finally
        {
            FetchingCurrentNotes = false;
        }
    }

    private async Task ExpireEndOfCallNotesLockAsync()
    {
        try
        {
            if (CurrentCollection == null || CurrentCallDetails == null)
            {
                return;
            }
            // requestedAccess false marks this result as a release rather than a user request.
            HandleEndOfCallNotesResult(await _knowledgeCollectionService.ExpireEndOfCallNotesLockAsync(
                CurrentCollection.Id, CurrentCallDetails.ServerCallId),
                requestedAccess: false);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ExpireEndOfCallNotesLockAsync: Error expiring the end of call notes lock: {Message}", e.Message);
        }
    }

    private void RegisterEvents()
    {
        _messengerService.Register<CallMessage>(this, HandleCallMessage);
        _messengerService.Register<EndOfCallNotesMessage>(this, HandleEndOfCallNotesMessage);
    }

    private async void HandleCallMessage(object o, CallMessage callMessage)
    {
        // On Connected only the server call id is stored; the dialog decision waits for
        // Disconnected.
        if (callMessage.Type == CallMessageType.StateChanged && callMessage.State == CallState.Connected)
        {
            activeCallServerCallId = await _callService.GetServerCallIdAsync();
        }
        else if (callMessage.Type == CallMessageType.StateChanged && callMessage.State == CallState.Disconnected)
        {
            EndOfCallNotesEnabled =
                _appConfigurationService.EffectiveSettings?.EndOfCallNotesEnabled?.EffectiveValue ?? false;
            // Summarization needs transcription and summarization both enabled in settings, the
            // CallTranscription feature enabled, and a call that is not a Teams meeting.
            CallSummarizationEnabled =
                (_appConfigurationService.EffectiveSettings?.TranscriptionEnabled?.EffectiveValue ?? false) &&
                (_appConfigurationService.EffectiveSettings?.SummarizationEnabled?.EffectiveValue ?? false) &&
                await _appConfigurationService.IsEnabledAsync("CallTranscription") &&
                !_callService.IsTeamsMeeting;
            if (EndOfCallNotesEnabled || CallSummarizationEnabled)
            {
                var knowledgeCollectionContext = _callService.ActiveCallInfo.Context as KnowledgeCollectionContext;
                // Requires a collection context, a known user who is not a guest (a null User
                // makes the comparison false), and a server call id captured at connect.
                if (!string.IsNullOrEmpty(knowledgeCollectionContext?.CollectionId) &&
                    _authService.User?.IsGuest == false && !string.IsNullOrEmpty(activeCallServerCallId))
                {
                    await InitializeEndOfCallNotesInternalAsync(knowledgeCollectionContext.CollectionId);
                }
            }
        }
    }

    private async void HandleEndOfCallNotesMessage(object o, EndOfCallNotesMessage message)
    {
        if (message.Type == EndOfCallNotesMessageType.ShowOnlyEndOfCallNotes)
        {
            // The id in the message overrides the captured one, so notes for a call other than the
            // active one can be opened.
            await InitializeEndOfCallNotesInternalAsync(message.CollectionId, message.ServerCallId);
            // Set only after initialization has finished awaiting.
            ShowOnlyEndOfCallNotes = true;
        }
    }

    private async Task InitializeEndOfCallNotesInternalAsync(string collectionId, string? serverCallId = null)
    {
        EndOfCallNotesEnabled =
            _appConfigurationService.EffectiveSettings?.EndOfCallNotesEnabled?.EffectiveValue ?? false;
        SetCollectionDetails(collectionId, serverCallId);
        // The dialog still opens when only summarization is enabled, but the fetching flag and the
        // notes fetch apply only when notes are enabled.
        FetchingCurrentNotes = EndOfCallNotesEnabled;
        ShowEndOfCallDialog = true;
        if (EndOfCallNotesEnabled)
        {
            await SetEndOfCallNotesAsync();
        }
    }

    private void HandleEndOfCallNotesResult(EndOfCallNotesResult? endOfCallNotesResult, bool requestedAccess)
    {
        if (endOfCallNotesResult != null)
        {
            // Mapped even for a failed result, so a refused lock request clears HasLock and shows
            // whatever notes the server returned.
            CurrentEndOfCallNotes = _mapper.Map<EndOfCallNotesResultDM>(endOfCallNotesResult);
            RequestedAccess = requestedAccess;
        }
    }

    private void OnHasLockTimerElapsedEvent(object? source, System.Timers.ElapsedEventArgs e)
    {
        // For example, with the lock granted at 10:00 and no edits, the first tick after 10:05
        // releases it.
        if (e.SignalTime > lockHoldExpiryTime)
        {
            // Elapsed runs on a thread-pool thread with a void handler, so the release is started
            // as a detached task and not awaited.
            _ = Task.Run(GiveupLockAsync);
        }
    }

    private void OnDoesNotHaveLockTimerElapsedEvent(object? source, System.Timers.ElapsedEventArgs e)
    {
        // Each retry kills this timer and creates a new one, so the retry repeats until HasLock
        // becomes true.
        _ = Task.Run(RequestEndOfCallNotesLockAsync);
    }

    private void StartTimer(bool hasLock)
    {
        // Timer is null after KillTimer, so this does nothing then, but the expiry below is still
        // set when hasLock is true.
        timer?.Start();
        if (hasLock)
        {
            lockHoldExpiryTime = DateTime.Now.AddMinutes(MaxLockHoldMinutes);
        }
    }

    private async Task GiveupLockAsync()
    {
        KillTimer();
        await ExpireEndOfCallNotesLockAsync();
    }

    private void KillTimer()
    {
        timer?.Stop();
        timer?.Dispose();
        timer = null;
        // Resets the expiry so a later has-lock timer cannot act on a stale deadline.
        lockHoldExpiryTime = DateTime.MaxValue;
    }

    partial void OnCurrentEndOfCallNotesChanged(EndOfCallNotesResultDM? value)
    {
        // A successful result is the only thing that means the lock is held; a null result means
        // no lock and empty notes.
        HasLock = CurrentEndOfCallNotes?.Success ?? false;
        Notes = CurrentEndOfCallNotes?.EndOfCallNotes ?? string.Empty;
    }

    partial void OnNotesChanged(string value)
    {
        // Every edit restarts the timer and moves the expiry five minutes past the edit, so the
        // lock is kept for as long as the user keeps typing.
        timer?.Stop();
        StartTimer(true);
    }
}
