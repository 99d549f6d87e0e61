/*
 * Wraps an ACS call-recording object for one Call. Start, stop, pause and resume requests are
 * forwarded to it unchanged. Each of its three change events becomes a call to the owning call's
 * HandleCallRecordingInfoUpdated. Info builds a fresh CallRecordingInfo snapshot on every read, so
 * the call can read current state after each notification. Dispose unsubscribes the handlers, so
 * the ACS object's events no longer hold a reference to this wrapper.
 */
using AutoMapper;
using ACS = Selrodex.CommunicationsApi.ACS.RazorLib;
using PiModels = Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

internal class CallRecording : IDisposable
{
    private readonly IMapper _mapper;
    private readonly Call _call;
    private readonly ACS.ICallRecording _acsCallRecording;
    private bool _disposed;

    /// <summary>
    /// Computed on each get with no caching, so two reads can differ if the ACS state changed
    /// between them.
    /// </summary>
    public PiModels.CallRecordingInfo Info { get => CreateCallRecordingInfo(); }

    public CallRecording(IMapper mapper, Call call, ACS.ICallRecording acsCallRecording)
    {
        _mapper = mapper;
        _call = call;
        _acsCallRecording = acsCallRecording;

        // Subscribed here and removed only in Dispose(true); until then every recording change
        // reaches _call.
        _acsCallRecording.IsRecordingActiveChanged += AcsCallRecording_IsRecordingActiveChanged;
        _acsCallRecording.RecordingRequestStateChanged += AcsCallRecording_RecordingRequestStateChanged;
        _acsCallRecording.RecordingsUpdated += AcsCallRecording_RecordingsUpdated;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The _disposed flag turns repeated Dispose calls into no-ops.
        if (!_disposed)
        {
            // Handlers are detached only on the disposing path, which Dispose() takes.
            if (disposing)
            {
                _acsCallRecording.IsRecordingActiveChanged -= AcsCallRecording_IsRecordingActiveChanged;
                _acsCallRecording.RecordingRequestStateChanged -= AcsCallRecording_RecordingRequestStateChanged;
                _acsCallRecording.RecordingsUpdated -= AcsCallRecording_RecordingsUpdated;
            }

            _disposed = true;
        }
    }

    public async Task PauseAsync()
    {
        await _acsCallRecording.PauseAsync();
    }

    public async Task ResumeAsync()
    {
        await _acsCallRecording.ResumeAsync();
    }

    public async Task StartAsync(ACS.StartCallRecordingOptions startCallRecordingOptions)
    {
        await _acsCallRecording.StartAsync(startCallRecordingOptions);
    }

    public async Task StopAsync()
    {
        await _acsCallRecording.StopAsync();
    }

    /// <summary>
    /// All three handlers ignore their arguments and only tell the call to re-read Info.
    /// </summary>
    private void AcsCallRecording_IsRecordingActiveChanged(object? sender, EventArgs e)
    {
        _call.HandleCallRecordingInfoUpdated();
    }

    private void AcsCallRecording_RecordingRequestStateChanged(object? sender, EventArgs e)
    {
        _call.HandleCallRecordingInfoUpdated();
    }

    private void AcsCallRecording_RecordingsUpdated(object? sender, EventArgs e)
    {
        _call.HandleCallRecordingInfoUpdated();
    }

    private PiModels.CallRecordingInfo CreateCallRecordingInfo()
    {
        // The six flags are passed by position, so their order must match the CallRecordingInfo
        // constructor. The request state is converted by the IMapper, which needs a map from the
        // ACS enum to the PiModels enum.
        return new PiModels.CallRecordingInfo(
            _acsCallRecording.IsEnabled,
            _acsCallRecording.IsAcsRecordingActive,
            _acsCallRecording.IsAcsRecordingStarted,
            _acsCallRecording.IsRecordingStarted,
            _acsCallRecording.IsTeamsRecordingActive,
            _acsCallRecording.IsTeamsRecordingStarted,
            _mapper.Map<PiModels.RecordingRequestState>(_acsCallRecording.RecordingRequestState)
        );
    }
}
