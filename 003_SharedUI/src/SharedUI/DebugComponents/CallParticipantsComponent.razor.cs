/*
 * Renders a debug view of the call's participants from the injected participants view model. Three
 * status lines come first: pin and screen share are shown as active when their stream is not null,
 * spotlight when SpotlightedStreams holds at least one entry. Below them a MudStack holds a
 * Collection of ParticipantStreamInfo, and the item template prints twelve fields for each
 * participant on one flex row. Rows for participants that are neither local nor a screen share
 * also embed CallRemoteSpotlightControls for that participant's UserId. OnInitialized sets the
 * view model as binding context before the first render.
 */
using System;
using System.Linq;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class CallParticipantsComponent : NowComponent, IDisposable
{
    /// <summary>
    /// Filled by dependency injection before OnInitialized; null! only silences the nullable
    /// warning.
    /// </summary>
    [Inject]
    private IParticipantsViewModel participantsViewModel { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are constant literals so Blazor can diff frames across renders; the gaps
    /// between them are allowed, but they must stay unique and increasing within each builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h4>Call Participants</h4>");

        builder.OpenElement(1, "p");
        builder.AddMarkupContent(2, "<b>IsPinActive:</b> ");
        // AddContent turns the bool into text through ToString, so this prints True or False.
        builder.AddContent(3, participantsViewModel.PinnedStream != null);
        builder.CloseElement();

        builder.OpenElement(5, "p");
        builder.AddMarkupContent(6, "<b>IsScreenShareActive:</b> ");
        builder.AddContent(7, participantsViewModel.ScreenShareStream != null);
        builder.CloseElement();

        builder.OpenElement(9, "p");
        builder.AddMarkupContent(10, "<b>IsSpotlightActive:</b> ");
        // Example: with zero spotlighted streams Any() returns false and the line reads False;
        // with one or more it reads True.
        builder.AddContent(11, participantsViewModel.SpotlightedStreams.Any());
        builder.CloseElement();

        builder.OpenComponent<MudStack>(13);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudText>(15);
            stackBuilder.AddComponentParameter(16, "Typo", Typo.h6);
            stackBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(18, "Remote Participants");
            }));
            stackBuilder.CloseComponent();

            stackBuilder.OpenComponent<Collection<ParticipantStreamInfo>>(20);
            // The list is read from the view model each time the tree is built.
            stackBuilder.AddComponentParameter(21, "Items", participantsViewModel.ParticipantStreamInfos);
            // Fragment given to the Collection as EmptyResults, a centred h5 message.
            stackBuilder.AddComponentParameter(22, "EmptyResults", (RenderFragment)(emptyBuilder =>
            {
                emptyBuilder.OpenComponent<MudText>(23);
                emptyBuilder.AddComponentParameter(24, "Class", "mt-10");
                emptyBuilder.AddComponentParameter(25, "Align", Align.Center);
                emptyBuilder.AddComponentParameter(26, "Typo", Typo.h5);
                emptyBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddMarkupContent(28, "No participants.");
                }));
                emptyBuilder.CloseComponent();
            }));
            // Template taking one ParticipantStreamInfo; the labels go in as raw markup through
            // AddMarkupContent, while every value goes through AddContent and is text-encoded, so
            // a DisplayName containing markup shows as plain text.
            stackBuilder.AddComponentParameter(29, "ItemTemplate", (RenderFragment<ParticipantStreamInfo>)(participantInfo => itemBuilder =>
            {
                itemBuilder.OpenComponent<MudPaper>(30);
                itemBuilder.AddComponentParameter(31, "Class", "d-flex flex-row align-center gap-2");
                itemBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenComponent<MudText>(33);
                    paperBuilder.AddComponentParameter(34, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(36, "<b>DominantSpeakerRank:</b> ");
                        textBuilder.AddContent(37, participantInfo.DominantSpeakerRank);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(39);
                    paperBuilder.AddComponentParameter(40, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(42, "<b>IsLocal:</b> ");
                        textBuilder.AddContent(43, participantInfo.IsLocal);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(45);
                    paperBuilder.AddComponentParameter(46, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(48, "<b>IsRendering:</b> ");
                        // A participant with no VideoStreamInfo shows False here rather than
                        // failing on the null.
                        textBuilder.AddContent(49, participantInfo.VideoStreamInfo?.IsRendering ?? false);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(51);
                    paperBuilder.AddComponentParameter(52, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(54, "<b>IsScreenShare:</b> ");
                        textBuilder.AddContent(55, participantInfo.IsScreenShare);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(57);
                    paperBuilder.AddComponentParameter(58, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(60, "<b>IsSpotlighted:</b> ");
                        textBuilder.AddContent(61, participantInfo.IsSpotlighted);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(63);
                    paperBuilder.AddComponentParameter(64, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(65, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(66, "<b>IsPinned:</b> ");
                        textBuilder.AddContent(67, participantInfo.IsPinned);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(69);
                    paperBuilder.AddComponentParameter(70, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(72, "<b>DisplayName:</b> ");
                        textBuilder.AddContent(73, participantInfo.DisplayName);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(75);
                    paperBuilder.AddComponentParameter(76, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(77, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(78, "<b>UserId:</b> ");
                        textBuilder.AddContent(79, participantInfo.UserId);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(81);
                    paperBuilder.AddComponentParameter(82, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(84, "<b>IsMuted:</b> ");
                        textBuilder.AddContent(85, participantInfo.IsMuted);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(87);
                    paperBuilder.AddComponentParameter(88, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(89, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(90, "<b>IsSpeaking:</b> ");
                        textBuilder.AddContent(91, participantInfo.IsSpeaking);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(93);
                    paperBuilder.AddComponentParameter(94, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(95, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(96, "<b>State:</b> ");
                        textBuilder.AddContent(97, participantInfo.State);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(99);
                    paperBuilder.AddComponentParameter(100, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(101, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(102, "<b>VideoStreamId:</b> ");
                        // Both a missing VideoStreamInfo and a null VideoStreamId print the
                        // literal none, so the two cases look the same in this view.
                        textBuilder.AddContent(103, participantInfo.VideoStreamInfo?.VideoStreamId ?? "none");
                    }));
                    paperBuilder.CloseComponent();

                    // Example: a local participant, or any screen-share entry, gets no spotlight
                    // buttons; a remote camera participant does.
                    if (!participantInfo.IsLocal && !participantInfo.IsScreenShare)
                    {
                        paperBuilder.OpenComponent<CallRemoteSpotlightControls>(104);
                        // The embedded controls build their spotlight parameters from this UserId,
                        // so each row's buttons act on its own participant.
                        paperBuilder.AddComponentParameter(105, "RemoteParticipantUserId", participantInfo.UserId);
                        paperBuilder.CloseComponent();
                    }
                }));
                itemBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Runs once before the first render, so the binding context is in place before
        // BuildRenderTree reads the view model.
        InitializeTracking("debugComponents", "callParticipants");
        SetBindingContext(participantsViewModel);
    }

    /// <summary>
    /// Hides the base Dispose; because the class re-lists IDisposable, disposal through that
    /// interface reaches this method, which forwards to the base.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }
}
