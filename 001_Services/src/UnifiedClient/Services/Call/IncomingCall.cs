namespace Selrodex.UnifiedClient.Services.Call
{
    /// <summary>
    /// Represents an internal class for managing incoming calls.
    /// </summary>
#pragma warning disable CA1001 // FwC trips this warning. We want to suppress it because incoming calls need to have a reference for the caller.
    internal class IncomingCall : IAsyncDisposable
#pragma warning restore CA1001
    {
        #region Fields
        private readonly CallService _callService;
        private readonly Selrodex.CommunicationsApi.ACS.RazorLib.IIncomingCall _acsIncomingCall;
        private bool _disposed;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the id of the incoming call.
        /// </summary>
        public string Id => _acsIncomingCall?.Id ?? string.Empty; //don't throw since we need to dispose this

        /// <summary>
        /// Gets a <see cref="Models.Call.IncomingCallInfo"/> instance containing information about the incoming call.
        /// </summary>
        public Models.Call.IncomingCallInfo Info { get; private set; }

        /// <summary>
        /// Gets whether the incoming call has ended.
        /// </summary>
        public bool Ended { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IncomingCall"/> class with the specified call service and ACS incoming call.
        /// </summary>
        /// <param name="callService">The <see cref="CallService"/> instance associated with the incoming call.</param>
        /// <param name="acsIncomingCall">The <see cref="Selrodex.CommunicationsApi.ACS.RazorLib.IIncomingCall"/> instance used to manage the incoming call.</param>
        public IncomingCall(CallService callService, Selrodex.CommunicationsApi.ACS.RazorLib.IIncomingCall acsIncomingCall)
        {
            _callService = callService;
            _acsIncomingCall = acsIncomingCall;
            _acsIncomingCall.CallEnded += AcsIncomingCall_CallEnded;
            Info = new Models.Call.IncomingCallInfo(
                CallId: _acsIncomingCall.Id,
                CallerId: _acsIncomingCall.CallerId,
                CallerName: _acsIncomingCall.CallerName,
                Context: null
            );
        }
        #endregion

        #region Methods
        /// <summary>
        /// Releases all resources used by the <see cref="IncomingCall"/> instance.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="IncomingCall"/> instance and optionally releases the managed resources.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                _acsIncomingCall.CallEnded -= AcsIncomingCall_CallEnded;
                _disposed = true;
            }
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Asynchronously accepts the incoming call.
        /// </summary>
        /// <param name="acsVideoDeviceInfo">The video device information for the incoming video stream.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task<Selrodex.CommunicationsApi.ACS.RazorLib.ICall> AcceptAsync(Selrodex.CommunicationsApi.ACS.RazorLib.VideoDeviceInfo? acsVideoDeviceInfo)
        {
            if (_acsIncomingCall != null)
            {
                return await _acsIncomingCall.AcceptAsync(acsVideoDeviceInfo, false);
            }
            return null!;
        }

        /// <summary>
        /// Asynchronously rejects the incoming call.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task RejectAsync()
        {
            _acsIncomingCall?.RejectAsync();
            return Task.CompletedTask;
        }
        #endregion

        #region Helpers
        private async void AcsIncomingCall_CallEnded(object? sender, Selrodex.CommunicationsApi.ACS.RazorLib.CallEndedEventArgs e)
        {
            Ended = true;
            await _callService.UpdateIncomingCallInfoAsync(Id);
        }
        #endregion
    }
}
