/*
 * Renders one call of a knowledge collection as a clickable outlined card. The card shows a header
 * with the topic, an optional Teams badge and the call timing, then a summary with recording and
 * transcript links, optional end-of-call notes, and a footer with media counts and a participant
 * avatar. OnParametersSet copies the CallDetails parameter into the injected view model before
 * each render, so the view-model members read while building the tree (CallParticipants and
 * CanShowEndOfCallNotes) are taken from it after that assignment. Clicking the card calls
 * ShowCallDetailsDrawer, which asks the drawer manager to open the call details drawer for this
 * collection and call.
 */
using System;
using System.Linq;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.SharedUI.Components.CallTranscript;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.KnowledgeCollectionDetails
{
    /// <summary>
    /// IDisposable is implemented only by forwarding Dispose to the NowComponent base class.
    /// </summary>
    public class CollectionCallCard : NowComponent, IDisposable
    {
        /// <summary>
        /// SVG markup handed to MudIcon's Icon parameter in the image part of the footer; VideoIcon
        /// plays the same role for videos, and IconStyle gives both icons the same gray palette
        /// color.
        /// </summary>
        private const string ImageIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 5v14H5V5h14m0-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-4.86 8.86l-3 3.87L9 13.14 6 17h12l-3.86-5.14z\"/>";

        private const string VideoIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12,2C6.48,2,2,6.48,2,12s4.48,10,10,10s10-4.48,10-10S17.52,2,12,2z M12,20c-4.41,0-8-3.59-8-8s3.59-8,8-8s8,3.59,8,8 S16.41,20,12,20z M9.5,16.5l7-4.5l-7-4.5V16.5z\"/></g>";

        private const string IconStyle = "color:var(--mud-palette-gray-darker)";

        [Inject]
        Selrodex.UnifiedClient.ViewModels.KnowledgeCollection.IKnowledgeCollectionCallDetailsViewModel viewModel { get; set; }

        [Inject]
        IKnowledgeCollectionDrawerManager drawerManager { get; set; }

        [Parameter, EditorRequired]
        public KnowledgeCollectionDM CurrentKnowledgeCollection { get; set; }

        [Parameter, EditorRequired]
        public CallDetailsDM CallDetails { get; set; } = new CallDetailsDM();

        /// <summary>
        /// Together with VideosCount, this decides the footer: when either count is above zero a
        /// media strip is shown, and each icon-and-number pair appears only when its own count is
        /// above zero.
        /// </summary>
        [Parameter]
        public int ImagesCount { get; set; }

        [Parameter]
        public int VideosCount { get; set; }

        /// <summary>
        /// Read only in ShowCallDetailsDrawer, to decide whether other drawers are closed before
        /// the details drawer opens.
        /// </summary>
        [Parameter]
        public bool PreviewMode { get; set; }

        /// <summary>
        /// Returns the first entry of the view model's CallParticipants, or null when that list is
        /// empty; the avatar shows this contact and the extra-user count is based on whether it
        /// exists.
        /// </summary>
        private ContactDM FirstParticipant
        {
            get
            {
                if (!this.viewModel.CallParticipants.Any())
                {
                    return null;
                }

                return this.viewModel.CallParticipants[0];
            }
        }

        /// <summary>
        /// Builds the end time from the start time plus the duration, e.g. a start of 10:00 with a
        /// duration of 01:30:00 gives an end of 11:30, and lets DateTimeUtils format the range with
        /// the day included.
        /// </summary>
        private string FormattedDuration => DateTimeUtils.GetDateTimeFromStartToEnd(
            start: CallDetails.StartTime,
            end: CallDetails.StartTime.Add(CallDetails.Duration),
            showDay: true);

        /// <summary>
        /// The sequence numbers are fixed literals because Blazor diffs the tree by them; each
        /// number must stay tied to the same source position, including inside the conditional
        /// branches, so reusing or reordering them breaks the diff between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddComponentParameter(1, "Outlined", true);
            builder.AddComponentParameter(2, "Class", "rounded-lg");
            builder.AddComponentParameter(3, "Style", "cursor: pointer");
            // The whole card is the click target, which is why its style sets a pointer cursor;
            // there is no separate button.
            builder.AddComponentParameter(4, "onclick", (Action)ShowCallDetailsDrawer);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(6);
                card.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudStack>(8);
                    content.AddComponentParameter(9, "Spacing", 3);
                    content.AddAttribute(10, "ChildContent", (RenderFragment)(body =>
                    {
                        body.OpenComponent<MudStack>(11);
                        body.AddComponentParameter(12, "Spacing", 1);
                        body.AddAttribute(13, "ChildContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudStack>(14);
                            header.AddComponentParameter(15, "Row", true);
                            header.AddComponentParameter(16, "Justify", (Justify?)Justify.SpaceBetween);
                            header.AddAttribute(17, "ChildContent", (RenderFragment)(title =>
                            {
                                title.OpenComponent<MudText>(18);
                                title.AddComponentParameter(19, "Typo", Typo.body1);
                                title.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, CallDetails.Topic)));
                                title.CloseComponent();

                                // The Teams badge is added next to the topic only for Teams calls;
                                // otherwise the title row holds the topic alone.
                                if (CallDetails.IsTeamsCall)
                                {
                                    title.OpenComponent<TeamsIconBadge>(22);
                                    title.AddComponentParameter(23, "Height", "24px");
                                    title.AddComponentParameter(24, "Width", "24px");
                                    title.CloseComponent();
                                }
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudStack>(26);
                            header.AddComponentParameter(27, "Row", true);
                            header.AddAttribute(28, "ChildContent", (RenderFragment)(timing =>
                            {
                                timing.OpenComponent<MudText>(29);
                                timing.AddComponentParameter(30, "Typo", Typo.body2);
                                timing.AddComponentParameter(31, "Style", "font-weight:400");
                                timing.AddAttribute(32, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.OpenElement(33, "b");
                                    // The custom TimeSpan format needs escaped colons to print
                                    // them as literals, and hh is the hours part without days, so
                                    // a duration of 1:05:09 prints as 01:05:09.
                                    text.AddContent(34, CallDetails.Duration.ToString(@"hh\:mm\:ss"));
                                    text.CloseElement();
                                    text.AddContent(35, " | ");
                                    // The bold duration and the formatted start-to-end range are
                                    // separated by a literal " | ".
                                    text.AddContent(36, FormattedDuration);
                                }));
                                timing.CloseComponent();
                            }));
                            header.CloseComponent();
                        }));
                        body.CloseComponent();

                        body.OpenComponent<MudStack>(38);
                        body.AddComponentParameter(39, "Spacing", 0);
                        body.AddAttribute(40, "ChildContent", (RenderFragment)(summary =>
                        {
                            summary.OpenComponent<CallSummaryPaper>(41);
                            // The null-conditional passes a null id to the summary when no
                            // collection is set, while CollectionCallLinks below receives the
                            // collection object itself.
                            summary.AddComponentParameter(42, "KnowledgeCollectionId", CurrentKnowledgeCollection?.Id);
                            summary.AddComponentParameter(43, "ServerCallId", CallDetails.ServerCallId);
                            // HideEmptySummary is set to true for the summary paper in this card.
                            summary.AddComponentParameter(44, "HideEmptySummary", true);
                            summary.CloseComponent();

                            summary.OpenComponent<CollectionCallLinks>(46);
                            summary.AddComponentParameter(47, "KnowledgeCollection", CurrentKnowledgeCollection);
                            summary.AddComponentParameter(48, "CallDetails", CallDetails);
                            summary.CloseComponent();
                        }));
                        body.CloseComponent();

                        // Notes appear only when the view model allows them and the raw
                        // EndOfCallNotes is non-empty; the shown text is EndOfCallNotesDisplayText
                        // rather than the raw field.
                        if (viewModel.CanShowEndOfCallNotes && !string.IsNullOrEmpty(CallDetails.EndOfCallNotes))
                        {
                            body.OpenComponent<ExpandableText>(49);
                            body.AddComponentParameter(50, "Text", CallDetails.EndOfCallNotesDisplayText);
                            // Collapsed to three lines, with whitespace preserved, so long notes
                            // do not stretch the card.
                            body.AddComponentParameter(51, "NumCollapsedLines", 3);
                            body.AddComponentParameter(52, "ShowWhiteSpace", true);
                            body.CloseComponent();
                        }

                        body.OpenComponent<MudStack>(53);
                        body.AddComponentParameter(54, "Row", true);
                        body.AddComponentParameter(55, "Justify", (Justify?)Justify.SpaceBetween);
                        body.AddComponentParameter(56, "AlignItems", (AlignItems?)AlignItems.Center);
                        body.AddAttribute(57, "ChildContent", (RenderFragment)(footer =>
                        {
                            // With SpaceBetween on the footer row, either the media strip or the
                            // spacer fills the left side so the avatar always sits at the right
                            // end.
                            if (ImagesCount > 0 || VideosCount > 0)
                            {
                                footer.OpenComponent<MudStack>(58);
                                footer.AddComponentParameter(59, "Row", true);
                                footer.AddComponentParameter(60, "Spacing", 1);
                                footer.AddComponentParameter(61, "Justify", (Justify?)Justify.FlexStart);
                                footer.AddAttribute(62, "ChildContent", (RenderFragment)(media =>
                                {
                                    if (ImagesCount > 0)
                                    {
                                        media.OpenComponent<MudStack>(63);
                                        media.AddComponentParameter(64, "Row", true);
                                        media.AddComponentParameter(65, "Spacing", 1);
                                        media.AddAttribute(66, "ChildContent", (RenderFragment)(images =>
                                        {
                                            images.OpenComponent<MudIcon>(67);
                                            images.AddComponentParameter(68, "Icon", ImageIcon);
                                            images.AddComponentParameter(69, "Style", IconStyle);
                                            images.CloseComponent();

                                            images.OpenComponent<MudText>(71);
                                            images.AddAttribute(72, "ChildContent", (RenderFragment)(text => text.AddContent(73, ImagesCount)));
                                            images.CloseComponent();
                                        }));
                                        media.CloseComponent();
                                    }

                                    if (VideosCount > 0)
                                    {
                                        media.OpenComponent<MudStack>(74);
                                        media.AddComponentParameter(75, "Row", true);
                                        media.AddComponentParameter(76, "Spacing", 1);
                                        media.AddAttribute(77, "ChildContent", (RenderFragment)(videos =>
                                        {
                                            videos.OpenComponent<MudIcon>(78);
                                            videos.AddComponentParameter(79, "Icon", VideoIcon);
                                            videos.AddComponentParameter(80, "Style", IconStyle);
                                            videos.CloseComponent();

                                            videos.OpenComponent<MudText>(82);
                                            videos.AddAttribute(83, "ChildContent", (RenderFragment)(text => text.AddContent(84, VideosCount)));
                                            videos.CloseComponent();
                                        }));
                                        media.CloseComponent();
                                    }
                                }));
                                footer.CloseComponent();
                            }
                            else
                            {
                                footer.OpenComponent<MudSpacer>(85);
                                footer.CloseComponent();
                            }

                            footer.OpenComponent<NOWAvatar>(86);
                            footer.AddComponentParameter(87, "Contact", FirstParticipant);
                            // Counts CallDetails.Participants after skipping one when a first
                            // participant exists, e.g. five participants with a first contact
                            // shown gives 4, and with an empty CallParticipants list nothing is
                            // skipped and gives 5.
                            footer.AddComponentParameter(88, "AdditionalUsersCount", CallDetails.Participants.Skip(FirstParticipant != null ? 1 : 0).Count());
                            footer.CloseComponent();
                        }));
                        body.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // Registers usage tracking under "collection" with the path "details" then "callCard",
            // and binds the injected view model as this component's binding context.
            InitializeTracking("collection", new string[] { "details", "callCard" });

            SetBindingContext(viewModel);
        }

        public void Dispose()
        {
            base.Dispose();
        }

        protected override void OnParametersSet()
        {
            // Runs before each render that follows a parameter change, so every view-model read in
            // BuildRenderTree sees this card's call rather than an earlier one.
            viewModel.CurrentCallDetails = CallDetails;
        }

        private void ShowCallDetailsDrawer()
        {
            // Close any open KC drawers if we're on the full view. 
            // In the preview mode, it means the drawer is already 
            // open and we don't need to close it first.
            if (!PreviewMode)
            {
                drawerManager.CloseOpenKCDrawers();
            }

            // Opens the details drawer for this collection and call in both modes; only the
            // closing step depends on PreviewMode.
            drawerManager.OpenKCCallDetailsDrawer(CurrentKnowledgeCollection, CallDetails);
        }
    }
}
