/*
 * Renders a form with a Teams meeting link field and a join button. The typed link is stored in a
 * private field through ValueChanged, which also triggers a re-render. On each render the button
 * is disabled unless the view model's JoinTeamsMeetingCommand accepts the link, with a null second
 * argument and both flags false. Clicking runs the view model's SetTeamsMeetingCommand with the
 * link and a null second argument. OnInitialized registers tracking and binds the view model
 * before the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class JoinTeamsMeetingInput : NowComponent, IDisposable
{
    [Inject] IDialogService Dialog { get; set; }
    /// <summary>
    /// Injected. It supplies both the command that decides whether the button is enabled and the
    /// command that runs on click.
    /// </summary>
    [Inject] IJoinMeetingViewModel joinMeetingViewModel { get; set; }

    /// <summary>
    /// Holds the link exactly as typed, starting empty. No trimming or parsing happens in this
    /// component.
    /// </summary>
    private string _teamsMeetingLink = String.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h5);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Join Teams Meeting")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.OpenComponent<MudTextField<string>>(4);
        builder.AddComponentParameter(5, "id", BuildId("teamsLink"));
        builder.AddComponentParameter(6, "Label", "Teams Meeting Link");
        builder.AddComponentParameter(7, "Value", _teamsMeetingLink);
        // The setter is the only writer of _teamsMeetingLink. Because the callback is bound to
        // this component, each change is followed by a render that re-evaluates the button's
        // Disabled parameter.
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _teamsMeetingLink = value));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n");
        builder.OpenComponent<MudButton>(10);
        builder.AddComponentParameter(11, "id", BuildId("joinBtn"));
        builder.AddComponentParameter(12, "Class", "mt-2");
        builder.AddComponentParameter(13, "Variant", Variant.Filled);
        builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowJoinTeamsMeetingDialog));
        // Evaluated during each render, so the result reflects the link in the field at that
        // moment.
        builder.AddComponentParameter(15, "Disabled", !CanJoinTeamsMeeting());
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Join Teams Meeting")));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("debugComponents", new[] { "joinTeamsMeetingInput" });
        SetBindingContext(joinMeetingViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Passes the current link and a null second argument to SetTeamsMeetingCommand.
    /// </summary>
    private void ShowJoinTeamsMeetingDialog()
    {
        joinMeetingViewModel.SetTeamsMeetingCommand.ExecuteAsync(new SetTeamsMeetingParameters(_teamsMeetingLink, null));
    }

    /// <summary>
    /// Builds new parameters on each call from the current link, a null second argument and two
    /// false flags, and returns the command's answer unchanged.
    /// </summary>
    private bool CanJoinTeamsMeeting()
    {
        return joinMeetingViewModel.JoinTeamsMeetingCommand.CanExecute(new JoinTeamsMeetingParameters(_teamsMeetingLink, null, false, false));
    }
}
