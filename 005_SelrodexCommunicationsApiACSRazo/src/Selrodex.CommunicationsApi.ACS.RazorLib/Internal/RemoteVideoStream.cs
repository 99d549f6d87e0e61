/*
 * Wraps a remote participant's JavaScript video stream, mirrors its id and availability into .NET,
 * and ties its rendering lifecycle to a shared ResourceInitializationManager through the nested
 * initializer. CreateRemoteVideoStreamAsync builds and initializes an instance. That instance
 * reads the JS properties, registers an isAvailableChanged callback and, when the stream is
 * available, hands the initializer to the manager keyed by FullId. Later availability changes
 * arrive through OnIsAvailableChanged, and initializer state changes are re-raised as
 * InitializationStateChanged. Disposal removes callbacks before withdrawing the stream from the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal;

internal class RemoteVideoStream : AbstractVideoStream, IRemoteVideoStream
{
    private readonly ILogger _logger;
    private readonly RemoteVideoStreamInitializer _initializer;
    private readonly DotNetObjectReference<RemoteVideoStream> _thisDotNetRef;

    /// <summary>
    /// Participant id and stream id joined with a colon, e.g. participant "p1" with stream 3 gives
    /// "p1:3". It is the key used with the manager, so it stays empty until InitializeAsync builds
    /// it.
    /// </summary>
    public string FullId { get; private set; } = string.Empty;

    /// <summary>
    /// Registered JS callback handles keyed by event name, kept so RemoveCallbacksAsync can
    /// unregister and dispose each one.
    /// </summary>
    private readonly Dictionary<string, IJSObjectReference> _jsRemoteVideoStreamCallbacks = new();

    private bool _disposed;

    /// <summary>
    /// Single-entry lock that makes InitializeAsync and OnIsAvailableChanged run one at a time, so
    /// an availability callback arriving during initialization waits for it to finish.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);

    public int Id { get; private set; }
    /// <summary>
    /// Derived on each read from the initializer's state; states with no case in the mapping, such
    /// as NotAvailable and Failed, read as Uninitialized.
    /// </summary>
    public RemoteVideoStreamInitializationState InitializationState => ConvertToRemoteVideoStreamInitializationState(_initializer.ResourceInitializationState);

    public bool IsAvailable { get; private set; }

    public IRemoteParticipant RemoteParticipant { get; private set; }

    public event EventHandler<RemoteVideoStreamInitializationStateChangedEventArgs>? InitializationStateChanged;

    public event EventHandler<RemoteVideoStreamIsAvailableChangedEventArgs>? IsAvailableChanged;

    private RemoteVideoStream(AcsModule acsModule,
                              IJSObjectReference jsRemoteVideoStream,
                              IRemoteParticipant remoteParticipant,
                              ResourceInitializationManager activeRemoteVideoStreamManager)
        : base(acsModule, jsRemoteVideoStream, false)
    {
        _logger = Logging.LoggerFactory.CreateLogger<RemoteVideoStream>();
        RemoteParticipant = remoteParticipant;
        _initializer = new RemoteVideoStreamInitializer(this, activeRemoteVideoStreamManager);
        // Reference handed to JavaScript with the isAvailableChanged callback so it can call
        // OnIsAvailableChanged on this instance; it is disposed in DisposeAsyncCore.
        _thisDotNetRef = DotNetObjectReference.Create(this);
    }

    /// <summary>
    /// Unregisters callbacks first so no further availability or initializer events are forwarded,
    /// then drops the .NET reference and marks the stream unavailable. The base cleanup runs on
    /// every call, including repeated ones.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            _logger.LogTrace(nameof(DisposeAsyncCore));

            await RemoveCallbacksAsync().ConfigureAwait(false);
            _thisDotNetRef.Dispose();
            // Runs after the initializer event is unsubscribed, so the Deinitializing and
            // NotAvailable transitions it causes are not raised as InitializationStateChanged.
            await _initializer.SetAvailableAsync(false);
            _disposed = true;
        }

        await base.DisposeAsyncCore();
    }

    /// <summary>
    /// Returns null without creating an object when the JS stream's id is null, so callers must
    /// handle a null result; otherwise the stream is fully initialized before it is returned.
    /// </summary>
    public static async Task<IRemoteVideoStream?> CreateRemoteVideoStreamAsync(
        AcsModule acsModule,
        IJSObjectReference jsRemoteVideoStream,
        IRemoteParticipant remoteParticipant,
        ResourceInitializationManager activeRemoteVideoStreamManager)
    {
        RemoteVideoStream? remoteVideoStream = null;

        bool isIdPropertyNull = await acsModule.IsPropertyNullAsync(
            jsRemoteVideoStream,"id");

        if (!isIdPropertyNull)
        {
            remoteVideoStream = new RemoteVideoStream(
                acsModule, jsRemoteVideoStream, remoteParticipant, activeRemoteVideoStreamManager);

            await remoteVideoStream.InitializeAsync();
        }

        return remoteVideoStream;
    }

    /// <summary>
    /// Id and FullId are read and built before SetAvailableAsync because the initializer registers
    /// with the manager under FullId.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            await _objLock.WaitAsync();

            await base.InitializeAsync();

            IsAvailable = await acsModule.GetPropertyAsync<bool>(
                JSVideoStream, "isAvailable");

            Id = await acsModule.GetPropertyAsync<int>(
                JSVideoStream, "id");

            FullId = $"{RemoteParticipant.Id}:{Id}";

            // Also subscribes to initializer state changes, so from here on those are forwarded as
            // InitializationStateChanged.
            await AddCallbacksAsync(_thisDotNetRef);
            // A stream that starts unavailable stays NotAvailable until OnIsAvailableChanged
            // reports true.
            if (IsAvailable)
            {
                await _initializer.SetAvailableAsync(true);
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Only forwards to the initializer, which asks the manager to activate the entry for FullId.
    /// </summary>
    public async Task RequestInitializationAsync()
    {
        await _initializer.RequestActivationAsync();
    }

    /// <summary>
    /// Called from JavaScript when the stream's availability changes. As async void, exceptions
    /// cannot reach the caller, so they are logged here. Calls after disposal and repeated values
    /// are ignored; e.g. true while IsAvailable is already true changes nothing and raises no
    /// event.
    /// </summary>
    [JSInvokable]
    public async void OnIsAvailableChanged(bool isAvailable)
    {
        var changed = false;
        _logger.LogTrace($"{nameof(OnIsAvailableChanged)} isAvailable={isAvailable}");
        try
        {
            await _objLock.WaitAsync();

            if (_disposed)
            {
                return;
            }

            if (isAvailable != IsAvailable)
            {
                IsAvailable = isAvailable;
                await _initializer.SetAvailableAsync(isAvailable);
                changed = true;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(OnIsAvailableChanged)} failed for Id={FullId}");
        }
        finally
        {
            _objLock.Release();
        }

        // Raised after the lock is released, so handlers run without holding _objLock and do not
        // hold up other availability callbacks.
        if (changed)
        {
            IsAvailableChanged?.Invoke(
                this,
                new(IsAvailable));
        }
    }

    /// <summary>
    /// Map the base-class initialization outcome into the initializer's state, which then flows out
    /// through InitializationStateChanged.
    /// </summary>
    protected override void OnInitializationFailed()
    {
        _initializer.UpdateInitializationState(ResourceInitializationState.Failed);
    }

    protected override void OnInitializationSucceeded()
    {
        _initializer.UpdateInitializationState(ResourceInitializationState.Initialized);
    }

    /// <summary>
    /// Re-raises initializer state changes in the public enum; ignored once disposed.
    /// </summary>
    private void Initializer_ResourceInitializationStateUpdated(
        object? sender,
        ResourceInitializationStateUpdatedEventArgs e)
    {
        if (_disposed)
        {
            return;
        }

        InitializationStateChanged?.Invoke(
            this,
            new(
                ConvertToRemoteVideoStreamInitializationState(e.State)));
    }

    private async Task AddCallbacksAsync(DotNetObjectReference<RemoteVideoStream> dotNetRef)
    {
        IJSObjectReference jsCallback;
        jsCallback = await acsModule.AddCallbackAsync(
            JSVideoStream,
            "isAvailableChanged",
            dotNetRef,
            nameof(OnIsAvailableChanged),
            true);
        // Dictionary.Add throws if the key is already present, so a second AddCallbacksAsync
        // without RemoveCallbacksAsync in between would fail here.
        _jsRemoteVideoStreamCallbacks.Add("isAvailableChanged", jsCallback);

        _initializer.ResourceInitializationStateUpdated += Initializer_ResourceInitializationStateUpdated;
    }

    private async Task RemoveCallbacksAsync()
    {
        // Each callback is unregistered in JavaScript before its handle is disposed; the
        // dictionary is cleared only after the loop, so it is not modified while being enumerated.
        foreach (var (name, jsCallback) in _jsRemoteVideoStreamCallbacks)
        {
            await acsModule.RemoveCallbackAsync(
                JSVideoStream,
                name,
                jsCallback);

            await jsCallback.DisposeAsync();
        }

        _jsRemoteVideoStreamCallbacks.Clear();

        _initializer.ResourceInitializationStateUpdated -= Initializer_ResourceInitializationStateUpdated;
    }

    /// <summary>
    /// E.g. Deinitializing maps to Deinitializing, while NotAvailable, Failed or any other value
    /// falls through to Uninitialized.
    /// </summary>
    private static RemoteVideoStreamInitializationState ConvertToRemoteVideoStreamInitializationState(ResourceInitializationState state) => state switch
    {
        ResourceInitializationState.Uninitialized => RemoteVideoStreamInitializationState.Uninitialized,
        ResourceInitializationState.Initializing => RemoteVideoStreamInitializationState.Initializing,
        ResourceInitializationState.Initialized => RemoteVideoStreamInitializationState.Initialized,
        ResourceInitializationState.Deinitializing => RemoteVideoStreamInitializationState.Deinitializing,
        _ => RemoteVideoStreamInitializationState.Uninitialized,
    };

    /// <summary>
    /// Tracks one stream's ResourceInitializationState, starting at NotAvailable, and raises
    /// ResourceInitializationStateUpdated on each real transition. SetAvailableAsync moves the
    /// stream in and out of the manager, while InitializeAsync and DeinitializeAsync build and tear
    /// down renderers and views through the owning stream.
    /// </summary>
    private sealed class RemoteVideoStreamInitializer : IResourceInitializer
    {
        private readonly ILogger _logger;
        private readonly RemoteVideoStream _remoteVideoStream;
        private readonly ResourceInitializationManager _resourceInitializationManager;

        public ResourceInitializationState ResourceInitializationState { get; private set; }
            = ResourceInitializationState.NotAvailable;

        /// <summary>
        /// Always false, so availability registers with the manager instead of initializing
        /// directly, and RequestActivationAsync always forwards.
        /// </summary>
        private bool IsScreenShare => false;

        public event EventHandler<ResourceInitializationStateUpdatedEventArgs>? ResourceInitializationStateUpdated;

        public RemoteVideoStreamInitializer(
            RemoteVideoStream remoteVideoStream,
            ResourceInitializationManager resourceInitializationManager)
        {
            _logger = Logging.LoggerFactory.CreateLogger<RemoteVideoStream.RemoteVideoStreamInitializer>();
            _remoteVideoStream = remoteVideoStream;
            _resourceInitializationManager = resourceInitializationManager;
        }

        /// <summary>
        /// On true the state becomes Uninitialized and the stream is added to the manager under
        /// FullId. On false, and only when not already NotAvailable, it goes Deinitializing, cleans
        /// up renderers and views, leaves the manager and ends at NotAvailable, so a second false
        /// in a row does nothing.
        /// </summary>
        public async Task SetAvailableAsync(bool available)
        {
            if (available)
            {
                UpdateInitializationState(ResourceInitializationState.Uninitialized);

                if (IsScreenShare)
                {
                    await InitializeAsync();
                }
                else
                {
                    await _resourceInitializationManager.Add(
                        _remoteVideoStream.FullId,
                        this);
                }
            }
            else
            {
                if (ResourceInitializationState != ResourceInitializationState.NotAvailable)
                {
                    UpdateInitializationState(ResourceInitializationState.Deinitializing);
                    await _remoteVideoStream.CleanupAcsRenderersAndViewsAsync();
                    if (!IsScreenShare)
                        await _resourceInitializationManager.Remove(_remoteVideoStream.FullId);
                    UpdateInitializationState(ResourceInitializationState.NotAvailable);
                }
            }
        }

        /// <summary>
        /// Sets only Initializing; Initialized or Failed comes from UpdateInitializationState calls
        /// such as the stream's OnInitializationSucceeded and OnInitializationFailed overrides. An
        /// InvalidOperationException sets Failed here; other exceptions propagate.
        /// </summary>
        public async Task InitializeAsync()
        {
            UpdateInitializationState(ResourceInitializationState.Initializing);
            try
            {
                await _remoteVideoStream.InitializeAcsRenderersAndViewsAsync(null);
            }
            catch (InvalidOperationException)
            {
                UpdateInitializationState(ResourceInitializationState.Failed);
            }
        }

        /// <summary>
        /// Unlike SetAvailableAsync(false), this leaves the stream registered with the manager and
        /// ends at Uninitialized rather than NotAvailable.
        /// </summary>
        public async Task DeinitializeAsync()
        {
            UpdateInitializationState(ResourceInitializationState.Deinitializing);
            await _remoteVideoStream.CleanupAcsRenderersAndViewsAsync();
            UpdateInitializationState(ResourceInitializationState.Uninitialized);
        }

        public async Task RequestActivationAsync()
        {
            if (IsScreenShare)
            {
                return;
            }

            await _resourceInitializationManager.RequestActivation(_remoteVideoStream.FullId);
        }

        /// <summary>
        /// Logs every request, including no-op ones, but raises the event only when the state
        /// actually changes, so repeated identical updates reach no subscriber.
        /// </summary>
        public void UpdateInitializationState(ResourceInitializationState state)
        {
            _logger.LogTrace($"{nameof(UpdateInitializationState)} Id={_remoteVideoStream.FullId}, Update={ResourceInitializationState}=>{state}");

            if (ResourceInitializationState != state)
            {
                ResourceInitializationState = state;
                ResourceInitializationStateUpdated?.Invoke(
                    this,
                    new(_remoteVideoStream.FullId, ResourceInitializationState));
            }
        }
    }
}
