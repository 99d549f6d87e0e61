/*
 * Provides a menu item that starts or stops a local recording of one participant's stream. The
 * item uses the recording info passed in as a parameter. When that recording is active, it sends a
 * stop request through the view model. Otherwise it sends a start request. Both requests are keyed
 * by ParticipantId.
 */
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Selrodex.UnifiedClient.ViewModels.Call;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording
{
    public partial class RequestLocalCallRecordingMenuItem : NowComponent, IDisposable
    {
        private const string RecordIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";

        [Inject]
        private ILocalRecordingRequestViewModel _localRecordingRequestViewModel { get; set; }

        [Parameter, EditorRequired]   
        public string ParticipantId { get; set; } = string.Empty;

        [Parameter, EditorRequired]
        public bool IsScreenShare { get; set; }

        /// <summary>
        /// Until the parent supplies a value, this default has an empty id, an Idle request state
        /// and every flag false.
        /// </summary>
        [Parameter, EditorRequired]
        public LocalRecordingParticipantInfo LocalRecordingParticipantInfo { get; set; } = new(string.Empty, LocalRecordingParticipantRequestState.Idle, false, false, false, false);

        /// <summary>
        /// Disabled if any condition fails. For example, with ParticipantId "p1" and IsScreenShare
        /// false, a view model entry for "p1" with IsScreenShare true disables it. A RequestState
        /// of StartRequested or StopRequested also disables it while that request is pending.
        /// </summary>
        private bool ButtonDisabled => !(!string.IsNullOrWhiteSpace(ParticipantId) && !ParticipantRecordingOtherStream &&
                                     LocalRecordingParticipantInfo.RequestState is not (LocalRecordingParticipantRequestState.StartRequested or LocalRecordingParticipantRequestState.StopRequested) &&
                                     CanExecute);

        private bool IsActive => LocalRecordingParticipantInfo.IsActive;
        /// <summary>
        /// Only an entry with the same id but the opposite stream type counts; the stream this item
        /// controls does not block it.
        /// </summary>
        private bool ParticipantRecordingOtherStream => _localRecordingRequestViewModel.LocalRecordingParticipants.Any(x => (x.ParticipantId == ParticipantId) && (x.IsScreenShare != IsScreenShare));
        private string ButtonText => IsActive ? Strings.StopVideoClip : Strings.RecordVideoClip;
        /// <summary>
        /// Asks the command that a click would actually run, so the enabled state matches the
        /// branch taken in SendLocalRecordingRequestAsync.
        /// </summary>
        private bool CanExecute => IsActive ? _localRecordingRequestViewModel.SendStopLocalRecordingRequestCommand.CanExecute(new LocalRecordingRequestParameters(ParticipantId)) : 
                                              _localRecordingRequestViewModel.SendStartLocalRecordingRequestCommand.CanExecute(new LocalRecordingRequestParameters(ParticipantId));

        protected override void OnInitialized()
        {
            InitializeTracking("localCallRecording", ["requestLocalCallRecordingMenuItem"]);
            SetBindingContext(_localRecordingRequestViewModel);
        }

        /// <summary>
        /// Only forwards to the base class; this component attaches no handlers of its own.
        /// </summary>
        public void Dispose() => base.Dispose();

        private async Task SendLocalRecordingRequestAsync()
        {
            // IsActive is read at click time and picks the same branch as ButtonText and
            // CanExecute.
            if (IsActive)
            {
                await SendStopLocalRecordingRequestAsync();
            }
            else
            {
                await SendStartLocalRecordingRequestAsync();
            }
        }

        private async Task SendStartLocalRecordingRequestAsync() => await _localRecordingRequestViewModel.SendStartLocalRecordingRequestCommand.ExecuteAsync(new LocalRecordingRequestParameters(ParticipantId));

        private async Task SendStopLocalRecordingRequestAsync() => await _localRecordingRequestViewModel.SendStopLocalRecordingRequestCommand.ExecuteAsync(new LocalRecordingRequestParameters(ParticipantId));
    }
}
