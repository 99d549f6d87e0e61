/*
 * Wraps a JavaScript call agent behind the .NET ICallAgent interface, tracking the calls and
 * incoming calls it produces and raising an event whenever either list changes.
 * CreateCallAgentAsync builds an instance and runs InitializeAsync, which registers OnIncomingCall
 * as a JS callback and reads the display name and user id. The start and join methods throw until
 * that has set the initialized flag. One semaphore serializes initialization, creation of JS call
 * objects and incoming-call handling, while the .NET Call wrapper is built and added after the
 * lock is released. Disposal unhooks the callback, rejects pending incoming calls, hangs up active
 * calls, then releases the JS objects and the token credential.
 */
using CommunityToolkit.Diagnostics;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal;
internal class CallAgent : ICallAgent
{
	/// <summary>
	/// Active calls; a call leaves this list when it raises DisposeStarted, through
	/// CallDisposeStarted and RemoveCall.
	/// </summary>
	private readonly List<ICall> _calls = new();
	/// <summary>
	/// Pending incoming calls; entries are added by OnIncomingCall and removed only through
	/// RemoveIncomingCall.
	/// </summary>
	private readonly List<IIncomingCall> _incomingCalls = new();
	private readonly ILogger _logger;
	private readonly AcsModule _acsModule;
	private readonly CallClient _callClient;
	private readonly CommunicationTokenCredentialInternal _communicationTokenCredential;
	private readonly IJSObjectReference _jsCallAgent;
	private readonly IJSObjectReference _jsTokenCredential;
	private readonly DotNetObjectReference<CallAgent> _thisDotNetRef;
	/// <summary>
	/// Single-slot semaphore, so only one guarded section runs at a time; it is not reentrant, so a
	/// guarded section must not call another guarded method.
	/// </summary>
	private readonly SemaphoreSlim _objLock = new(1, 1);
	/// <summary>
	/// Stays null if InitializeAsync fails before the callback is registered, in which case
	/// disposal skips removing it.
	/// </summary>
	private IJSObjectReference? _jsIncomingCallCallback;
	private bool _disposed;
	/// <summary>
	/// Set only after every InitializeAsync step succeeds; the start and join methods check it.
	/// </summary>
	private bool _initialized;
	private CallAgent(AcsModule acsModule, CallClient callClient, IJSObjectReference jsCallAgent, string tenantId, IJSObjectReference jsTokenCredential, CommunicationTokenCredentialInternal communicationTokenCredential, CallAgentOptions? callAgentOptions = null)
	{
		// The ! only silences the compiler; the static factory must already be set when a
		// CallAgent is constructed.
		_logger = Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<CallAgent>(Static.Logging.LoggerFactory!);
		_acsModule = acsModule;
		_callClient = callClient;
		_jsCallAgent = jsCallAgent;
		TenantId = tenantId;
		_jsTokenCredential = jsTokenCredential;
		_communicationTokenCredential = communicationTokenCredential;
		// Handed to JS so the JS side can invoke OnIncomingCall on this instance.
		_thisDotNetRef = DotNetObjectReference.Create(this);

		// With no options, recording starts disabled with no client, and caption translation
		// starts disabled with no HttpClient.
		CallRecordingOptions = callAgentOptions?.CallRecordingOptions
			?? new CallRecordingOptions(default, default);

		CaptionTranslationOptions = callAgentOptions?.CaptionTranslationOptions
			?? new CaptionTranslationOptions(default, default);

		CustomClosedCaptionsOptions = callAgentOptions?.CustomClosedCaptionsOptions
			?? new CustomClosedCaptionsOptions(default, "", "", default);

		ParticipantControlOptions = callAgentOptions?.ParticipantControlOptions
			?? new ParticipantControlOptions();
	}

	public ICallClient CallClient => _callClient;
	/// <summary>
	/// AsReadOnly gives a view over the live list rather than a copy, so it reflects later adds and
	/// removes.
	/// </summary>
	public IReadOnlyCollection<ICall> Calls => _calls.AsReadOnly();
	public CallRecordingOptions CallRecordingOptions { get; private set; }
	public CaptionTranslationOptions CaptionTranslationOptions { get; private set; }
	public CustomClosedCaptionsOptions CustomClosedCaptionsOptions { get; private set; }
	public string DisplayName { get; private set; } = "";
	public ParticipantControlOptions ParticipantControlOptions { get; private set; }
	public IReadOnlyCollection<IIncomingCall> IncomingCalls => _incomingCalls.AsReadOnly();
	public string TenantId { get; set; }
	/// <summary>
	/// Stays at Unknown kind with an empty id if the JS lookup in InitializeUserIdAsync fails or
	/// returns a blank value.
	/// </summary>
	public CommunicationIdentifier UserId { get; private set; } = new CommunicationIdentifier(CommunicationIdentifierKind.Unknown, string.Empty);

	public event EventHandler? CallsCollectionChanged;
	public event EventHandler? IncomingCallsCollectionChanged;
	public event EventHandler<IncomingCallEventArgs>? IncomingCall;
	public event EventHandler? DisposeStarted;

	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore().ConfigureAwait(false);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Raises DisposeStarted and detaches from the CallClient before any JS teardown, so listeners
	/// and the client see the agent going away first.
	/// </summary>
	protected virtual async ValueTask DisposeAsyncCore()
	{
		if (_disposed)
		{
			return;
		}
		DisposeStarted?.Invoke(this, EventArgs.Empty);

		_callClient.RemoveCallAgent(this);

		// The callback is removed from the JS agent before its reference is disposed, so JS stops
		// invoking it.
		if (_jsIncomingCallCallback is not null)
		{
			await _acsModule.RemoveCallbackAsync(_jsCallAgent, "incomingCall", _jsIncomingCallCallback).ConfigureAwait(false);
			await _jsIncomingCallCallback.DisposeAsync().ConfigureAwait(false);
		}

		// Reject each incoming call
		// The first call from the underlying collection into the list is for thread safety in case RejectAsync cause collection modification.
		foreach (var incomingCall in new List<IIncomingCall>(_incomingCalls))
		{
			await incomingCall.RejectAsync().ConfigureAwait(false);
		}

		// Hang up each call
		// The first call from the underlying collection into the list is for thread safety in case HangUpAsync cause collection modification.
		foreach (var call in new List<ICall>(_calls))
		{
			await call.HangUpAsync().ConfigureAwait(false);
		}

		// The JS agent's own dispose runs before the reference to it is released, because that
		// reference is needed to make the call.
		await _jsCallAgent.InvokeVoidAsync("dispose").ConfigureAwait(false);
		await _jsCallAgent.DisposeAsync().ConfigureAwait(false);

		await _jsTokenCredential.DisposeAsync().ConfigureAwait(false);
		_communicationTokenCredential.Dispose();

		// Set only after every step; if any await above throws, the flag stays false.
		_disposed = true;
	}

	/// <summary>
	/// Returns only a fully initialized agent; an exception from InitializeAsync propagates and the
	/// instance is not returned.
	/// </summary>
	public static async Task<ICallAgent> CreateCallAgentAsync(AcsModule acsModule, CallClient callClient, IJSObjectReference jsCallAgent, string tenantId, IJSObjectReference jsTokenCredential, CommunicationTokenCredentialInternal communicationTokenCredentialInternal, CallAgentOptions? callAgentOptions = null)
	{
		var callAgent = new CallAgent(acsModule, callClient, jsCallAgent, tenantId, jsTokenCredential, communicationTokenCredentialInternal, callAgentOptions);
		await callAgent.InitializeAsync();
		return callAgent;
	}

	private async Task InitializeAsync()
	{
		try
		{
			await _objLock.WaitAsync();

			// The returned reference is kept so that disposal can unregister the callback.
			_jsIncomingCallCallback =
				await _acsModule.AddCallbackAsync<CallAgent>(_jsCallAgent, "incomingCall", _thisDotNetRef, nameof(OnIncomingCall), disposeEventArgs: true);
			DisplayName = await _acsModule.GetPropertyAsync<string>(_jsCallAgent, "displayName");
			// JS errors are caught and logged inside, so a failed user id lookup does not stop
			// initialization.
			await InitializeUserIdAsync();
			_initialized = true;
		}
		finally
		{
			_objLock.Release();
		}
	}

	public async Task<ICall?> StartCallAsync(CommunicationIdentifier userId, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null)
	{
		// Wraps the single identifier in a one-element array and reuses the multi-target overload.
		return await StartCallAsync(new[] { userId }, videoDeviceInfo, muted, videoConstraints);
	}

	public async Task<ICall?> StartCallAsync(CommunicationIdentifier[] userIds, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null)
	{
		// Guards throw before the lock is taken: at least one target, each with a known kind and a
		// non-blank id.
		Guard.IsGreaterThan(userIds.Length, 0);
		foreach (var userId in userIds)
		{
			Guard.IsTrue(userId.Kind != CommunicationIdentifierKind.Unknown);
			Guard.IsNotWhiteSpace(userId.Id);
		}

		IJSObjectReference? jsCall = null;
		try
		{
			await _objLock.WaitAsync();

			if (_disposed)
			{
				throw DisposedException();
			}

			if (!_initialized)
			{
				throw NotInitializedException();
			}

			// Each identifier is converted to its interop form for the JS "startCall" invocation.
			object[] id = userIds.Select(x => new CommunicationIdentifierInternal(x).JSInteropArgument).ToArray();
			jsCall = await Call.CreateCallJSObjectReferenceAsync(
				"startCall",
				_jsCallAgent,
				_callClient.DeviceManager,
				id,
				videoDeviceInfo,
				muted,
				videoConstraints);
		}
		finally
		{
			_objLock.Release();
		}

		// The wrapper is created outside the lock; a null JS reference makes the method return
		// null without tracking anything.
		if (jsCall is not null)
		{
			var call = await Call.CreateCallAsync(_acsModule, this, _callClient.DeviceManager, jsCall);
			// Subscribing lets the call remove itself from _calls when it starts disposing.
			call.DisposeStarted += CallDisposeStarted;
			AddCall(call);
			return call;
		}

		return null;
	}

	/// <summary>
	/// Same flow as StartCallAsync, but passes JS "join" an object whose meetingLink property
	/// carries the link.
	/// </summary>
	public async Task<ICall?> JoinTeamsMeetingAsync(string teamsMeetingLink, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null)
	{
		Guard.IsNotWhiteSpace(teamsMeetingLink);

		IJSObjectReference? jsCall;
		try
		{
			await _objLock.WaitAsync();

			if (_disposed)
			{
				throw DisposedException();
			}

			if (!_initialized)
			{
				throw NotInitializedException();
			}

			jsCall = await Call.CreateCallJSObjectReferenceAsync(
				"join",
				_jsCallAgent,
				_callClient.DeviceManager,
				new
				{
					meetingLink = teamsMeetingLink
				},
				videoDeviceInfo,
				muted,
				videoConstraints);
		}
		finally
		{
			_objLock.Release();
		}

		if (jsCall is not null)
		{
			var call = await Call.CreateCallAsync(_acsModule, this, _callClient.DeviceManager, jsCall);
			call.DisposeStarted += CallDisposeStarted;
			AddCall(call);
			return call;
		}

		return null;
	}

	/// <summary>
	/// Same flow as the Teams meeting join, with an object holding a roomId property.
	/// </summary>
	public async Task<ICall?> JoinRoomAsync(string roomId, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null)
	{
		Guard.IsNotWhiteSpace(roomId);

		IJSObjectReference? jsCall;
		try
		{
			await _objLock.WaitAsync();

			if (_disposed)
			{
				throw DisposedException();
			}

			if (!_initialized)
			{
				throw NotInitializedException();
			}

			jsCall = await Call.CreateCallJSObjectReferenceAsync(
				"join",
				_jsCallAgent,
				_callClient.DeviceManager,
				new
				{
					roomId
				},
				videoDeviceInfo,
				muted,
				videoConstraints);
		}
		finally
		{
			_objLock.Release();
		}

		if (jsCall is not null)
		{
			var call = await Call.CreateCallAsync(_acsModule, this, _callClient.DeviceManager, jsCall);
			call.DisposeStarted += CallDisposeStarted;
			AddCall(call);
			return call;
		}

		return null;
	}

	/// <summary>
	/// Takes no lock and does not check disposal; JS failures are logged rather than thrown to the
	/// caller.
	/// </summary>
	public async Task HandlePushNotificationAsync(string incomingCallContext)
	{
		try
		{
			await _jsCallAgent.InvokeVoidAsync(
			"handlePushNotification",
			new Dictionary<string, string>
			{
				{ "incomingCallContext", incomingCallContext }
			});
		}
		catch (JSException ex)
		{
			// A failure whose message contains the missed-call text is logged at information level
			// only; every other JS error is logged as an error.
			if (ex.Message.Contains(
					"Microsoft.JSInterop.JSException: Missed call",
					StringComparison.InvariantCultureIgnoreCase
				))
			{
				_logger.LogInformation("Unable to handle push notification: Missed call");
				return;
			}

			_logger.LogError(exception: ex, "Unable to handle push notification: {Message}", ex.Message);
		}
	}

	/// <summary>
	/// Same join flow, with the group id wrapped in a JoinGroupCallInfo record.
	/// </summary>
	public async Task<ICall?> JoinGroupCallAsync(string groupId, VideoDeviceInfo? videoDeviceInfo = null, bool muted = false, VideoConstraints? videoConstraints = null)
	{
		Guard.IsNotWhiteSpace(groupId);

		IJSObjectReference? jsCall = null;
		try
		{
			await _objLock.WaitAsync();

			if (_disposed)
			{
				throw DisposedException();
			}

			if (!_initialized)
			{
				throw NotInitializedException();
			}

			jsCall = await Call.CreateCallJSObjectReferenceAsync(
				"join",
				_jsCallAgent,
				_callClient.DeviceManager,
				new JoinGroupCallInfo(groupId),
				videoDeviceInfo,
				muted,
				videoConstraints);
		}
		finally
		{
			_objLock.Release();
		}

		if (jsCall is not null)
		{
			var call = await Call.CreateCallAsync(_acsModule, this, _callClient.DeviceManager, jsCall);
			call.DisposeStarted += CallDisposeStarted;
			AddCall(call);
			return call;
		}

		return null;
	}

	/// <summary>
	/// No-op when the value is unchanged. Enabling requires a CallRecordingClient instance,
	/// otherwise it logs and leaves recording off. Disabling is always allowed and keeps the
	/// existing client. Example: defaults with a null client and enabled=true log an error and stay
	/// disabled.
	/// </summary>
	public void SetCallRecordingEnabled(bool enabled)
	{
		if (enabled == CallRecordingOptions.Enabled)
		{
			return;
		}

		if (enabled && CallRecordingOptions.CallRecordingClient is not CallRecordingClient callRecordingClient)
		{
			_logger.LogError("Call Recording has been enabled but an instance of CallRecordingClient has not been provided.");
			return;
		}

		// The options object is replaced rather than mutated.
		CallRecordingOptions = new CallRecordingOptions(CallRecordingOptions.CallRecordingClient, enabled);
	}

	/// <summary>
	/// Same rules as recording: unchanged is a no-op, enabling needs an HttpClient, and disabling
	/// keeps the existing client.
	/// </summary>
	public void SetClosedCaptionsTranslationEnabled(bool enabled)
	{
		if (enabled == CaptionTranslationOptions.Enabled)
		{
			return;
		}

		if (enabled && CaptionTranslationOptions.HttpClient is null)
		{
			_logger.LogError("Caption Translation has been enabled but an instance of HttpClient has not been provided.");
			return;
		}

		CaptionTranslationOptions = new CaptionTranslationOptions(enabled, CaptionTranslationOptions.HttpClient);
	}

	/// <summary>
	/// Replaces the options as given, without validation.
	/// </summary>
	public void SetParticipantControlOptions(ParticipantControlOptions options)
	{
		ParticipantControlOptions = options;
	}

	#region Underlying property of ICallAgent

	public async Task ShutdownAsync()
	{
		await DisposeAsync();
	}

	#endregion Underlying property of ICallAgent

	/// <summary>
	/// Called from JS for each incoming call. Under the lock it reads the event args' incomingCall
	/// property, wraps it and records it; once disposed it returns without doing anything.
	/// </summary>
	[JSInvokable]
	public async Task OnIncomingCall(IJSObjectReference jsIncomingCallEventArgs)
	{
		IncomingCall? incomingCall = null;
		try
		{
			await _objLock.WaitAsync();

			if (_disposed)
			{
				return;
			}

			var jsIncomingCall = await _acsModule.GetPropertyAsync<IJSObjectReference>(jsIncomingCallEventArgs, "incomingCall");
			incomingCall = await Internal.IncomingCall.CreateIncomingCallAsync(_acsModule, this, _callClient, jsIncomingCall);
			AddIncomingCall(incomingCall);
		}
		finally
		{
			_objLock.Release();
		}

		// The event is raised after the lock is released, so handlers can call methods that take
		// the lock.
		if (incomingCall is not null)
		{
			this.IncomingCall?.Invoke(this, new IncomingCallEventArgs(incomingCall));
		}
	}

	#region Internal Methods

	/// <summary>
	/// Not guarded by the lock; raises CallsCollectionChanged on every add.
	/// </summary>
	internal void AddCall(Call call)
	{
		_calls.Add(call);
		CallsCollectionChanged?.Invoke(this, EventArgs.Empty);
	}

	// Made internal instead of public so consumers cannot remove the incoming call.
	internal void RemoveIncomingCall(IncomingCall incomingCall)
	{
		// The event fires only when something was removed, so a second removal of the same call
		// raises nothing.
		if (_incomingCalls.Remove(incomingCall))
		{
			IncomingCallsCollectionChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Senders that are not Call instances are ignored.
	/// </summary>
	internal void CallDisposeStarted(object? sender, EventArgs e)
	{
		if (sender is Call call)
		{
			RemoveCall(call);
		}
	}

	private void RemoveCall(Call call)
	{
		var wasRemoved = _calls.Remove(call);
		// Unsubscribes even when the call was not in the list, so the handler never stays
		// attached.
		call.DisposeStarted -= CallDisposeStarted;
		if (wasRemoved)
		{
			CallsCollectionChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	#endregion Internal Methods

	#region Private Methods

	private void AddIncomingCall(IncomingCall incomingCall)
	{
		_incomingCalls.Add(incomingCall);
		IncomingCallsCollectionChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Asks JS for the user MRI; a null or blank result leaves UserId unchanged, and a non-blank
	/// value is parsed into an identifier.
	/// </summary>
	private async Task InitializeUserIdAsync()
	{
		try
		{
			string? userMri = await _jsCallAgent.InvokeAsync<string?>("getUserMri");
			if (!string.IsNullOrWhiteSpace(userMri))
			{
				UserId = CommunicationIdentifier.Parse(userMri);
			}
		}
		catch (JSException ex)
		{
			_logger.LogError(exception: ex, "Exception in InitializeUserIdAsync");
		}
	}

	private static InvalidOperationException DisposedException()
	{
		return new InvalidOperationException($"{nameof(CallAgent)} has been disposed.");
	}

	private static InvalidOperationException NotInitializedException()
	{
		return new InvalidOperationException($"{nameof(CallAgent)} has not been initialized properly.");
	}

	#endregion Private Methods

	/// <summary>
	/// Join argument for group calls, carrying only the group id.
	/// </summary>
	internal record JoinGroupCallInfo
	(
		string GroupId
	);
}
