using Selrodex.CommunicationsApi.ACS.RazorLib;

namespace Selrodex.UnifiedClient.Services.Call
{
    /// <summary>
    /// Represents an internal class for managing local call recordings.
    /// </summary>
    /// <remarks>
    /// The local call recording can be enabled via the <see cref="Call.LocalCallRecording"/> in the call.
    /// </remarks>
    internal class LocalCallRecording : IDisposable
    {
        #region Fields
        private readonly AutoMapper.IMapper _mapper;
        private readonly Call _call;
        private readonly Selrodex.CommunicationsApi.ACS.RazorLib.ILocalCallRecording _acsLocalCallRecording;
        private bool _disposed;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a <see cref="Models.Call.LocalCallRecordingInfo"/> instance containing information about the current local call recording.
        /// </summary>
        public Models.Call.LocalCallRecordingInfo Info
        {
            get => CreateLocalCallRecordingInfo();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalCallRecording"/> class with the specified mapper, call and local call recording.
        /// </summary>
        /// <param name="mapper">The <see cref="AutoMapper.IMapper"/> used to map the objects.</param>
        /// <param name="call">The <see cref="Call"/> instance associated with the local call recording.</param>
        /// <param name="acsLocalCallRecording">The <see cref="Selrodex.CommunicationsApi.ACS.RazorLib.ILocalCallRecording"/> instance used to manage local call recordings.</param>
        public LocalCallRecording(AutoMapper.IMapper mapper, Call call, Selrodex.CommunicationsApi.ACS.RazorLib.ILocalCallRecording acsLocalCallRecording)
        {
            _mapper = mapper;
            _call = call;
            _acsLocalCallRecording = acsLocalCallRecording;
            _acsLocalCallRecording.IsLocalRecordingActiveChanged += AcsLocalCallRecording_IsLocalRecordingActiveChanged;
            _acsLocalCallRecording.RecordingRequestStateChanged += AcsLocalCallRecording_RecordingRequestStateChanged;
            _acsLocalCallRecording.RecordingBlobDataAvailable += AcsLocalCallRecording_RecordingBlobDataAvailable;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Releases all resources used by the <see cref="LocalCallRecording"/> instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="LocalCallRecording"/> instance and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _acsLocalCallRecording.IsLocalRecordingActiveChanged -= AcsLocalCallRecording_IsLocalRecordingActiveChanged;
                    _acsLocalCallRecording.RecordingRequestStateChanged -= AcsLocalCallRecording_RecordingRequestStateChanged;
                    _acsLocalCallRecording.RecordingBlobDataAvailable -= AcsLocalCallRecording_RecordingBlobDataAvailable;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Start a local call recording.
        /// </summary>
        /// <returns>True if the recording was successfully started, otherwise false.</returns>
        public async Task<bool> StartAsync()
        {
            var result = await _acsLocalCallRecording.StartAsync(localAudio: true, remoteAudio: true, screenShare: false);
            return result;
        }

        /// <summary>
        /// Stops a local call recording.
        /// </summary>
        /// <returns>A task that represents the asynchronous stopping operation.</returns>
        public async Task StopAsync()
        {
            await _acsLocalCallRecording.StopAsync();
        }
        #endregion
        #region Helpers
        private async void AcsLocalCallRecording_IsLocalRecordingActiveChanged(object? sender, Selrodex.CommunicationsApi.ACS.RazorLib.IsLocalRecordingActiveChangedEventArgs e)
        {
            await _call.HandleLocalCallRecordingInfoUpdatedAsync(e.RecordingId);
        }
        private async void AcsLocalCallRecording_RecordingRequestStateChanged(object? sender, EventArgs e)
        {
            await _call.HandleLocalCallRecordingInfoUpdatedAsync("");
        }
        private void AcsLocalCallRecording_RecordingBlobDataAvailable(object? sender, Selrodex.CommunicationsApi.ACS.RazorLib.RecordingBlobAvailableEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.RecordingBlobUrl) && !string.IsNullOrWhiteSpace(e.RecordingId))
            {
                _call.HandleLocalCallRecordingBlobDataAvailable(e.RecordingBlobUrl, e.RecordingId);
            }
        }
        private Models.Call.LocalCallRecordingInfo CreateLocalCallRecordingInfo()
        {
            return new Models.Call.LocalCallRecordingInfo(
                IsLocalRecordingActive: _acsLocalCallRecording.IsLocalRecordingActive,
                IsLocalAudio: _acsLocalCallRecording.IsLocalAudio,
                IsRemoteAudio: _acsLocalCallRecording.IsRemoteAudio,
                IsScreenShare: _acsLocalCallRecording.IsScreenShare,
                RecordingRequestState: _mapper.Map<Models.Call.RecordingRequestState>(_acsLocalCallRecording.RecordingRequestState),
                ActiveRecordingId: _acsLocalCallRecording.ActiveRecordingId
            );
        }
        #endregion
    }
}
