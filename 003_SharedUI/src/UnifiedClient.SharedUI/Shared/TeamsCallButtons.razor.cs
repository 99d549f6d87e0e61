/*
 * Shows Teams call actions for a single TeamsId, driven by the injected contacts action view
 * model. On each render IsCallActive picks the mode: during a call, a single button adds the
 * contact as a participant; otherwise two buttons start a video call or a voice call. Each
 * button's enabled state comes from the matching command's CanExecute, and each click goes to that
 * command's Execute. Both build a fresh parameter object from the same id and video flag, so the
 * enabling rules live entirely in the view model. The view model is handed to SetBindingContext
 * during initialization.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class TeamsCallButtons : NowComponent, IDisposable
{
    private const string AddCallIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 15.5c-1.25 0-2.45-.2-3.57-.57-.35-.11-.74-.03-1.02.24l-2.2 2.2c-2.83-1.44-5.15-3.75-6.59-6.59l2.2-2.21c.28-.26.36-.65.25-1C8.7 6.45 8.5 5.25 8.5 4c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1 0 9.39 7.61 17 17 17 .55 0 1-.45 1-1v-3.5c0-.55-.45-1-1-1zM21 6h-3V3h-2v3h-3v2h3v3h2V8h3z\"/>";

    private const string VideoCallIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10.5V7c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4z\"/>";

    private const string VoiceCallIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6.62 10.79c1.44 2.83 3.76 5.14 6.59 6.59l2.2-2.2c.27-.27.67-.36 1.02-.24 1.12.37 2.33.57 3.57.57.55 0 1 .45 1 1V20c0 .55-.45 1-1 1-9.39 0-17-7.61-17-17 0-.55.45-1 1-1h3.5c.55 0 1 .45 1 1 0 1.25.2 2.45.57 3.57.11.35.03.74-.25 1.02l-2.2 2.2z\"/>";

    [Parameter]
    public string TeamsId { get; set; } = string.Empty;

    [Inject]
    private IContactsActionViewModel contactsActionsViewModel { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The branch is re-chosen on every render, so the buttons swap between add-participant and
        // start-call as the call state changes, each keeping its own element ids and sequence
        // numbers.
        if (contactsActionsViewModel.IsCallActive)
        {
            // This value drives the badge's disabled look; the button inside asks the command
            // again for its own Disabled parameter.
            var addDisabled = !CanAddParticipant(TeamsId);

            builder.OpenComponent<TeamsIconBadge>(0);
            builder.AddComponentParameter(1, "Disabled", addDisabled);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(badge =>
            {
                badge.OpenComponent<MudIconButton>(3);
                badge.AddComponentParameter(4, "id", BuildId("addTeamsParticipantBtn"));
                badge.AddComponentParameter(5, "Size", Size.Small);
                badge.AddComponentParameter(6, "Class", "px-0");
                badge.AddComponentParameter(7, "Icon", AddCallIcon);
                // The handler lambda reads TeamsId when clicked, not when rendered, so it uses the
                // current parameter value. Passing this as the receiver makes Blazor re-render
                // this component after the handler runs.
                badge.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddParticipant(TeamsId)));
                badge.AddComponentParameter(9, "Disabled", !CanAddParticipant(TeamsId));
                badge.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<TeamsIconBadge>(10);
            // Video and voice availability are checked separately, with withVideo true here and
            // false for the second button. This lets the view model enable one without the other.
            builder.AddComponentParameter(11, "Disabled", !CanStartCall(TeamsId, true));
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(badge =>
            {
                badge.OpenComponent<MudIconButton>(13);
                badge.AddComponentParameter(14, "id", BuildId("startTeamsCallBtnWithVideo"));
                badge.AddComponentParameter(15, "Size", Size.Small);
                badge.AddComponentParameter(16, "Class", "px-0");
                badge.AddComponentParameter(17, "Icon", VideoCallIcon);
                badge.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCall(TeamsId, true)));
                badge.AddComponentParameter(19, "Disabled", !CanStartCall(TeamsId, true));
                badge.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<TeamsIconBadge>(21);
            builder.AddComponentParameter(22, "Disabled", !CanStartCall(TeamsId, false));
            builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(badge =>
            {
                badge.OpenComponent<MudIconButton>(24);
                badge.AddComponentParameter(25, "id", BuildId("startTeamsCallBtnNoVideo"));
                badge.AddComponentParameter(26, "Size", Size.Small);
                badge.AddComponentParameter(27, "Class", "px-0");
                badge.AddComponentParameter(28, "Icon", VoiceCallIcon);
                badge.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCall(TeamsId, false)));
                badge.AddComponentParameter(30, "Disabled", !CanStartCall(TeamsId, false));
                badge.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new[] { "teamsCallButtons" });

        // Must run after injection, which is guaranteed in OnInitialized, because every render
        // dereferences contactsActionsViewModel.
        SetBindingContext(contactsActionsViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Execute is invoked directly, without checking CanExecute first; the disabled state set
    /// during rendering is what keeps the button from firing when the command is not available.
    /// </summary>
    private void StartCall(string teamsId, bool withVideo)
    {
        contactsActionsViewModel.StartCallCommand.Execute(new StartCallParameters(teamsId, withVideo));
    }

    /// <summary>
    /// A new StartCallParameters is built per query, so every check reflects only the id and video
    /// flag passed in, with no cached result.
    /// </summary>
    private bool CanStartCall(string teamsId, bool withVideo)
    {
        return contactsActionsViewModel.StartCallCommand.CanExecute(new StartCallParameters(teamsId, withVideo));
    }

    private void AddParticipant(string teamsId)
    {
        contactsActionsViewModel.AddTeamsParticipantCommand.Execute(new AddParticipantParameters(teamsId));
    }

    /// <summary>
    /// Mirrors CanStartCall for the add-participant command; it has no video flag because adding is
    /// keyed on the id alone.
    /// </summary>
    private bool CanAddParticipant(string teamsId)
    {
        return contactsActionsViewModel.AddTeamsParticipantCommand.CanExecute(new AddParticipantParameters(teamsId));
    }
}
