/*
 * Renders a round record button for one participant's stream that sends a start or stop local
 * recording request through ILocalRecordingRequestViewModel. The parent supplies ParticipantId,
 * IsScreenShare and LocalRecordingParticipantInfo. IsActive comes from that info, while the
 * disabled state also checks the view model's participant list and the matching command's
 * CanExecute. A click goes through SendLocalRecordingRequestAsync to the send-stop or send-start
 * command, each given a LocalRecordingRequestParameters built from ParticipantId.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace Selrodex.UnifiedClient.SharedUI.Components.LocalCallRecording
{
    public class RequestLocalCallRecordingButton : NowComponent, IDisposable
    {
        private const string c_localCallRecordingIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";

        #region Settings

        /// <summary>
        /// Says which of the participant's streams this button is for; compared with the view
        /// model's entries to detect recording on the other stream.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public bool IsScreenShare { get; set; }

        /// <summary>
        /// The empty default keeps the button disabled until a non-blank id is passed.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public string ParticipantId { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to an Idle info with an empty id, so nothing here is null before the parent
        /// sets the parameter.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public LocalRecordingParticipantInfo LocalRecordingParticipantInfo { get; set; } = new LocalRecordingParticipantInfo(string.Empty, LocalRecordingParticipantRequestState.Idle, false, false, false, false);

        [Inject]
        private ILocalRecordingRequestViewModel _localRecordingRequestViewModel { get; set; }

        #endregion Settings
        #region Properties
        /// <summary>
        /// Disabled outright when ParticipantId is blank, the participant is recording its other
        /// stream, or a start or stop request is pending; otherwise disabled only when CanExecute
        /// is false. Example: id "p1", no other-stream entry, state Idle and not active, so the
        /// test in the parentheses is false and the result is the negated CanExecute of the start
        /// command.
        /// </summary>
        private bool ButtonDisabled => !(string.IsNullOrWhiteSpace(ParticipantId) 
            || ParticipantRecordingOtherStream
            || LocalRecordingParticipantInfo.RequestState == LocalRecordingParticipantRequestState.StartRequested
            || LocalRecordingParticipantInfo.RequestState == LocalRecordingParticipantRequestState.StopRequested)
            ? !CanExecute
            : true;

        private bool IsActive => LocalRecordingParticipantInfo.IsActive;
        /// <summary>
        /// True when any view model entry has this ParticipantId with the opposite IsScreenShare,
        /// e.g. this button is for the camera while the same participant's screen share is
        /// recorded.
        /// </summary>
        private bool ParticipantRecordingOtherStream => _localRecordingRequestViewModel.LocalRecordingParticipants.Any(x => x.ParticipantId == ParticipantId && x.IsScreenShare != IsScreenShare);

        /// <summary>
        /// Checks the command a click would send, using a fresh parameter object for the current
        /// ParticipantId.
        /// </summary>
        private bool CanExecute => IsActive ? 
            _localRecordingRequestViewModel.SendStopLocalRecordingRequestCommand.CanExecute(new LocalRecordingRequestParameters(ParticipantId))
            : _localRecordingRequestViewModel.SendStartLocalRecordingRequestCommand.CanExecute(new LocalRecordingRequestParameters(ParticipantId));
        #endregion
        #region Rendering
        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CircularButton>(0);
            builder.AddComponentParameter(1, "Id", BuildId(string.Empty));
            builder.AddComponentParameter(2, "Type", CircularButtonType.OverlayRecord);
            builder.AddComponentParameter(3, "Icon", c_localCallRecordingIcon);
            builder.AddComponentParameter(4, "IsActive", IsActive);
            builder.AddComponentParameter(5, "IsDisabled", ButtonDisabled);
            builder.AddComponentParameter(6, "IsActivityAware", true);
            builder.AddComponentParameter(7, "Tooltip", IsActive ? Strings.StopVideoClip : Strings.RecordVideoClip);
            // Passing this as receiver makes Blazor re-render this component after the request
            // completes.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendLocalRecordingRequestAsync));
            builder.CloseComponent();
        }
        #endregion
        #region Component Lifecycle Methods
        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            InitializeTracking("localCallRecording", "requestLocalCallRecordingButton");
            SetBindingContext(_localRecordingRequestViewModel);
        }

        /// <inheritdoc/>
        public new void Dispose()
        {
            base.Dispose();
        }
        #endregion
        #region Event Handlers
        private async Task SendLocalRecordingRequestAsync()
        {
            // Uses IsActive from the parent-supplied info, so the request sent depends on the
            // parent's latest value.
            if (IsActive)
            {
                await SendStopLocalRecordingRequestAsync();
            }
            else
            {
                await SendStartLocalRecordingRequestAsync();
            }
        }

        private async Task SendStartLocalRecordingRequestAsync()
        {
            await _localRecordingRequestViewModel.SendStartLocalRecordingRequestCommand.ExecuteAsync(new LocalRecordingRequestParameters(ParticipantId));
        }

        private async Task SendStopLocalRecordingRequestAsync()
        {
            await _localRecordingRequestViewModel.SendStopLocalRecordingRequestCommand.ExecuteAsync(new LocalRecordingRequestParameters(ParticipantId));
        }

        #endregion

    }
}
