using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using EverCodo.ChangesMonitoring;
using Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    public class ParticipantPreviewCard : NowComponent, System.IDisposable
    {
        [Inject]
        private IParticipantsViewModel participantsViewModel { get; set; }

        private ParticipantStreamInfo _previewParticipant = new ParticipantStreamInfo();

        #region Initialization
        protected override void OnInitialized()
        {
            InitializeTracking("call", new[] { "shared", "participantPreviewCard" });
            SetBindingContext(participantsViewModel);
        }
        #endregion

        /// <summary>
        /// Dispose
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Based on what streams are available pick which participant stream to display in the preview
        /// </summary>
        private void LayoutParticipants()
        {
            // Reset the current preview
            _previewParticipant = null;

            // Pinned participant
            if (participantsViewModel.PinnedStream != null)
            {
                _previewParticipant = participantsViewModel.PinnedStream;
                return;
            }

            // Screen Shares must be on it's own UI
            if (participantsViewModel.ScreenShareStream != null)
            {
                _previewParticipant = participantsViewModel.ScreenShareStream;
                return;
            }

            // If there is any spotlighted participants then take the participant with the longest speaking time
            if (participantsViewModel.SpotlightedStreams.Any())
            {
                var orderedParticipants = participantsViewModel.SpotlightedStreams.OrderByDominantSpeakerRankGroup(1);
                _previewParticipant = orderedParticipants[0];
                return;
            }

            // If there is any remote participants then take the participant with the longest speaking time
            if (participantsViewModel.RemoteParticipantStreams.Any())
            {
                var orderedParticipants = participantsViewModel.RemoteParticipantStreams.OrderByDominantSpeakerRankGroup(1);
                _previewParticipant = orderedParticipants[0];
                return;
            }

            // Else we only have ourself to display
            _previewParticipant = participantsViewModel.LocalParticipantStream;
        }

        // Build the user interface
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            LayoutParticipants();

            if (participantsViewModel.RemoteParticipantStreams.Any() || participantsViewModel.IsMeeting)
            {
                if (!(participantsViewModel.CallState == CallState.Connecting || participantsViewModel.CallState == CallState.Ringing))
                {
                    __builder.OpenComponent<ParticipantCard>(0);
                    __builder.AddComponentParameter(1, "AcceptClickEvents", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false 
            ));
                    __builder.AddComponentParameter(2, "IsPreviewCard", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
            true
            ));
                    __builder.AddComponentParameter(3, "ParticipantStreamInfo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ParticipantStreamInfo>(_previewParticipant
            ));
                    __builder.CloseComponent();
                }
            }
        }
    }
}
