/*
 * Renders a right-aligned row of links for one call in a knowledge collection: a recording link
 * when the collection has a recording for the call, and a transcript link in every case.
 * OnParametersSet puts the CallDetails parameter into the injected view model, and the
 * CallRecording lookup reads the server call id back from there, so the lookup uses the call
 * passed in most recently.
 */
using System;
using System.Linq;
using Selrodex.UnifiedClient.SharedUI.Components.CallRecording;
using Selrodex.UnifiedClient.SharedUI.Components.CallTranscript;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollectionDetails
{
    public class CollectionCallLinks : NowComponent, IDisposable
    {

        [Inject]
        Selrodex.UnifiedClient.ViewModels.KnowledgeCollection.IKnowledgeCollectionCallDetailsViewModel viewModel { get; set; }

        [Parameter, EditorRequired]
        public KnowledgeCollectionDM KnowledgeCollection { get; set; }

        [Parameter, EditorRequired]
        public CallDetailsDM CallDetails { get; set; }

        [Parameter]
        public bool DisplayAvailabilityStatus { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "Justify", (Justify?)Justify.FlexEnd);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(links =>
            {
                // CallRecording is null when there is no collection or no recording for the call
                // with Index 0, and a missing server call id is searched as an empty string.
                if (this.CallRecording != null)
                {
                    links.OpenComponent<CallRecordingLink>(5);
                    links.AddComponentParameter(6, "CallRecordingKnowledgeItem", this.CallRecording);
                    links.AddComponentParameter(7, "CollectionId", CollectionId);
                    links.CloseComponent();
                }

                // The transcript link is always rendered, receives a null collection id when there
                // is no collection, and forwards DisplayAvailabilityStatus.
                links.OpenComponent<CallTranscriptLink>(8);
                links.AddComponentParameter(9, "CallDetails", CallDetails);
                links.AddComponentParameter(10, "KnowledgeCollectionId", this.KnowledgeCollection?.Id);
                links.AddComponentParameter(11, "DisplayAvailabilityStatus", DisplayAvailabilityStatus);
                links.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("collection", new string[] { "details", "callLinks" });

            SetBindingContext(viewModel);
        }

        public void Dispose()
        {
            base.Dispose();
        }

        protected override void OnParametersSet()
        {
            // Must run before rendering, because CallRecording looks up recordings by the view
            // model's CurrentCallDetails rather than by the parameter directly.
            viewModel.CurrentCallDetails = CallDetails;
        }

        /// <summary>
        /// Gets the video resource knowledge link for the current call
        /// </summary>
        private CallRecordingKnowledgeItemDM CallRecording
            => this.KnowledgeCollection?
                    .CallRecordingsForCall(viewModel.CurrentCallDetails?.ServerCallId ?? String.Empty)
                    .Where(i => i.Index == 0)
                    .FirstOrDefault();
        /// <summary>
        /// Gives the recording link an empty string instead of null when no collection is set.
        /// </summary>
        private string CollectionId => (this.KnowledgeCollection == null) ? String.Empty : this.KnowledgeCollection.Id;
    }
}
