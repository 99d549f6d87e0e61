/*
 * Wraps a JavaScript incoming-call object so .NET code can read who is calling and then accept or
 * reject. Instances come only from CreateIncomingCallAsync, which registers a JS "callEnded"
 * callback routed to OnCallEnded and reads the caller id, caller display name and call id from the
 * JS object. AcceptAsync asks the shared Call factory to accept, disposes this wrapper, and hands
 * the resulting Call to the call agent. When JS reports the call ended, the wrapper disposes
 * itself and then raises CallEnded. A one-slot semaphore serializes initialization, the accept
 * checks and the end-of-call handling.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.JSInterop;

#nullable enable
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    internal class IncomingCall : IIncomingCall, IAsyncDisposable
    {
        private readonly AcsModule _acsModule;
        private readonly CallClient _callClient;
        private readonly CallAgent _callAgent;
        private readonly IJSObjectReference _jsIncomingCall;
        private readonly DotNetObjectReference<IncomingCall> _thisDotNetRef;

        /// <summary>
        /// Handle returned by AddCallbackAsync, kept so disposal can unregister and release it;
        /// null until initialization succeeds and again after disposal.
        /// </summary>
        private IJSObjectReference? _jsCallEndedCallback;

        // Has this instance been disposed ?
        private bool _disposed;
        /// <summary>
        /// Set only after all caller details have been read; AcceptAsync throws while it is false.
        /// </summary>
        private bool _initialized;

        public event EventHandler<CallEndedEventArgs>? CallEnded;

        public string CallerId { get; private set; } = "";
        public string CallerName { get; private set; } = "";
        public string Id { get; private set; } = "";

        /// <summary>
        /// Count of one makes this an async mutex; it is held only around checks and JS property
        /// reads, never across DisposeAsync.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new(1, 1);

        private IncomingCall(AcsModule acsModule, CallAgent callAgent, CallClient callClient,
            IJSObjectReference jsIncomingCall)
        {
            _acsModule = acsModule;
            _callClient = callClient;
            _callAgent = callAgent;
            _jsIncomingCall = jsIncomingCall;
            // Passed to JS with the callEnded callback so the browser can invoke OnCallEnded on
            // this instance.
            _thisDotNetRef = DotNetObjectReference.Create(this);
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore()
                .ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing because of the _disposed flag. The callback is unregistered
        /// from the JS object before its own reference is disposed, and the JS incoming call is
        /// released after that.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                _callAgent.RemoveIncomingCall(this);

                if (_jsCallEndedCallback is not null)
                {
                    await _acsModule
                        .RemoveCallbackAsync(_jsIncomingCall, "callEnded", _jsCallEndedCallback)
                        .ConfigureAwait(false);
                    await _jsCallEndedCallback
                        .DisposeAsync()
                        .ConfigureAwait(false);
                    _jsCallEndedCallback = null;
                }

                await _jsIncomingCall
                    .DisposeAsync()
                    .ConfigureAwait(false);

                _thisDotNetRef.Dispose();

                _disposed = true;
            }
        }

        /// <summary>
        /// The constructor is private, so every instance handed out has already run
        /// InitializeAsync.
        /// </summary>
        public static async Task<IncomingCall> CreateIncomingCallAsync(AcsModule acsModule, CallAgent callAgent,
            CallClient callClient, IJSObjectReference jsIncomingCall)
        {
            var incomingCall = new IncomingCall(acsModule, callAgent, callClient, jsIncomingCall);
            await incomingCall.InitializeAsync();
            return incomingCall;
        }

        private async Task InitializeAsync()
        {
            try
            {
                //Prevent simultaneous calls:
                await _objLock.WaitAsync();

                // Makes a repeated InitializeAsync a no-op rather than registering a second
                // callEnded callback.
                if (!_initialized)
                {
                    _jsCallEndedCallback = await _acsModule.AddCallbackAsync(
                        _jsIncomingCall,
                        "callEnded",
                        _thisDotNetRef,
                        nameof(OnCallEnded));

                    // The caller identifier is a JS object; GetCommunicationIdentifierId turns it
                    // into the string stored in CallerId.
                    var jsCallerIdentifier = await _acsModule.GetNestedPropertyAsync<IJSObjectReference>(
                        _jsIncomingCall, new[] { "callerInfo", "identifier" });
                    CallerId = await _acsModule.GetCommunicationIdentifierId(jsCallerIdentifier);
                    CallerName = await _acsModule.GetNestedPropertyAsync<string>(
                        _jsIncomingCall, new[] { "callerInfo", "displayName" });
                    Id = await _acsModule.GetPropertyAsync<string>(_jsIncomingCall, "id");

                    _initialized = true;
                }
            }
            finally
            {
                _objLock.Release();
            }
        }

        public async Task<ICall> AcceptAsync(VideoDeviceInfo? videoDeviceInfo = null, bool muted = false)
        {
            try
            {
                //Prevent simultaneous calls:
                await _objLock.WaitAsync();

                // The lock covers only these state checks and is released before the JS accept
                // call runs.
                if (_disposed)
                {
                    throw DisposedException();
                }

                if (!_initialized)
                {
                    throw NotInitializedException();
                }
            }
            finally
            {
                _objLock.Release();
            }

            var jsCall = await Call.CreateCallJSObjectReferenceAsync("accept", _jsIncomingCall,
                _callClient.DeviceManager, null, videoDeviceInfo, muted, null);

            // This wrapper is disposed as soon as the JS call object exists, which removes it from
            // the call agent's incoming calls before the new Call is added.
            await DisposeAsync();

            var call = await Call.CreateCallAsync(_acsModule, _callAgent, _callClient.DeviceManager, jsCall);
            // Subscribing the agent means it is told when this call starts disposing.
            call.DisposeStarted += _callAgent.CallDisposeStarted;
            _callAgent.AddCall(call);
            return call;
        }

        public async Task RejectAsync()
        {
            // Unlike AcceptAsync, this checks only disposal, without the lock, and does not
            // require initialization.
            if (_disposed)
            {
                throw DisposedException();
            }

            await _jsIncomingCall.InvokeVoidAsync("reject");
        }

        [JSInvokable]
        public async Task OnCallEnded(IJSObjectReference jsCallEndedEventArgs)
        {
            CallEndReason? reason;
            try
            {
                //Prevent simultaneous calls:
                await _objLock.WaitAsync();

                if (_disposed)
                {
                    return;
                }

                reason = await _acsModule.GetPropertyAsync<CallEndReason>(jsCallEndedEventArgs, "callEndReason");
            }
            finally
            {
                _objLock.Release();
            }

            await DisposeAsync();

            if (reason is not null)
            {
                CallEnded?.Invoke(this, new CallEndedEventArgs(reason));
            }
        }

        /// <summary>
        /// Shared factories so every guard throws the same exception type and message.
        /// </summary>
        private static InvalidOperationException DisposedException() =>
            new InvalidOperationException("IncomingCall has been disposed.");

        private static InvalidOperationException NotInitializedException() =>
            new InvalidOperationException("IncomingCall has not been initialized properly.");
    }
}
