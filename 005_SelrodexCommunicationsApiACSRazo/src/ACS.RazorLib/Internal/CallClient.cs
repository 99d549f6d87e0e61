/*
 * Wraps a JavaScript call client and holds at most one call agent at a time, along with the device
 * manager passed to it. CreateCallAgentAsync builds a token credential under a semaphore, asks JS
 * to create an agent and wraps it through CallAgent.CreateCallAgentAsync, raising CallAgentChanged
 * only after the lock is released. An agent clears itself from the client through RemoveCallAgent
 * while disposing. Disposing the client shuts down the agent, then the device manager and the JS
 * reference.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal;

internal class CallClient : ICallClient
{
	private readonly AzureCommunicationService _acsService;
	private readonly AcsModule _acsModule;
	private readonly IJSObjectReference _jsCallClient;
	private readonly SemaphoreSlim _objLock = new(1, 1);
	private bool _disposed;

	public CallClient(AzureCommunicationService acsService, AcsModule acsModule, IJSObjectReference jsCallClient, IDeviceManager deviceManager)
	{
		_acsService = acsService;
		_acsModule = acsModule;
		_jsCallClient = jsCallClient;
		DeviceManager = deviceManager;
	}

	public ICallAgent? CallAgent { get; private set; }
	public IDeviceManager DeviceManager { get; }

	public event EventHandler? CallAgentChanged;
	public event EventHandler? DisposeStarted;

	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore().ConfigureAwait(false);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Raises DisposeStarted and unregisters from the service first. CallAgentChanged is raised
	/// only after teardown, and only if an agent was present.
	/// </summary>
	protected virtual async ValueTask DisposeAsyncCore()
	{
		bool callAgentChanged = false;
		if (!_disposed)
		{
			DisposeStarted?.Invoke(this, EventArgs.Empty);

			_acsService.RemoveCallClient(this);

			if (CallAgent is not null)
			{
				// Shutting down the agent runs its disposal, which calls RemoveCallAgent on this
				// client.
				await CallAgent.ShutdownAsync().ConfigureAwait(false);
				CallAgent = null;
				callAgentChanged = true;
			}

			// Assumes the device manager passed to the constructor is the concrete DeviceManager;
			// any other IDeviceManager throws InvalidCastException here.
			await ((DeviceManager)DeviceManager).DisposeAsync().ConfigureAwait(false);
			await _jsCallClient.DisposeAsync().ConfigureAwait(false);
			_disposed = true;
		}

		if (callAgentChanged)
		{
			CallAgentChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Only displayName is checked for blank values; tenantId is passed through as given.
	/// </summary>
	public async Task<ICallAgent> CreateCallAgentAsync(string displayName, string tenantId, CommunicationTokenCredential communicationTokenCredential, CallAgentOptions? callAgentOptions = null)
	{
		Guard.IsNotWhiteSpace(displayName);

		ICallAgent? callAgent = null;
		try
		{
			await _objLock.WaitAsync();

			if (_disposed)
			{
				throw DisposedException();
			}

			// Only one agent is allowed; the current one must be disposed before another can be
			// created.
			if (CallAgent is not null)
			{
				throw SingleCallAgentException();
			}

			var communicationTokenCredentialInternal = new CommunicationTokenCredentialInternal(_acsModule, communicationTokenCredential);
			var jsTokenCredential = await communicationTokenCredentialInternal.CreateTokenCredentialAsync();

			var jsCallAgent = await _jsCallClient.InvokeAsync<IJSObjectReference>(
				"createCallAgent",
				jsTokenCredential,
				new { displayName });

			callAgent = await Internal.CallAgent.CreateCallAgentAsync(
				_acsModule,
				this,
				jsCallAgent,
				tenantId,
				jsTokenCredential,
				communicationTokenCredentialInternal,
				callAgentOptions);

			CallAgent = callAgent;
		}
		finally
		{
			_objLock.Release();
		}

		if (callAgent is not null)
		{
			CallAgentChanged?.Invoke(this, EventArgs.Empty);
		}

		// Reaching this line means the assignment succeeded, because any failure above throws out
		// of the method.
		return callAgent!;
	}

	public async Task<EnvironmentInfo> GetEnvironmentInfoAsync()
	{
		try
		{
			await _objLock.WaitAsync();

			if (_disposed)
			{
				throw DisposedException();
			}

			EnvironmentInfo environmentInfo = await _acsModule.InvokeAsync<EnvironmentInfo>(
				"getEnvironmentInfoAsync",
				_jsCallClient);

			// Removes spaces from the platform string and parses it case-insensitively into
			// PlatformType; for example, "A b" is tried as "Ab". If no member matches,
			// PlatformType is left as returned.
			if (environmentInfo.Environment?.Platform is not null
				&& Enum.TryParse(
					enumType: typeof(PlatformType),
					value: environmentInfo.Environment.Platform
						.Replace(" ", string.Empty),
					ignoreCase: true,
					out var result)
				&& result is not null)
			{
				environmentInfo.Environment.PlatformType = (PlatformType)result;
			}

			return environmentInfo;
		}
		finally
		{
			_objLock.Release();
		}
	}

	#region Underlying property of ICallClient

	public async Task ShutdownAsync()
	{
		await DisposeAsync();
	}

	#endregion Underlying property of ICallClient

	#region Internal Methods

	internal void RemoveCallAgent(CallAgent callAgent)
	{
		var callAgentChanged = false;
		// Reference equality ensures that an agent clears the slot only while it is still the
		// current one.
		if (ReferenceEquals(callAgent, CallAgent))
		{
			CallAgent = null;
			callAgentChanged = true;
		}

		if (callAgentChanged)
		{
			CallAgentChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	#endregion Internal Methods

	#region Private Methods

	private static InvalidOperationException SingleCallAgentException()
	{
		return new InvalidOperationException($"{nameof(CallClient)} can only have one call agent. Dispose of the active call agent before creating a new one.");
	}

	private static InvalidOperationException DisposedException()
	{
		return new InvalidOperationException($"{nameof(CallClient)} has been disposed.");
	}

	#endregion Private Methods
}
