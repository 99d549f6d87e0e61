/*
 * Renders one call participant's tile by building the Blazor render tree by hand. A wrapping div
 * captures wheel and pointer input for zooming. Inside it, a MudCard body shows a buffering panel,
 * a video tile, a spotlighted image tile or an avatar, with annotation canvases behind the
 * VideoAnnotation policy, plus a control bar and speaking/local borders. Each parameter set
 * restyles the card and moves a ScalingMode callback to the current video stream view model.
 * Callbacks registered in OnInitialized feed video size, annotation sets, notifications and
 * full-screen changes into fields that rendering reads, and DisposeAsync removes them.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Annotation;
using Selrodex.UnifiedClient.SharedUI.Components.CallRecording;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared
{
    public class ParticipantCard : NowComponent, IAsyncDisposable
    {
        /// <summary>
        /// Emitted as raw markup at the start of every render. The border class makes the
        /// speaking/local outline a full-size absolute overlay with pointer-events off, so clicks
        /// and pointer gestures still reach the card beneath it.
        /// </summary>
        private const string ParticipantCardCss =
            "<style>\r\n" +
            "    .participant-avatar {\r\n" +
            "        height: auto !important;\r\n" +
            "        aspect-ratio: 1/1 !important;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .participant-card-container {\r\n" +
            "        height: 100%;\r\n" +
            "        width: 100%;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .participant-paper-container {\r\n" +
            "        display: flex;\r\n" +
            "        align-items: center;\r\n" +
            "        justify-content: center;\r\n" +
            "        height: 100%;\r\n" +
            "        width: 100%;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .participant-card-border {\r\n" +
            "        pointer-events: none;\r\n" +
            "        position: absolute;\r\n" +
            "        top: 0;\r\n" +
            "        left: 0;\r\n" +
            "        width: 100%;\r\n" +
            "        height: 100%;\r\n" +
            "        border-width: 3px;\r\n" +
            "    }\r\n" +
            "</style>\r\n\r\n";

        private const string CardBorderRadius = "border-radius: 8px;";
        /// <summary>
        /// Preview cards round only the top corners, so they can sit flush on whatever is rendered
        /// below them.
        /// </summary>
        private const string PreviewCardBorderRadius = "border-radius: 8px 8px 0px 0px;";
        /// <summary>
        /// Stacks an annotation canvas exactly over the tile that shares its relatively positioned
        /// container.
        /// </summary>
        private const string FullLayerStyle = "position: absolute; top: 0px; left: 0px; width: 100%; height: 100%;";
        private const string TileContainerStyle = "position: relative; width: 100%; height: 100%;";

        /// <summary>
        /// Shared by every card instance. Interlocked.Increment gives each new card a distinct
        /// value even when cards are built concurrently; for example, the third card created gets
        /// "3".
        /// </summary>
        private static int _containerIdCounter = 0;
        private readonly string _fallbackSpotlightImageId = System.Threading.Interlocked.Increment(ref _containerIdCounter).ToString();
        /// <summary>
        /// Nullable because the element reference is captured only once the div has rendered;
        /// OnAfterRenderAsync checks it before starting size tracking.
        /// </summary>
        private ElementReference? _participantCardMainContainer;
        private MudCard _participantCardContainer;
        private MudAvatar _participantAvatar;
        private AnnotationCanvas _canvas;
        /// <summary>
        /// A Guid suffix keeps the id unique when several cards are on the page. The same id links
        /// the VideoTile, the video annotation canvas and the JavaScript width query.
        /// </summary>
        private string _videoContainerId = "videoContainer" + Guid.NewGuid().ToString();
        private string _mudAvatarStyle;
        private string _participantCardStyle;
        /// <summary>
        /// Last measured card size. UpdateAvatarStyle compares against it so an unchanged size does
        /// not recompute the style or re-render.
        /// </summary>
        private double _participantCardContainerOffSetHeight = 0;
        private double _participantCardContainerOffSetWidth = 0;
        /// <summary>
        /// Kept in step from two sources: the video stream view model's ScalingMode callback and
        /// spotlight scaling notifications. Both canvases and the image tile receive it.
        /// </summary>
        private ScalingMode _scalingMode;
        /// <summary>
        /// The view model that currently holds this card's ScalingMode callback, or null when none
        /// is attached, so the callback can be removed from the same instance later.
        /// </summary>
        private IVideoStreamViewModel _videoStreamViewModel;
        /// <summary>
        /// Pointers currently down on the card, one entry per PointerId as last seen; pinch zoom
        /// acts only while exactly two are present.
        /// </summary>
        private List<PointerEventArgs> _pointerEventCache = new List<PointerEventArgs>();
        /// <summary>
        /// Distance between the two pinch pointers at the previous move. The value -1 means there
        /// is no baseline yet, so the first move of a pinch only records a distance and does not
        /// zoom.
        /// </summary>
        private double _prevDiff = -1;

        [Inject]
        private ISnackbar participantCardSnackBar { get; set; }

        [Inject]
        private IAnnotationCanvasViewModel annotationCanvasViewModel { get; set; }

        [Inject]
        private IParticipantsViewModel participantsViewModel { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        [Parameter]
        public ParticipantStreamInfo ParticipantStreamInfo { get; set; }

        [Parameter]
        public bool AcceptClickEvents { get; set; }

        [Parameter]
        public bool IsPreviewCard { get; set; }

        [Parameter]
        public bool ShowLocalParticipantBorder { get; set; }

        private string _spotlightImageId
        {
            // With the recording feature set on and a participant present, the id is stable per
            // user, e.g. "spotlightImage" plus the UserId. Otherwise it falls back to the
            // per-instance counter, e.g. "spotlightImage3".
            get { return "spotlightImage" + (participantsViewModel.IsSpotlightImageInCallRecordingFeatureSet && ParticipantStreamInfo != null ? ParticipantStreamInfo.UserId : _fallbackSpotlightImageId); }
        }

        /// <summary>
        /// Decides whether the control bar gets the spotlight image id or an empty string.
        /// </summary>
        private bool IsSpotlightedImageOnThisCard { get { return !string.IsNullOrEmpty(ParticipantStreamInfo?.SpotlightedImage?.SpotlightId); } }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, ParticipantCardCss);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "height: 100%; width: 100%;");
            // Scroll events are both default-prevented and stopped here, so they do not travel to
            // ancestor elements while the wheel is used for zoom.
            builder.AddEventPreventDefaultAttribute(3, "onscroll", true);
            builder.AddEventStopPropagationAttribute(4, "onscroll", true);
            // The legacy and the standard wheel events both go to the same handler.
            builder.AddAttribute(5, "onmousewheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnMouseWheel));
            builder.AddAttribute(6, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnMouseWheel));
            builder.AddAttribute(7, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerDown));
            builder.AddAttribute(8, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerMove));
            builder.AddAttribute(9, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
            // Pointer out, leave and cancel are treated like pointer up, so a finger that slides
            // off the card or is cancelled is dropped from the pinch cache instead of staying
            // there stale.
            builder.AddAttribute(10, "onpointerout", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
            builder.AddAttribute(11, "onpointerleave", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
            builder.AddAttribute(12, "onpointercancel", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
            // The captured element is used for size tracking after the first render and is passed
            // to the control bar as its ParentContainer.
            builder.AddElementReferenceCapture(13, element => _participantCardMainContainer = element);

            builder.OpenComponent<MudCard>(14);
            // On the first render the captured MudCard is still null, so GetId produces a fresh
            // Guid. Later renders reuse the card's FieldId when it is set.
            builder.AddComponentParameter(15, "id", GetId(_participantCardContainer));
            builder.AddComponentParameter(16, "Elevation", 0);
            builder.AddComponentParameter(17, "Class", "participant-card-container d-flex flex-column relative");
            builder.AddComponentParameter(18, "Style", _participantCardStyle);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)RenderCardBody);
            builder.AddComponentReferenceCapture(117, component => _participantCardContainer = (MudCard)component);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderCardBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCardContent>(20);
            builder.AddComponentParameter(21, "Class", "flex-1 pa-0");
            builder.AddComponentParameter(22, "Style", "min-height: 0; position: relative");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)RenderCardContent);
            builder.CloseComponent();

            // Overlays the control bar absolutely at the bottom-left of the card content rather
            // than below it.
            builder.OpenComponent<MudCardActions>(106);
            builder.AddComponentParameter(107, "Class", "absolute d-flex flex-wrap");
            builder.AddComponentParameter(108, "Style", "bottom: 0; left: 0; max-width: 100%; overflow:hidden;");
            builder.AddAttribute(109, "ChildContent", (RenderFragment)RenderControlBar);
            builder.CloseComponent();
        }

        private void RenderControlBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ParticipantControlBar>(110);
            builder.AddComponentParameter(111, "ParticipantStreamInfo", ParticipantStreamInfo);
            // Preview cards get a control bar without actions.
            builder.AddComponentParameter(112, "SupportActions", !IsPreviewCard);
            builder.AddComponentParameter(113, "OnAnnotationChanged", EventCallback.Factory.Create(this, OnAnnotationChanged));
            builder.AddComponentParameter(114, "CanvasViewModel", annotationCanvasViewModel);
            // The control bar gets the spotlight image id only when a spotlight is on this card,
            // matching the id the image tile and canvas use.
            builder.AddComponentParameter(115, "ImageId", IsSpotlightedImageOnThisCard ? _spotlightImageId : string.Empty);
            builder.AddComponentParameter(116, "ParentContainer", _participantCardMainContainer);
            // Keyed by participant so the control bar is recreated rather than reused when the
            // card switches to a different participant.
            builder.SetKey(ParticipantStreamInfo?.Key);
            builder.CloseComponent();
        }

        private void RenderCardContent(RenderTreeBuilder builder)
        {
            // Only a connected participant, or the local user waiting in the lobby, gets media.
            // For example, a remote participant who is ringing or is in the lobby sees the
            // buffering panel with the matching text.
            bool isConnected = ParticipantStreamInfo != null && ParticipantStreamInfo.State == ParticipantState.Connected;
            bool isLocalInLobby = ParticipantStreamInfo != null && ParticipantStreamInfo.IsLocal && ParticipantStreamInfo.State == ParticipantState.InLobby;

            if (!isConnected && !isLocalInLobby)
            {
                RenderBufferingPaper(builder);
                return;
            }

            // Chosen in this priority order: a rendering video, then a spotlighted image, then the
            // avatar. For example, a participant with video not rendering and a spotlight id set
            // gets the image tile.
            if (ParticipantStreamInfo?.VideoStreamInfo?.VideoStreamViewModel != null && ParticipantStreamInfo.VideoStreamInfo.IsRendering)
            {
                RenderVideoTile(builder);
            }
            else if (!string.IsNullOrEmpty(ParticipantStreamInfo?.SpotlightedImage?.SpotlightId))
            {
                RenderSpotlightImageTile(builder);
            }
            else
            {
                RenderAvatarPaper(builder);
            }

            // Overlays a 25px logo at the top-right for participants of the MicrosoftTeamsUser
            // kind, on top of whichever tile was chosen.
            if (ParticipantStreamInfo != null && ParticipantStreamInfo.Kind == ParticipantKind.MicrosoftTeamsUser)
            {
                builder.OpenComponent<MudImage>(86);
                builder.AddComponentParameter(87, "id", BuildId("teamsLogoImage"));
                builder.AddComponentParameter(88, "Src", "_content/Selrodex.UnifiedClient.SharedUI/images/MicrosoftTeams.png");
                builder.AddComponentParameter(89, "Style", "position: absolute; right: 8px; top: 8px");
                builder.AddComponentParameter(90, "Width", (int?)25);
                builder.AddComponentParameter(91, "Height", (int?)25);
                builder.CloseComponent();
            }

            // Outlines are left out in full screen. Outside it, a speaking local participant gets
            // both overlays, with the local one rendered second and so on top.
            if (!LayoutViewModel.IsFullScreen)
            {
                string borderRadius = IsPreviewCard ? PreviewCardBorderRadius : CardBorderRadius;
                if (ParticipantStreamInfo != null && ParticipantStreamInfo.IsSpeaking)
                {
                    builder.OpenElement(92, "div");
                    builder.AddAttribute(93, "class", "participant-card-border");
                    builder.AddAttribute(94, "style", "border-color: #1976D2;" + borderRadius);
                    builder.CloseElement();
                }
                if (ShowLocalParticipantBorder && ParticipantStreamInfo != null && ParticipantStreamInfo.IsLocal)
                {
                    builder.OpenElement(95, "div");
                    builder.AddAttribute(96, "class", "participant-card-border");
                    builder.AddAttribute(97, "style", "border-color: #161616;" + borderRadius);
                    builder.CloseElement();
                }
            }
        }

        private void RenderVideoTile(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "style", TileContainerStyle);

            builder.OpenComponent<VideoTile>(26);
            builder.AddComponentParameter(27, "Id", _videoContainerId);
            builder.AddComponentParameter(28, "OnVideoChanged", EventCallback.Factory.Create<bool>(this, OnVideoChanged));
            // The corner radius is passed to the tile as well, so the video clips to the same
            // rounded corners as the card; no radius is used in full screen.
            builder.AddComponentParameter(29, "BorderRadiusStyle", LayoutViewModel.IsFullScreen ? "" : IsPreviewCard ? PreviewCardBorderRadius + ";" : CardBorderRadius + ";");
            builder.AddComponentParameter(30, "VideoStreamViewModel", ParticipantStreamInfo.VideoStreamInfo.VideoStreamViewModel);
            builder.AddComponentParameter(31, "StreamPanZoomViewModel", ParticipantStreamInfo.StreamPanZoomViewModel);
            builder.AddComponentParameter(32, "EnableZoom", true);
            builder.CloseComponent();

            // The canvas is rendered only for users who satisfy the VideoAnnotation policy; the
            // authentication state context is not used.
            builder.OpenComponent<AuthorizeView>(34);
            builder.AddComponentParameter(35, "Policy", "VideoAnnotation");
            builder.AddAttribute(36, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderVideoAnnotationCanvas));
            builder.CloseComponent();

            // The recording status icon appears over the video only in mobile full screen.
            if (LayoutViewModel.IsMobileFullScreen)
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "style", "position: absolute; top: 0px; left: 0px; margin: 4px;");
                builder.OpenComponent<CallRecordingStatusIcon>(50);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The canvas sits over the video and shares its container id and pan/zoom view model, so
        /// annotations can follow the video's position and zoom.
        /// </summary>
        private void RenderVideoAnnotationCanvas(RenderTreeBuilder builder)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "style", FullLayerStyle);
            builder.OpenComponent<AnnotationCanvas>(39);
            builder.AddComponentParameter(40, "ViewModel", annotationCanvasViewModel);
            builder.AddComponentParameter(41, "UserId", ParticipantStreamInfo?.UserId);
            builder.AddComponentParameter(42, "VideoContainerId", _videoContainerId);
            // EnableInput adds a non-preview requirement to the same checks as EnableDrawing, so a
            // preview card gets drawing enabled but input disabled.
            builder.AddComponentParameter(43, "EnableInput", EnableVideoAnnotation);
            builder.AddComponentParameter(44, "EnableDrawing", DrawVideoAnnotation);
            builder.AddComponentParameter(45, "ScalingMode", _scalingMode);
            builder.AddComponentParameter(46, "StreamPanZoomViewModel", ParticipantStreamInfo?.StreamPanZoomViewModel);
            // The video and image canvases both capture into _canvas, so it refers to whichever
            // canvas was rendered last.
            builder.AddComponentReferenceCapture(47, component => _canvas = (AnnotationCanvas)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses _spotlightImageId, the same id given to the image canvas and the control bar, so
        /// all three point at one image element.
        /// </summary>
        private void RenderSpotlightImageTile(RenderTreeBuilder builder)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "style", TileContainerStyle);

            builder.OpenComponent<SpotlightImageTile>(53);
            builder.AddComponentParameter(54, "Id", _spotlightImageId);
            builder.AddComponentParameter(55, "OnVideoChanged", EventCallback.Factory.Create<bool>(this, OnVideoChanged));
            // SpotlightedImage is not null here because RenderCardContent picks this tile only
            // when its SpotlightId is non-empty.
            builder.AddComponentParameter(56, "SpotlightId", ParticipantStreamInfo.SpotlightedImage.SpotlightId);
            builder.AddComponentParameter(57, "ScalingMode", _scalingMode);
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(59);
            builder.AddComponentParameter(60, "Policy", "VideoAnnotation");
            builder.AddAttribute(61, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderImageAnnotationCanvas));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Unlike the video canvas, this one gets no pan/zoom view model and is tied to the image
        /// by ImageId instead of a video container.
        /// </summary>
        private void RenderImageAnnotationCanvas(RenderTreeBuilder builder)
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "style", FullLayerStyle);
            builder.OpenComponent<AnnotationCanvas>(64);
            builder.AddComponentParameter(65, "ViewModel", annotationCanvasViewModel);
            builder.AddComponentParameter(66, "UserId", ParticipantStreamInfo?.UserId);
            builder.AddComponentParameter(67, "ImageId", _spotlightImageId);
            builder.AddComponentParameter(68, "EnableInput", EnableImageAnnotation);
            builder.AddComponentParameter(69, "EnableDrawing", DrawImageAnnotation);
            builder.AddComponentParameter(70, "ScalingMode", _scalingMode);
            builder.AddComponentReferenceCapture(71, component => _canvas = (AnnotationCanvas)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderAvatarPaper(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(72);
            builder.AddComponentParameter(73, "Class", "participant-paper-container");
            // Preview and normal cards get different corner radii and background colours behind
            // the avatar.
            builder.AddComponentParameter(74, "Style", IsPreviewCard ? PreviewCardBorderRadius + "; background-color: #003963" : CardBorderRadius + "; background-color: #A9A9A9");
            builder.AddAttribute(75, "ChildContent", (RenderFragment)RenderAvatar);
            builder.CloseComponent();
        }

        private void RenderAvatar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAvatar>(76);
            // Same id rule as the card: a fresh Guid until the avatar reference has been captured.
            builder.AddComponentParameter(77, "id", GetId(_participantAvatar));
            builder.AddComponentParameter(78, "Style", _mudAvatarStyle);
            builder.AddComponentParameter(79, "Class", "participant-avatar");
            builder.AddAttribute(80, "ChildContent", (RenderFragment)RenderAvatarContent);
            builder.AddComponentReferenceCapture(85, component => _participantAvatar = (MudAvatar)component);
            builder.CloseComponent();
        }

        private void RenderAvatarContent(RenderTreeBuilder builder)
        {
            // A profile picture takes priority. Without one, the display name's initials are
            // shown; with no display name, the content is null and nothing is shown.
            if (!string.IsNullOrEmpty(ParticipantStreamInfo?.ProfilePicture))
            {
                builder.OpenComponent<MudImage>(81);
                builder.AddComponentParameter(82, "Src", ParticipantStreamInfo.ProfilePicture);
                builder.AddComponentParameter(83, "Class", "rounded-circle");
                builder.CloseComponent();
                return;
            }
            builder.AddContent(84, ParticipantStreamInfo?.DisplayName?.Initials());
        }

        private void RenderBufferingPaper(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(98);
            builder.AddComponentParameter(99, "Class", "participant-paper-container");
            // Prepends the card's computed style so the buffering panel keeps the same radius and
            // pointer behaviour as the card.
            builder.AddComponentParameter(100, "style", _participantCardStyle + (IsPreviewCard ? "background-color: var(--mud-palette-appbar-background);" : "background-color: var(--mud-palette-gray-light);"));
            builder.AddAttribute(101, "ChildContent", (RenderFragment)RenderBuffering);
            builder.CloseComponent();
        }

        private void RenderBuffering(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Buffering>(102);
            builder.AddComponentParameter(103, "TextColor", "white");
            // The text depends on the participant state; see GetBufferingText.
            builder.AddComponentParameter(104, "BufferingText", GetBufferingText());
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("call", "shared", "participantCard");
            base.StartProcessingBreakpointChanges(null);
            // Each registration here has a matching removal in DisposeAsync. Adding one without a
            // removal would leave the view models calling back into a disposed card.
            annotationCanvasViewModel.RegisterPropertyChangedCallback(nameof(AnnotationCanvasViewModel.VideoSize), HandleVideoSizeChanged);
            participantsViewModel.RegisterPropertyChangedCallback(nameof(IParticipantsViewModel.AnnotationsViewModel), HandleAnnotationsViewModelChanged);
            participantsViewModel.NotificationRaised += HandleParticipantsNotificationRaised;
            LayoutViewModel.RegisterPropertyChangedCallback(nameof(LayoutViewModel.IsFullScreen), SetParticipantStyle);
        }

        /// <summary>
        /// IAsyncDisposable implementation
        /// </summary>
        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // Teardown order: release the video stream callback, remove the view-model callbacks
            // and the event handler, detach the canvas view model from the annotations view model,
            // dispose it, then dispose the base component.
            DisconnectVideoStreamViewModelEvents();
            annotationCanvasViewModel.RemovePropertyChangedCallback(nameof(AnnotationCanvasViewModel.VideoSize), HandleVideoSizeChanged);
            participantsViewModel.RemovePropertyChangedCallback(nameof(IParticipantsViewModel.AnnotationsViewModel), HandleAnnotationsViewModelChanged);
            participantsViewModel.NotificationRaised -= HandleParticipantsNotificationRaised;
            // Null-conditional because the annotations view model may not have been assigned yet.
            participantsViewModel.AnnotationsViewModel?.RemoveViewModel(annotationCanvasViewModel);
            if (annotationCanvasViewModel != null)
            {
                await annotationCanvasViewModel.DisposeAsync();
            }
            LayoutViewModel.RemovePropertyChangedCallback(nameof(LayoutViewModel.IsFullScreen), SetParticipantStyle);
            Dispose();
        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter set. It restyles the card, moves the ScalingMode callback to
            // the current stream view model, and copies that view model's scaling mode so the
            // first render already uses it.
            SetParticipantStyle();
            ConnectVideoStreamViewModelEvents();
            if (ParticipantStreamInfo?.VideoStreamInfo?.VideoStreamViewModel != null)
            {
                if (ParticipantStreamInfo.VideoStreamInfo.VideoStreamViewModel.ScalingMode != _scalingMode)
                {
                    _scalingMode = ParticipantStreamInfo.VideoStreamInfo.VideoStreamViewModel.ScalingMode;
                }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Size tracking can start only after the first render, when the element reference
            // exists. Later resizes call UpdateAvatarStyle.
            if (firstRender)
            {
                if (_participantCardMainContainer!=null) {
                    await StartProcessingSizeChangesAsync((ElementReference)_participantCardMainContainer, UpdateAvatarStyle);
                }
            }
            if (ParticipantStreamInfo != null)
            {
                // After every render, the video container's width is measured through the
                // JavaScript function GetElementWidth and stored on the participant info.
                ParticipantStreamInfo.VideoElementWidth = await JS.InvokeAsync<int>("GetElementWidth", _videoContainerId);
            }
            // The canvas is refreshed only when a spotlighted image has content.
            if (_canvas != null)
            {
                if (!string.IsNullOrEmpty(ParticipantStreamInfo?.SpotlightedImage?.Image))
                {
                    await _canvas.RefreshAsync();
                }
            }
            // Calling this again after render does not loop, because SetParticipantStyle
            // re-renders only when the style string actually changed.
            SetParticipantStyle();
        }

        private void ConnectVideoStreamViewModelEvents()
        {
            // When the stream view model changed, including when it became null, the old callback
            // is removed first. The second check then attaches to the new one. For example, A to B
            // detaches A and attaches B; A to A does nothing.
            if (ParticipantStreamInfo?.VideoStreamInfo?.VideoStreamViewModel != _videoStreamViewModel)
            {
                DisconnectVideoStreamViewModelEvents();
            }
            if (ParticipantStreamInfo?.VideoStreamInfo?.VideoStreamViewModel != null && _videoStreamViewModel == null)
            {
                _videoStreamViewModel = ParticipantStreamInfo.VideoStreamInfo.VideoStreamViewModel;
                _videoStreamViewModel.RegisterPropertyChangedCallback(nameof(IVideoStreamViewModel.ScalingMode), OnScalingModeChanged);
            }
        }

        private void DisconnectVideoStreamViewModelEvents()
        {
            if (_videoStreamViewModel != null)
            {
                _videoStreamViewModel.RemovePropertyChangedCallback(nameof(IVideoStreamViewModel.ScalingMode), OnScalingModeChanged);
                // Clearing the field is what lets ConnectVideoStreamViewModelEvents attach to the
                // next view model.
                _videoStreamViewModel = null;
            }
        }

        private void OnScalingModeChanged()
        {
            // Reads the mode from the current parameter's view model rather than from the
            // notifier, then re-renders.
            if (ParticipantStreamInfo?.VideoStreamInfo?.VideoStreamViewModel != null)
            {
                _scalingMode = ParticipantStreamInfo.VideoStreamInfo.VideoStreamViewModel.ScalingMode;
                StateHasChanged();
            }
        }

        private void OnMouseWheel(WheelEventArgs args)
        {
            if (ParticipantStreamInfo?.StreamPanZoomViewModel != null)
            {
                //DeltaY < 0 means the mouse wheel is scrolled forward. DeltaY > 0 means the mouse wheel is scrolled backapp.
                if (args.DeltaY < 0)
                {
                    ParticipantStreamInfo.StreamPanZoomViewModel.ZoomInCommand.Execute(false);
                }
                else if (args.DeltaY > 0)
                {
                    ParticipantStreamInfo.StreamPanZoomViewModel.ZoomOutCommand.Execute(false);
                }
            }
        }

        private void OnPointerDown(PointerEventArgs args)
        {
            // Preview cards skip all pointer handling, so their pinch cache never fills.
            if (!IsPreviewCard)
                HandlePointerDownPinchZoom(args);
        }

        private void OnPointerMove(PointerEventArgs args)
        {
            if (!IsPreviewCard)
                HandlePointerMovePinchZoom(args);
        }

        private void OnPointerUp(PointerEventArgs args)
        {
            if (!IsPreviewCard)
                HandlePointerUpPinchZoom(args);
        }

        private void HandleVideoSizeChanged()
        {
            // The ratio is stored only when both dimensions are nonzero, which avoids dividing by
            // zero. The double cast keeps the fraction; for example, 1280 by 720 gives about
            // 1.778.
            if (ParticipantStreamInfo != null)
            {
                if (annotationCanvasViewModel.VideoSize.Width != 0)
                {
                    if (annotationCanvasViewModel.VideoSize.Height != 0)
                    {
                        ParticipantStreamInfo.VideoAspectRatio = (annotationCanvasViewModel.VideoSize.Width / (double)annotationCanvasViewModel.VideoSize.Height);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the AnnotationsViewModel property changes. The set id is the spotlight id,
        /// else the user id, else Strings.Unknown; screen shares use the SharedScreen type and
        /// others use Camera. The local participant creates the set and remote ones look it up. For
        /// example, remote camera user "u1" with no spotlight gives GetSet(Camera, "u1"). The
        /// canvas view model is registered even without participant info.
        /// </summary>
        private async void HandleAnnotationsViewModelChanged()
        {
            if (participantsViewModel.AnnotationsViewModel != null)
            {
                if (ParticipantStreamInfo != null)
                {
                    string setId = (ParticipantStreamInfo.SpotlightedImage?.SpotlightId) ?? ParticipantStreamInfo.UserId ?? Strings.Unknown;
                    AnnotationSetTypeDM setType = ParticipantStreamInfo.IsScreenShare ? AnnotationSetTypeDM.SharedScreen : AnnotationSetTypeDM.Camera;

                    if (ParticipantStreamInfo.IsLocal)
                    {
                        await annotationCanvasViewModel.CreateSetAsync(setType, setId);
                    }
                    else
                    {
                        annotationCanvasViewModel.GetSet(setType, setId);
                    }
                }

                participantsViewModel.AnnotationsViewModel.AddViewModel(annotationCanvasViewModel);
            }
        }

        private void HandlePointerDownPinchZoom(PointerEventArgs args)
        {
            // Each pointer down is appended to the cache; moves then update the entry by
            // PointerId.
            _pointerEventCache.Add(args);
        }

        private void HandlePointerMovePinchZoom(PointerEventArgs args)
        {
            // Pinch zoom applies only to spotlighted participants that have a pan/zoom view model.
            // Outside that case, move events do not update cached coordinates.
            if (ParticipantStreamInfo?.StreamPanZoomViewModel != null && ParticipantStreamInfo.IsSpotlighted)
            {
                // The latest coordinates replace the cached entry for this pointer, so the
                // distance below uses current positions.
                int index = _pointerEventCache.FindIndex(cachedArgs => cachedArgs.PointerId == args.PointerId);
                if (index > -1)
                {
                    _pointerEventCache[index] = args;
                }
                // Exactly two pointers are required; with three or more on the card, no pinch
                // distance is computed.
                if (_pointerEventCache.Count == 2)
                {
                    double currDiff = CalculateDistance(_pointerEventCache[0].ClientX, _pointerEventCache[0].ClientY, _pointerEventCache[1].ClientX, _pointerEventCache[1].ClientY);
                    // For example, a previous distance of 100 and a current one of 120 zooms in,
                    // 90 zooms out, and 100 does nothing. Each move issues at most one command,
                    // and the current distance becomes the next baseline.
                    if (_prevDiff > 0)
                    {
                        if (currDiff > _prevDiff)
                        {
                            //Pinching Out(zooming up)
                            ParticipantStreamInfo.StreamPanZoomViewModel.ZoomInCommand.Execute(true);

                        }
                        if (currDiff < _prevDiff)
                        {
                            //Puinching In(zooming down)
                            ParticipantStreamInfo.StreamPanZoomViewModel.ZoomOutCommand.Execute(true);
                        }
                    }
                    _prevDiff = currDiff;
                }
            }
        }

        private void HandlePointerUpPinchZoom(PointerEventArgs args)
        {
            // Removes every cache entry for this pointer. With fewer than two left, the baseline
            // resets, so the next pinch starts by only measuring.
            _pointerEventCache.RemoveAll(cachedArgs => cachedArgs.PointerId == args.PointerId);
            if (_pointerEventCache.Count < 2)
            {
                _prevDiff = -1;
            }
        }

        /// <summary>
        /// Gets the distance between the first points x,y coordinates and the second points x,y coordinates
        /// </summary>
        private double CalculateDistance(double firstPointX, double firstPointY, double secondPointX, double secondPointY)
        {
            // For example, points (0,0) and (3,4) give 3 and 4 here and a distance of 5.
            var distanceX = Math.Abs(firstPointX - secondPointX);
            var distanceY = Math.Abs(firstPointY - secondPointY);

            return Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
        }

        private void OnVideoChanged(bool created)
        {
            // Tells the canvas whether the tile's video now exists, re-rendering only when a
            // canvas has been captured.
            if (_canvas != null)
            {
                _canvas.HasVideo = created;
                StateHasChanged();
            }
        }

        private void OnAnnotationChanged()
        {
            // Re-renders the card when the control bar reports an annotation change.
            StateHasChanged();
        }

        /// <summary>
        /// Builds the card style from three inputs. Non-clickable cards disable pointer events, and
        /// preview ones keep a top-only radius. Outside full screen, the Contains check adds the
        /// full 8px radius only if no radius is there yet, so a non-clickable preview keeps its
        /// top-only corners. Overflow is always hidden.
        /// </summary>
        private void SetParticipantStyle()
        {
            string style = "";
            if (!AcceptClickEvents)
            {
                style = "pointer-events: none;";
                if (IsPreviewCard)
                {
                    style += "border-radius: 8px 8px 0px 0px;"; //per requirements
                }
            }
            else
            {
                style = "";
            }

            if (!LayoutViewModel.IsFullScreen)//border-radius is causing the portait mode to lose the black when in fullscreen MUVLHED-13954
            {
                if ((style.Contains("border-radius") == false))
                {
                    style += "border-radius: 8px;";
                }
            }
            style += "; overflow: hidden;";
            // The card re-renders only when the resulting style differs from the stored one. This
            // method also runs from the IsFullScreen callback and after each render.
            if (style != _participantCardStyle)
            {
                _participantCardStyle = style;
                InvokeStateHasChanged();
            }
        }

        private bool IsParticipantFullScreen => participantsViewModel.FullscreenParticipantStreamInfo != null && ParticipantStreamInfo != null && participantsViewModel.FullscreenParticipantStreamInfo.Key == ParticipantStreamInfo.Key;

        /// <summary>
        /// Input needs a non-preview card plus a rendering video from a participant whose IsAcsUser
        /// flag is set; drawing needs the same except the preview check.
        /// </summary>
        private bool EnableVideoAnnotation => !IsPreviewCard && (ParticipantStreamInfo != null && ParticipantStreamInfo.IsAcsUser && ParticipantStreamInfo.VideoStreamInfo?.VideoStreamViewModel != null && ParticipantStreamInfo.VideoStreamInfo.IsRendering);

        private bool DrawVideoAnnotation => (ParticipantStreamInfo != null && ParticipantStreamInfo.IsAcsUser && ParticipantStreamInfo?.VideoStreamInfo?.VideoStreamViewModel != null && ParticipantStreamInfo.VideoStreamInfo.IsRendering);

        /// <summary>
        /// Image input and drawing both need a spotlighted image with content; input also excludes
        /// preview cards.
        /// </summary>
        private bool EnableImageAnnotation => !IsPreviewCard && (ParticipantStreamInfo != null && !string.IsNullOrEmpty(ParticipantStreamInfo.SpotlightedImage?.Image));

        private bool DrawImageAnnotation => ParticipantStreamInfo != null && !string.IsNullOrEmpty(ParticipantStreamInfo?.SpotlightedImage?.Image);

        /// <summary>
        /// Picks the image rule when a spotlight is on this card and the video rule otherwise.
        /// </summary>
        private bool EnableAnnotation => !IsSpotlightedImageOnThisCard ? EnableVideoAnnotation : EnableImageAnnotation;

        private void UpdateAvatarStyle()
        {
            // ResizeElementRect holds the size reported by the resize tracking started after the
            // first render.
            var height = (int)ResizeElementRect.Height;
            var width = (int)ResizeElementRect.Width;

            // A zero size, such as a hidden card, is ignored, and so is a size equal to the last
            // one handled.
            if ((height > 0) && (width > 0))
            {
                if ((height != _participantCardContainerOffSetHeight) || (width != _participantCardContainerOffSetWidth))
                {
                    // The avatar is 40% of the shorter side and its font 40% of that, each rounded
                    // up. For example, 300 by 200 gives a min of 200, an 80px avatar and a 32px
                    // font; 250 by 151 gives 60.4, so 61px, and 24.4, so 25px.
                    var minSize = Math.Min(width, height);
                    var imageWidth = (int)Math.Ceiling(0.40d * minSize);
                    var fontSize = (int)Math.Ceiling(0.4d * imageWidth);
                    _mudAvatarStyle = $"width: {imageWidth}px !important; font-size: {fontSize}px !important;";
                    StateHasChanged();
                    _participantCardContainerOffSetHeight = height;
                    _participantCardContainerOffSetWidth = width;
                }
            }
        }

        /// <summary>
        /// Reuses the component's FieldId when one is set; otherwise each call returns a new Guid,
        /// so the id changes between renders until then.
        /// </summary>
        private string GetId(MudComponentBase mudComponent) => mudComponent != null && !string.IsNullOrEmpty(mudComponent?.FieldId) ? mudComponent.FieldId : Guid.NewGuid().ToString();

        private string GetBufferingText()
        {
            // InLobby, Ringing and Disconnected get their own texts and any other state shows
            // Connecting. Without participant info the text is empty.
            if (ParticipantStreamInfo != null)
            {
                if (ParticipantStreamInfo.State == ParticipantState.InLobby)
                    return Strings.InLobby;
                else if (ParticipantStreamInfo.State == ParticipantState.Ringing)
                    return Strings.Ringing;
                else if (ParticipantStreamInfo.State == ParticipantState.Disconnected)
                    return Strings.Disconnecting;
                else
                    return Strings.Connecting;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Handles two notification codes and ignores the rest.
        /// </summary>
        private void HandleParticipantsNotificationRaised(NotificationArgs<ParticipantsCodeDM, object> args)
        {
            switch (args.Code)
            {
                case ParticipantsCodeDM.SpotlightedImageScalingModeChanged:
                    var streamInfo = args.Payload as ParticipantStreamInfo;
                    // Applies the new scaling mode only when the notification's spotlight id
                    // matches this card's, so other cards showing different images are unaffected.
                    if (streamInfo?.SpotlightedImage != null && ParticipantStreamInfo?.SpotlightedImage != null && streamInfo.SpotlightedImage.SpotlightId == ParticipantStreamInfo.SpotlightedImage.SpotlightId)
                    {
                        _scalingMode = streamInfo.SpotlightedImage.ScalingMode;
                        InvokeStateHasChanged();
                    }
                    break;
                case ParticipantsCodeDM.StreamPanZoomUnavailable:
                    // These settings are written to the injected snackbar's shared Configuration
                    // rather than to this one message, so they also apply to later snackbars; the
                    // warning stays visible for 7000 ms.
                    participantCardSnackBar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                    participantCardSnackBar.Configuration.SnackbarVariant = Variant.Filled;
                    participantCardSnackBar.Configuration.ShowCloseIcon = true;
                    participantCardSnackBar.Configuration.VisibleStateDuration = 7000;
                    var severity = Severity.Warning;
                    participantCardSnackBar.Add(Strings.PanZoomFeatureUnavailable, severity);
                    break;
            }
        }
    }
}
