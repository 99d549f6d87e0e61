/*
 * Renders a form with a meeting ID field and a button that runs the view model's SetMeetingCommand
 * with that ID and a null second argument. The typed ID is kept in a private field through the
 * field's ValueChanged callback, which also triggers a re-render. On each render the button is
 * disabled unless the same command's CanExecute accepts the current ID. OnInitialized sets up
 * tracking and the binding context before the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class JoinMeetingRoomInput : NowComponent, IDisposable
{
    [Inject] IDialogService dialogService { get; set; }
    /// <summary>
    /// Injected, and the only service the handlers and the enabled check call.
    /// </summary>
    [Inject] IJoinMeetingViewModel joinMeetingViewModel { get; set; }

    /// <summary>
    /// Starts empty. Both the enabled check and the click handler read it directly, so they always
    /// use the same value.
    /// </summary>
    private string _meetingId = String.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h5);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Join ACS Room Meeting")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.OpenComponent<MudTextField<string>>(4);
        builder.AddComponentParameter(5, "id", BuildId("meetingId"));
        builder.AddComponentParameter(6, "Label", "Meeting ID");
        builder.AddComponentParameter(7, "Value", _meetingId);
        // The setter runs inside an event callback bound to this component, which causes the
        // re-render that refreshes the button's Disabled value.
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _meetingId = value));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n");
        builder.OpenComponent<MudButton>(10);
        builder.AddComponentParameter(11, "id", BuildId("joinRoomButton"));
        builder.AddComponentParameter(12, "Class", "mt-2");
        builder.AddComponentParameter(13, "Variant", Variant.Filled);
        builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowJoinMeetingDialog));
        // Recomputed on each render from the current _meetingId, so the button's state follows
        // edits to the field.
        builder.AddComponentParameter(15, "Disabled", !CanJoinMeeting());
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Join Meeting")));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("debugComponents", new[] { "joinMeetingRoomInput" });
        SetBindingContext(joinMeetingViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Runs SetMeetingCommand with the current meeting ID and a null second argument, the same pair
    /// that CanJoinMeeting checks.
    /// </summary>
    private void ShowJoinMeetingDialog()
    {
        joinMeetingViewModel.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(_meetingId, null));
    }

    /// <summary>
    /// Builds a new SetMeetingParameters on every call, so the check always sees the current field
    /// value.
    /// </summary>
    private bool CanJoinMeeting()
    {
        return joinMeetingViewModel.SetMeetingCommand.CanExecute(new SetMeetingParameters(_meetingId, null));
    }
}
