/*
 * Renders the call stage. Each render first rebuilds which streams go to the main grid, the
 * horizontal strip and the floating card, then builds the markup from those fields.
 * LayoutParticipants is the only method that writes the list and featured fields, so
 * BuildRenderTree must call it before any render fragment reads them. When screen share, pinned or
 * spotlighted streams exist they take the grid. Otherwise remote streams with video take it, and
 * the local stream goes to the strip, a floating card or the grid depending on mobile layout and
 * content focus. A fullscreen participant or a meeting waiting room replaces the normal stage.
 */
namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout
{
    using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
    using Selrodex.UnifiedClient.SharedUI.Pages;
    using Selrodex.UnifiedClient.ViewModels.Call;
    using Selrodex.UnifiedClient.ViewModels.Models.Call;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using MudBlazor;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ParticipantsGallery : NowComponent, IDisposable
    {
        /// <summary>
        /// Read only for IsContentFocused in LayoutParticipants. An ancestor must cascade it under
        /// this name, or the null-forgiving default makes the first render throw.
        /// </summary>
        [CascadingParameter(Name = "CallPage")]
        public Call CallPage { get; set; } = null!;
        [Inject]
        private IParticipantsViewModel participantsViewModel { get; set; } = null!;

        private const string GalleryClass = "d-flex flex-column gap-2";
        private const string PaddingClass = " pa-2";
        /// <summary>
        /// Cleared and refilled in place on every layout pass, so the paginated children receive
        /// the same list instances on each render.
        /// </summary>
        private List<ParticipantStreamInfo> _gridParticipants = new List<ParticipantStreamInfo>();
        private List<ParticipantStreamInfo> _horizontalGalleryParticipants = new List<ParticipantStreamInfo>();
        /// <summary>
        /// Starts padded. LayoutParticipants drops the padding while a participant is fullscreen.
        /// </summary>
        private string _galleryClass = GalleryClass + PaddingClass;
        /// <summary>
        /// Each featured slot holds at most one stream, and all three are reset to null at the
        /// start of every layout pass.
        /// </summary>
        private ParticipantStreamInfo? _gridFeaturedParticipant;
        private ParticipantStreamInfo? _horizontalGalleryFeaturedParticipant;
        private ParticipantStreamInfo? _floatingFeaturedParticipant;
        /// <summary>
        /// Reads _horizontalGalleryParticipants, so it is only meaningful once LayoutParticipants
        /// has filled that list in the current pass. It is true on mobile when the local stream has
        /// no video and the strip is empty.
        /// </summary>
        private bool _hideLocalParticipant
        {
            get
            {
                return LayoutViewModel.IsMobile && participantsViewModel.LocalParticipantStream?.VideoStreamInfo is null && _horizontalGalleryParticipants.Count == 0;
            }
        }
        /// <summary>
        /// On mobile the strip grows from 20% to 30% once it holds at least one full page. For
        /// example, with a breakpoint limit of 4, four or more streams give 30%.
        /// </summary>
        private string _horizontalGalleryHeight
        {
            get
            {
                return LayoutViewModel.IsMobile && _horizontalGalleryParticipants.Count >= ParticipantGalleryHelper.GetMaxHorizontalGalleryItems(LayoutViewModel.CurrentBreakpoint) ? "30%" : "20%";
            }
        }
        /// <summary>
        /// True for a meeting with nothing to stage: no remote, spotlighted, screen share or pinned
        /// stream.
        /// </summary>
        private bool ShowMeetingWaitingRoom
        {
            get
            {
                return participantsViewModel.IsMeeting &&
                !participantsViewModel.RemoteParticipantStreams.Any() &&
                !participantsViewModel.SpotlightedStreams.Any() &&
                participantsViewModel.ScreenShareStream is null &&
                participantsViewModel.PinnedStream is null;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Must run first, because every fragment below and _galleryClass read the fields it
            // sets.
            LayoutParticipants();

            // A meeting counts as having participants even with no remotes, so the waiting room
            // can show. A non-meeting call with no remote streams falls through to the spinner
            // even while connected.
            bool hasParticipants = participantsViewModel.RemoteParticipantStreams.Any() || participantsViewModel.IsMeeting;
            bool isCallActive = participantsViewModel.CallState != CallState.Disconnecting &&
                                participantsViewModel.CallState != CallState.Disconnected;

            if (hasParticipants && isCallActive)
            {
                // Sequence numbers 0–45 are distinct fixed literals across all render methods of
                // this class. Keep them constant so Blazor's diff can match frames between
                // renders.
                builder.OpenComponent<MudPaper>(0);
                builder.AddComponentParameter(1, "Elevation", 0);
                builder.AddComponentParameter(2, "Square", true);
                builder.AddComponentParameter(3, "Class", _galleryClass);
                builder.AddComponentParameter(4, "Height", "100%");
                builder.AddComponentParameter(5, "Width", "100%");
                builder.AddComponentParameter(6, "Style", "background-color: #F5F5F5;");
                builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderGalleryContent);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DisconnectingSpinner>(45);
                builder.CloseComponent();
            }
        }

        private void RenderGalleryContent(RenderTreeBuilder builder)
        {
            ParticipantStreamInfo? fullscreenParticipant = participantsViewModel.FullscreenParticipantStreamInfo;
            // A fullscreen participant replaces the stage and the caption area entirely.
            if (fullscreenParticipant is not null)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "style", "height:100%;");
                // Keying by the participant makes Blazor rebuild the card instead of reusing it
                // when a different participant goes fullscreen.
                builder.SetKey(fullscreenParticipant.Key);
                builder.OpenComponent<ParticipantCard>(10);
                builder.AddComponentParameter(11, "ParticipantStreamInfo", fullscreenParticipant);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenComponent<MudPaper>(12);
            builder.AddComponentParameter(13, "Elevation", 0);
            builder.AddComponentParameter(14, "Square", true);
            builder.AddComponentParameter(15, "Class", "d-flex flex-column gap-2 flex-grow-1 relative");
            builder.AddComponentParameter(16, "Width", "100%");
            builder.AddComponentParameter(17, "Style", "min-height: 0; background-color: transparent;");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)RenderStageContent);
            builder.CloseComponent();

            // The caption area sits below the stage paper, so it shares the vertical flex column
            // with it.
            builder.OpenComponent<ParticipantsGalleryBottomCaptionArea>(44);
            builder.CloseComponent();
        }

        private void RenderStageContent(RenderTreeBuilder builder)
        {
            // The waiting room replaces the grid, the strip and the floating card.
            if (ShowMeetingWaitingRoom)
            {
                builder.OpenComponent<MeetingWaitingRoom>(19);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudPaper>(20);
            builder.AddComponentParameter(21, "Elevation", 0);
            builder.AddComponentParameter(22, "Square", true);
            builder.AddComponentParameter(23, "Class", "flex-grow-1");
            builder.AddComponentParameter(24, "Style", "min-height: 0; background-color: transparent;");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)RenderGrid);
            builder.CloseComponent();

            // The strip renders only when it has a featured stream or at least one listed stream.
            if (_horizontalGalleryFeaturedParticipant is not null || _horizontalGalleryParticipants.Any())
            {
                builder.OpenComponent<MudPaper>(30);
                builder.AddComponentParameter(31, "Elevation", 0);
                builder.AddComponentParameter(32, "Square", true);
                builder.AddComponentParameter(33, "Class", "flex-none");
                builder.AddComponentParameter(34, "Height", _horizontalGalleryHeight);
                builder.AddComponentParameter(35, "Width", "100%");
                builder.AddComponentParameter(36, "Style", "background-color: transparent;");
                builder.AddAttribute(37, "ChildContent", (RenderFragment)RenderHorizontalGallery);
                builder.CloseComponent();
            }

            // LayoutParticipants sets a floating card only when the strip is empty on a non-mobile
            // layout.
            if (_floatingFeaturedParticipant is not null)
            {
                builder.OpenComponent<FloatingParticipantCard>(42);
                builder.AddComponentParameter(43, "FeaturedParticipant", _floatingFeaturedParticipant);
                builder.CloseComponent();
            }
        }

        private void RenderGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PaginatedParticipantsGrid>(26);
            builder.AddComponentParameter(27, "FeaturedParticipant", _gridFeaturedParticipant);
            builder.AddComponentParameter(28, "ParticipantStreamInfos", _gridParticipants);
            // Uses the same breakpoint limit that LayoutParticipants used to cap the grid lists.
            builder.AddComponentParameter(29, "ItemsPerPage", ParticipantGalleryHelper.GetMaxGridItems(LayoutViewModel.CurrentBreakpoint));
            builder.CloseComponent();
        }

        private void RenderHorizontalGallery(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PaginatedHorizontalGallery>(38);
            builder.AddComponentParameter(39, "FeaturedParticipant", _horizontalGalleryFeaturedParticipant);
            builder.AddComponentParameter(40, "ParticipantStreamInfos", _horizontalGalleryParticipants);
            builder.AddComponentParameter(41, "VisibleParticipantLimit", ParticipantGalleryHelper.GetMaxHorizontalGalleryItems(LayoutViewModel.CurrentBreakpoint));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", new[] { "gridLayout", "participantsGallery" });
            SetBindingContext(participantsViewModel);
            StartProcessingBreakpointChanges(null);
        }

        /// <summary>
        /// Because the class lists IDisposable again, disposal through the interface resolves to
        /// this method, which only forwards to the base.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        private void LayoutParticipants()
        {
            _gridParticipants.Clear();
            _horizontalGalleryParticipants.Clear();
            _horizontalGalleryFeaturedParticipant = null;
            _gridFeaturedParticipant = null;
            _floatingFeaturedParticipant = null;
            // Both limits depend on the current breakpoint, so a breakpoint change alters the
            // layout on the next render.
            int maxGridItems = ParticipantGalleryHelper.GetMaxGridItems(LayoutViewModel.CurrentBreakpoint);
            int maxHorizontalGalleryItems = ParticipantGalleryHelper.GetMaxHorizontalGalleryItems(LayoutViewModel.CurrentBreakpoint);
            bool hasStagedStreams =
                participantsViewModel.ScreenShareStream is not null ||
                participantsViewModel.PinnedStream is not null ||
                participantsViewModel.SpotlightedStreams.Any();
            // True only in content-focused mode when some video exists: screen share, local video
            // or any remote video. When true, remote streams without video and the local card
            // without video are left off the stage.
            bool hasRemoteVideo = CallPage.IsContentFocused &&
                               (participantsViewModel.ScreenShareStream is not null
                                || participantsViewModel.LocalParticipantStream?.VideoStreamInfo is not null
                                || participantsViewModel.RemoteParticipantStreams.FirstOrDefault(s => s.VideoStreamInfo is not null) is not null);

            if (hasStagedStreams)
            {
                int numHighPriorityStreamsInHorizontalGallery = 0;
                // A local stream that is neither pinned nor spotlighted becomes the strip's
                // featured item. Decrementing the limit reserves its slot.
                if (participantsViewModel.LocalParticipantStream is not null && participantsViewModel.LocalParticipantStream.IsPinned == false && participantsViewModel.LocalParticipantStream.IsSpotlighted == false && !hasRemoteVideo)
                {
                    _horizontalGalleryFeaturedParticipant = participantsViewModel.LocalParticipantStream;
                    maxHorizontalGalleryItems--;
                }

                if (participantsViewModel.PinnedStream is not null)
                {
                    // The pinned stream owns the grid alone. Screen share and spotlights move to
                    // the strip as high-priority streams.
                    _gridParticipants.Add(participantsViewModel.PinnedStream);
                    if (participantsViewModel.ScreenShareStream is not null)
                    {
                        _horizontalGalleryParticipants.Add(participantsViewModel.ScreenShareStream);
                        numHighPriorityStreamsInHorizontalGallery++;
                    }
                    if (participantsViewModel.SpotlightedStreams.Any())
                    {
                        int maxSpotlightedStreams = CalculateAdjustedDominateSpeakerRankGroupSize(maxHorizontalGalleryItems, numHighPriorityStreamsInHorizontalGallery);
                        // Pinned spotlights are excluded because the pinned one is already in the
                        // grid. Example: limit 6, local featured gives 5, and a screen share makes
                        // the count 1, so 5 − 1 = 4 spotlight slots.
                        List<ParticipantStreamInfo> spotlightedParticipantsInGallery = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(participantsViewModel.SpotlightedStreams.FindAll(x => !x.IsPinned), maxSpotlightedStreams);
                        _horizontalGalleryParticipants.AddRange(spotlightedParticipantsInGallery);
                        // Adds the full spotlighted count, including any pinned one, not the
                        // number actually placed.
                        numHighPriorityStreamsInHorizontalGallery += participantsViewModel.SpotlightedStreams.Count;
                    }
                }
                else
                {
                    if (participantsViewModel.ScreenShareStream is not null)
                    {
                        // Screen share and spotlights share the grid. The spotlights alone are
                        // capped at maxGridItems.
                        _gridParticipants.Add(participantsViewModel.ScreenShareStream);
                    }
                    if (participantsViewModel.SpotlightedStreams.Any())
                    {
                        var spotlightedParticipants = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(participantsViewModel.SpotlightedStreams, maxGridItems);
                        _gridParticipants.AddRange(spotlightedParticipants);
                    }
                    if (!hasRemoteVideo)
                    {
                        // The high-priority count is still zero here, so the size equals the
                        // (possibly decremented) strip limit.
                        int maxNormalStreams = CalculateAdjustedDominateSpeakerRankGroupSize(maxHorizontalGalleryItems, numHighPriorityStreamsInHorizontalGallery);
                        List<ParticipantStreamInfo> normalParticipantsInGallery = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(participantsViewModel.RemoteParticipantStreams.FindAll(x => !x.IsPinned && !x.IsSpotlighted && !x.IsScreenShare), maxNormalStreams);
                        _horizontalGalleryParticipants.AddRange(normalParticipantsInGallery);
                    }
                }
            }
            else
            {
                List<ParticipantStreamInfo> remoteParticipantsWithVideo = participantsViewModel.RemoteParticipantStreams.FindAll(x => x.VideoStreamInfo is not null);
                if (remoteParticipantsWithVideo.Count > 0)
                {
                    List<ParticipantStreamInfo> orderedParticipantsWithVideo = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(remoteParticipantsWithVideo, maxGridItems);
                    _gridParticipants.AddRange(orderedParticipantsWithVideo);

                    if (!hasRemoteVideo)
                    {
                        // The limit is reduced by one to leave room for the local stream, which is
                        // featured below whenever this strip is filled.
                        List<ParticipantStreamInfo> orderedParticipantsWithoutVideo = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(participantsViewModel.RemoteParticipantStreams.FindAll(x => x.VideoStreamInfo is null), maxHorizontalGalleryItems - 1);

                        _horizontalGalleryParticipants.AddRange(orderedParticipantsWithoutVideo);
                    }
                }
                else
                {
                    // In content focus with video but no remote video, remote streams are placed
                    // nowhere.
                    if (!hasRemoteVideo)
                    {
                        List<ParticipantStreamInfo> orderedParticipants = ParticipantGalleryHelper.OrderByDominantSpeakerRankGroup(participantsViewModel.RemoteParticipantStreams, maxGridItems);
                        _gridParticipants.AddRange(orderedParticipants);
                    }
                }
                // The local stream joins the strip on mobile or when the strip already has items;
                // otherwise it floats over the grid.
                if (!_hideLocalParticipant && !hasRemoteVideo)
                {
                    if (LayoutViewModel.IsMobile || _horizontalGalleryParticipants.Count > 0)
                    {
                        _horizontalGalleryFeaturedParticipant = participantsViewModel.LocalParticipantStream;
                    }
                    else
                    {
                        _floatingFeaturedParticipant = participantsViewModel.LocalParticipantStream;
                    }
                }
                else if (hasRemoteVideo)
                {
                    // In content focus the local stream appears only if it has video, and then as
                    // a grid tile.
                    if (participantsViewModel.LocalParticipantStream?.VideoStreamInfo is not null)
                    {
                        _gridParticipants.Add(participantsViewModel.LocalParticipantStream);
                    }
                }
            }

            // Runs after layout, so the fullscreen check here matches the fullscreen branch in
            // RenderGalleryContent.
            _galleryClass = GalleryClass + (participantsViewModel.FullscreenParticipantStreamInfo is null ? PaddingClass : "");
        }

        private int CalculateAdjustedDominateSpeakerRankGroupSize(int maxHorizontalGalleryItems, int numHighPriorityStreamsInHorizontalGallery)
        {
            // Fills the rest of the current strip page. For example, a limit of 5 with 2
            // high-priority streams gives 5 − 2 = 3, while 5 streams wrap to a full page of 5. A
            // zero limit makes the % throw DivideByZeroException.
            int minLowPriorityStreams = maxHorizontalGalleryItems - (numHighPriorityStreamsInHorizontalGallery % maxHorizontalGalleryItems);
            return minLowPriorityStreams;
        }
    }
}
