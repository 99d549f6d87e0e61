/*
 * Drives the call connecting and ringing screen by mirroring call-service state into observable
 * properties. The constructor subscribes a handler to each of six call-service properties. Each
 * handler re-reads the service's current values, then recomputes the derived flags IsConnecting
 * and IsIncoming. Ringing audio is started and stopped by un-awaited tasks that share one
 * semaphore. CallStarted is raised each time a handler finds an outgoing call Connecting or any
 * call Connected, so it can fire more than once per call.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.Extensions.Logging;
using System.Threading;
using AutoMapper;
using Microsoft.VisualStudio.Threading;
using Selrodex.UnifiedClient.PlatformInterfaces;
using RemoteParticipantState = Selrodex.UnifiedClient.Services.Models.Call.RemoteParticipantState;

namespace Selrodex.UnifiedClient.ViewModels.Call;

/// <summary>
/// Contract the call UI binds to: commands for accept, reject and hang up, caller and participant
/// details, state flags, and the CallStarted notification.
/// </summary>
public interface IConnectingViewModel
{
    IAsyncRelayCommand HangupCallCommand { get; }
    IAsyncRelayCommand<bool> AcceptCommand { get; }
    IAsyncRelayCommand RejectCommand { get; }
    bool IsConnecting { get; }
    string CallerName { get; }
    string CallerPhoto { get; }
    CallState CallState { get; }
    List<string> ConnectingParticipantNames { get; }
    ObservableCollection<string> ConnectingParticipantProfilePictures { get; }
    bool IsIncomingViaPushNotification { get; }
    bool IsIncoming { get; }
    bool IsTeamsMeeting { get; }
    string KnowledgeCollectionId { get; }
    event EventHandler CallStarted;
}
public partial class ConnectingViewModel : ObservableObject, IConnectingViewModel
{
    #region Private Variables

    private readonly ICallService _callService;
	private readonly IContactsServiceSingleton _contactsService;
	private readonly IAudioService _audioService;
	private readonly IMapper _mapper;
	private readonly ILogger _logger;
    /// <summary>
    /// Lets only one audio play or stop call run at a time, since ringing is toggled from several
    /// handlers without awaiting.
    /// </summary>
    private SemaphoreSlim _ringingLock = new(1, 1);
	/// <summary>
	/// Uses its own JoinableTaskContext, so the ringing tasks are started without joining any
	/// caller's context.
	/// </summary>
	private JoinableTaskFactory _joinableTaskFactory = new JoinableTaskFactory(new JoinableTaskContext());
	#endregion

	#region Computed Properties
	/// <summary>
	/// A CallState change re-queries HangupCallCommand, whose CanExecute reads CallState.
	/// </summary>
	[ObservableProperty, NotifyCanExecuteChangedFor(nameof(HangupCallCommand))]
	private CallState callState;
	[ObservableProperty]
	private string callerName = string.Empty;
	[ObservableProperty]
	private string callerPhoto = string.Empty;
	[ObservableProperty]
	private bool isConnecting;
    /// <summary>
    /// A plain List filled in place, so clearing or adding names raises no change notification,
    /// unlike the pictures collection below.
    /// </summary>
    [ObservableProperty]
	private List<string> connectingParticipantNames = [];
    [ObservableProperty]
	private ObservableCollection<string> connectingParticipantProfilePictures = [];
	[ObservableProperty]
	private bool isIncomingViaPushNotification;
	/// <summary>
	/// IsIncoming changes re-query Accept and Reject so the buttons refresh.
	/// </summary>
	[ObservableProperty, NotifyCanExecuteChangedFor(nameof(AcceptCommand)), NotifyCanExecuteChangedFor(nameof(RejectCommand))]
	private bool isIncoming;
	[ObservableProperty]
	private bool isTeamsMeeting;
	[ObservableProperty]
	private string knowledgeCollectionId = string.Empty;

	#endregion

	#region Event handlers

	public event EventHandler? CallStarted;

	#endregion

	public ConnectingViewModel(ICallService callService, ILogger<ConnectingViewModel> logger, IContactsServiceSingleton contactsService, IAudioService audioService,
        IMapper mapper)
	{
		_callService = callService;
        _logger = logger;
        _contactsService = contactsService;
        _audioService = audioService;
        _mapper = mapper;
		// Callbacks are registered by property name, and each handler reads the service afresh
		// instead of taking event data.
		_callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), HandleCallStateChanged);
		_callService.RegisterPropertyChangedCallback(nameof(ICallService.IsIncomingActive), HandleIsIncomingActiveChanged);
		_callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
		_callService.RegisterPropertyChangedCallback(nameof(ICallService.RemoteParticipantInfos), HandleRemoteParticipantInfosChanged);
		_callService.RegisterPropertyChangedCallback(nameof(ICallService.IncomingCallInfo), HandleIncomingCallInfoChanged);
		_callService.RegisterPropertyChangedCallback(nameof(ICallService.IsProcessingPushNotification), HandleIsProcessingPushNotification);
		// OneWayToSource pushes this view model's IsTeamsMeeting value into the service, not the
		// other way round.
		this.Bind(vm => vm.IsTeamsMeeting, _callService, s => s.IsTeamsMeeting, BindingMode.OneWayToSource);
	}

	[RelayCommand(CanExecute = nameof(CanHangupCall))]
    public Task HangupCallAsync()
    {
        // The hang-up task is not awaited, so the command finishes at once.
        _callService.HangupCallAsync();
        return Task.CompletedTask;
    }

    [RelayCommand(CanExecute = nameof(CanAccept))]
    public async Task AcceptAsync(bool withVideo) => await _callService.AcceptIncomingCallAsync(withVideo);
    [RelayCommand(CanExecute = nameof(CanReject))]
    public Task RejectAsync()
    {
        _callService.RejectIncomingCallAsync();
        return Task.CompletedTask;
	}

    #region Private methods
    
    private void StartRinging()
	{
		// RunAsync's result is discarded, so the caller returns before the audio call starts;
		// exceptions are logged inside.
		_joinableTaskFactory.RunAsync(async () =>
		{
			try
			{
				await _ringingLock.WaitAsync();
				await _audioService.PlayAudioAsync("_content/Selrodex.UnifiedClient.SharedUI/assets/Call-Receive.mp3", true);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error occured when trying to start ringing: {Message}", ex.Message);
			}
			finally
			{
				_ringingLock.Release();
			}
		});
	}

	private void StopRinging()
	{
		_joinableTaskFactory.RunAsync(async () =>
		{
			try
			{
				await _ringingLock.WaitAsync();
				await _audioService.StopAudioAsync();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error occured when trying to stop ringing: {Message}", ex.Message);
			}
			finally
			{
				_ringingLock.Release();
			}
		});
	}

    private void HandleCallStateChanged()
    {
        // AutoMapper converts the service's call-state value into this layer's CallState enum.
        CallState = _mapper.Map<CallState>(_callService.CallState);
		if(CallState == CallState.Ringing)
		{
            StartRinging();
        }
		else
		{
			StopRinging();
		}
        // Empty unless the active call's context is a KnowledgeCollectionContext.
        KnowledgeCollectionId = (_callService.ActiveCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
        CheckAndInvokeCallStarted();
		UpdateIsConnecting();
	}

	private void HandleIsIncomingActiveChanged()
	{
		// CallerName is updated only while an incoming call is pending, so it keeps the last
		// caller afterwards, whereas CallerPhoto is always re-read and may become null.
		if(_callService.IsIncomingActive)
		{
			CallerName = _callService.IncomingCallInfo.CallerName;
		}
		CallerPhoto = _contactsService.Instance.FindContactById(_callService.IncomingCallInfo.CallerId)?.ProfilePicture;
        KnowledgeCollectionId = (_callService.IncomingCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
        UpdateIsConnecting();
		UpdateIsIncoming();
	}

	private void HandleIncomingCallInfoChanged()
	{
        KnowledgeCollectionId = (_callService.IncomingCallInfo.Context as KnowledgeCollectionContext)?.CollectionId ?? string.Empty;
    }

	private void HandleIsProcessingPushNotification()
	{
		IsIncomingViaPushNotification = _callService.IsProcessingPushNotification;
	}

	private void HandleIsCallActiveChanged()
	{
		UpdateIsConnecting();
        UpdateIsIncoming();
	}

	private void HandleRemoteParticipantInfosChanged()
	{
		// Both collections are rebuilt from scratch and filled in step, so index i in each refers
		// to the same participant.
		ConnectingParticipantNames.Clear();
        ConnectingParticipantProfilePictures.Clear();
		foreach(var remote in _callService.RemoteParticipantInfos)
		{
			if(remote.State is RemoteParticipantState.Ringing or RemoteParticipantState.Connecting)
			{
				var contact = _contactsService.Instance.FindContactById(remote.UserId);
				// A participant with no matching contact shows the localized Unknown name and a
				// null picture.
				ConnectingParticipantNames.Add(contact?.Name ?? Resources.Strings.Unknown);
				ConnectingParticipantProfilePictures.Add(contact?.ProfilePicture);
			}
		}
		// IsConnecting depends on the rebuilt name list being non-empty for outgoing calls.
		UpdateIsConnecting();
	}

    private void UpdateIsIncoming()
	{
		// True for a pending incoming call, or for an active call that began as incoming.
		IsIncoming = _callService.IsIncomingActive || (_callService.IsCallActive && _callService.ActiveCallInfo.IsIncoming);
		// Incoming with state Disconnected covers a call offered before any state change, so it
		// rings; once the state moves to Connecting or Connected the ringing stops.
		if(IsIncoming && (CallState == CallState.Disconnected || CallState == CallState.Ringing))
		{
            StartRinging();
        }
		else
		{
			StopRinging();
		}
        CheckAndInvokeCallStarted();
	}

	private void UpdateIsConnecting()
	{
        // Example: an outgoing call in Connecting with one participant still Ringing gives true;
        // the same call once Connected gives false; a pending incoming call gives true in any
        // state.
        IsConnecting = _callService.IsIncomingActive ||
			(!_callService.ActiveCallInfo.IsIncoming && CallState != CallState.Connected && CallState != CallState.Disconnecting && CallState != CallState.Disconnected && ConnectingParticipantNames.Any());
	}

	private void CheckAndInvokeCallStarted()
	{
		// Outgoing calls count as started already at Connecting, incoming ones only at Connected.
		if((!IsIncoming && CallState == CallState.Connecting) || CallState == CallState.Connected)
		{
			CallStarted?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Hang up needs both a live state and an active call id.
	/// </summary>
	private bool CanHangupCall() => CallState != CallState.Disconnected && !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId);

	/// <summary>
	/// The withVideo argument is ignored, so audio and video accept share the same condition.
	/// </summary>
	private bool CanAccept(bool withVideo) => _callService.IsIncomingActive && !string.IsNullOrEmpty(_callService.IncomingCallInfo.CallId);
    private bool CanReject() => _callService.IsIncomingActive && !string.IsNullOrEmpty(_callService.IncomingCallInfo.CallId);

	#endregion
}
