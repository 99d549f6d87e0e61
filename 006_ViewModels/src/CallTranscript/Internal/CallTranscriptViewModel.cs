/*
 * Holds transcript and summary state for one call, keyed by ServerCallId and
 * KnowledgeCollectionId. Its commands fetch summary status, transcript status and the captions
 * from the transcript service, and one sends an edited summary. Changing either ID resets the
 * loaded state. Each fetch snapshots the IDs before awaiting and drops its result if the call ID
 * changed or the request was cancelled meanwhile. Summary updates and failures arrive separately
 * through the messenger, filtered by call ID, and raise user notifications.
 */
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.CallTranscript;
using Selrodex.UnifiedClient.Services.Models.Contacts;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.CallTranscript;
using Microsoft.Extensions.Logging;
using CallTranscriptSummary = Selrodex.UnifiedClient.Services.Models.CallTranscript.CallTranscriptSummary;
using CallTranscriptModel = Selrodex.UnifiedClient.ViewModels.Models.CallTranscript.CallTranscript;
using CallTranscriptCaption = Selrodex.UnifiedClient.ViewModels.Models.CallTranscript.CallTranscriptCaption;
using CallTranscriptStatus = Selrodex.UnifiedClient.ViewModels.Models.CallTranscript.CallTranscriptStatus;

namespace Selrodex.UnifiedClient.ViewModels.CallTranscript.Internal;

// ReSharper disable once InconsistentNaming
public partial class CallTranscriptViewModel : ViewModelBase<CallTranscriptNotificationCodeDM>, ICallTranscriptViewModel
{
    /// <summary>
    /// Set true only by LoadTranscriptAsync after a successful load, and back to false on any ID
    /// change.
    /// </summary>
    [ObservableProperty]
    private bool loaded;

    [ObservableProperty]
    private CallTranscriptSummaryStatus summaryAvailabilityStatus = CallTranscriptSummaryStatus.Unknown;

    [ObservableProperty]
    private bool canEditSummary;

    [ObservableProperty]
    private CallTranscriptModel transcript;

    [ObservableProperty]
    private CallTranscriptStatus transcriptAvailabilityStatus = CallTranscriptStatus.Unknown;

    private readonly ICallTranscriptService _callTranscriptService;
    private readonly IContactsServiceSingleton _contactsService;
    private readonly IAuthService _authService;
    private readonly IChatService _chatService;
    private readonly IMessengerService _messengerService;
    private readonly IMapper _mapper;
    private readonly ILogger _logger;

    /// <summary>
    /// Both IDs start empty, and each fetch treats an empty or whitespace ID as missing and stops.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private string knowledgeCollectionId = string.Empty;

    [ObservableProperty]
    [NotNull]
    private string serverCallId = string.Empty;

    [ObservableProperty]
    [NotNull]
    private List<string> summary = new List<string>();

    /// <summary>
    /// Compared against the chat service's ACS user ID to decide summary edit rights;
    /// ResetProperties does not clear it.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private List<string> participantUserIds = new List<string>();

    public CallTranscriptViewModel(ICallTranscriptService callTranscriptService,
        IContactsServiceSingleton contactsService,
        IAuthService authService,
        IChatService chatService,
        IMessengerService messengerService,
        IMapper mapper,
        ILogger<CallTranscriptViewModel> logger)
    {
        _callTranscriptService = callTranscriptService;
        _contactsService = contactsService;
        _authService = authService;
        _chatService = chatService;
        _messengerService = messengerService;
        _mapper = mapper;
        _logger = logger;

        // Starts with an empty caption list rather than null, matching what ResetProperties
        // installs.
        Transcript = new CallTranscriptModel {Captions = new List<CallTranscriptCaption>()};

        // This message is sent when the call transcription summary has been updated or failed to update.
        _messengerService.Register<CallTranscriptServiceMessage>(this, HandleCallTranscriptServiceMessage);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||: a tenant administrator may always edit, and anyone else
    /// needs a non-empty ACS ID found in the participants, e.g. participants ["a","b"] with
    /// AcsUserId "b" gives true.
    /// </summary>
    private bool CanEditTranscriptSummary => _authService.User?.IsTenantAdministrator == true ||
                                             !string.IsNullOrEmpty(_chatService.AcsUserId) &&
                                             ParticipantUserIds.Contains(_chatService.AcsUserId);

    /// <summary>
    /// The CommunityToolkit generator exposes this as GetSummaryStatusCommand plus a cancel command
    /// that signals this token.
    /// </summary>
    [RelayCommand(IncludeCancelCommand = true)]
    public async Task GetSummaryStatusAsync(CancellationToken cancellationToken)
    {
        // IDs are copied before awaiting so the request uses one pair, and the local call ID is
        // compared afterwards to spot a switch to another call; missing IDs mark the summary
        // NotAvailable instead of leaving Unknown.
        var serverCallId = ServerCallId;
        var knowledgeCollectionId = KnowledgeCollectionId;
        if (string.IsNullOrWhiteSpace(serverCallId) || string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            SummaryAvailabilityStatus = CallTranscriptSummaryStatus.NotAvailable;
            _logger.LogError("Invalid Ids in GetSummaryStatusAsync");
            return;
        }

        var summary = await _callTranscriptService.GetTranscriptSummaryAsync(knowledgeCollectionId, serverCallId, cancellationToken);

        // A result for a cancelled request or a different call is dropped without touching any
        // property.
        if (cancellationToken.IsCancellationRequested || serverCallId != ServerCallId)
        {
            // Do not process invalid request
            return;
        }

        // A null summary means none exists, so editing is disallowed; a new empty list is assigned
        // so the generated setter sees a new value and raises change notification.
        if (summary is null)
        {
            SummaryAvailabilityStatus = CallTranscriptSummaryStatus.NotAvailable;
            Summary = new List<string>();
            CanEditSummary = false;
        }
        else
        {
            SummaryAvailabilityStatus = CallTranscriptSummaryStatus.Available;
            // Copies the service's lines into a new list and evaluates edit rights now, against
            // the current participants and user.
            Summary = new List<string>(summary.Value.Summary);
            CanEditSummary = CanEditTranscriptSummary;
        }
    }

    [RelayCommand(IncludeCancelCommand = true)]
    public async Task UpdateSummaryAsync(string updatedSummary, CancellationToken cancellationToken)
    {
        // IsBusy blocks overlapping updates: a second call while one is in flight returns at once
        // without sending.
        if (IsBusy)
        {
            return;
        }

        try
        {
            IsBusy = true;
            // This method never touches Summary; new text reaches the view only through the
            // SummaryUpdated message handled below.
            await _callTranscriptService.UpdateTranscriptSummaryAsync(KnowledgeCollectionId, ServerCallId, updatedSummary, cancellationToken);
        }
        catch (Exception ex)
        {
            // Any exception is logged and swallowed so the command does not fault, and finally
            // clears IsBusy even then.
            _logger.LogError(ex, "Error occured when trying to update call transcription summary: {Message}", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(IncludeCancelCommand = true)]
    public async Task GetTranscriptStatusAsync(CancellationToken cancellationToken)
    {
        var serverCallId = ServerCallId;
        var knowledgeCollectionId = KnowledgeCollectionId;
        if (string.IsNullOrWhiteSpace(serverCallId) || string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            TranscriptAvailabilityStatus = CallTranscriptStatus.NotAvailable;
            _logger.LogError("Invalid Ids in GetTranscriptStatusAsync");
            return;
        }

        var transcriptStatus = await _callTranscriptService.GetTranscriptStatusAsync(knowledgeCollectionId, serverCallId, cancellationToken);

        if (cancellationToken.IsCancellationRequested || serverCallId != ServerCallId)
        {
            // Do not process invalid request
            return;
        }

        // Only the Exists flag is read, so once known the status is either Available or
        // NotAvailable.
        TranscriptAvailabilityStatus = transcriptStatus.Exists ? CallTranscriptStatus.Available : CallTranscriptStatus.NotAvailable;
    }

    [RelayCommand(IncludeCancelCommand = true)]
    public async Task LoadTranscriptAsync(CancellationToken cancellationToken)
    {
        var serverCallId = ServerCallId;
        var knowledgeCollectionId = KnowledgeCollectionId;
        // Unlike the status commands, missing IDs here only log and leave Loaded and Transcript as
        // they are.
        if (string.IsNullOrWhiteSpace(serverCallId) || string.IsNullOrWhiteSpace(knowledgeCollectionId))
        {
            _logger.LogError("Invalid Ids in LoadTranscriptAsync");
            return;
        }

        // Captions are built in a local list and assigned in one step after all checks pass, so a
        // null or cancelled load leaves the previous Transcript and Loaded untouched.
        var transcript = await _callTranscriptService.GetTranscriptAsync(knowledgeCollectionId, serverCallId, cancellationToken);
        if (transcript is not null)
        {
            var captions = new List<CallTranscriptCaption>();
            foreach (var caption in transcript.Value.Captions)
            {
                // Cancellation is checked per caption so a long transcript stops early; the
                // call-ID check waits until after the loop.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Do not continue processing invalid request
                    return;
                }

                // A speaker not found in contacts gets a null contact, and the caption keeps its
                // own display name, e.g. an unknown SpeakerId yields
                // CallTranscriptCaption(timestamp, name, text, null).
                var contact = _contactsService.Instance.FindContactById(caption.SpeakerId);
                var contactDM = contact is not null ? _mapper.Map<Contact, ContactDM>(contact) : null;
                var item = new CallTranscriptCaption(caption.Timestamp, caption.DisplayName, caption.Text, contactDM);
                captions.Add(item);
            }

            if (cancellationToken.IsCancellationRequested || serverCallId != ServerCallId)
            {
                // Do not process invalid request
                return;
            }

            // Loaded turns true only here, after the transcript has been replaced.
            Transcript = new CallTranscriptModel(captions);
            Loaded = true;
        }
    }

    private void HandleCallTranscriptServiceMessage(object o, CallTranscriptServiceMessage message)
    {
        // Messages are ignored unless both call IDs are non-empty and equal, so a view model with
        // no call set never reacts.
        if (string.IsNullOrEmpty(ServerCallId) || string.IsNullOrEmpty(message.ServerCallId) || ServerCallId != message.ServerCallId)
        {
            return;
        }

        // A failure only notifies; Summary and its status stay as they were.
        if (message.Type == CallTranscriptServiceMessageType.UpdateSummaryFailed)
        {
            // Handle summary update error
            NotificationHelper.Raise(NotificationSeverity.Info, CallTranscriptNotificationCodeDM.UpdateSummaryFailed, null, null);
        }
        else if (message.Type == CallTranscriptServiceMessageType.SummaryUpdated)
        {
            // Handle summary updated
            if (message.CallTranscriptSummary is not null)
            {
                SummaryAvailabilityStatus = CallTranscriptSummaryStatus.Available;
                // Unlike GetSummaryStatusAsync, the message's list is assigned directly rather
                // than copied, and editing is enabled here without CanEditTranscriptSummary.
                Summary = message.CallTranscriptSummary!.Value.Summary;
                CanEditSummary = true;
                NotificationHelper.Raise(NotificationSeverity.Info, CallTranscriptNotificationCodeDM.SummaryUpdated, null, null);
            }
        }
    }

    /// <summary>
    /// Returns every observable field except the two IDs and ParticipantUserIds to its
    /// constructor-time default, with fresh empty collections.
    /// </summary>
    private void ResetProperties()
    {
        TranscriptAvailabilityStatus = CallTranscriptStatus.Unknown;
        Loaded = false;
        Transcript = new CallTranscriptModel {Captions = new List<CallTranscriptCaption>()};
        SummaryAvailabilityStatus = CallTranscriptSummaryStatus.Unknown;
        Summary = new List<string>();
        CanEditSummary = false;
    }

    /// <summary>
    /// The generated setter calls this hook only when the value actually differs, so setting the
    /// same ID again keeps loaded data.
    /// </summary>
    partial void OnKnowledgeCollectionIdChanged(string value)
    {
        ResetProperties();
    }

    /// <summary>
    /// Same reset for a new call; with the ID snapshot in each fetch, this keeps a late response
    /// for the previous call from overwriting the cleared state.
    /// </summary>
    partial void OnServerCallIdChanged(string value)
    {
        ResetProperties();
    }
}
