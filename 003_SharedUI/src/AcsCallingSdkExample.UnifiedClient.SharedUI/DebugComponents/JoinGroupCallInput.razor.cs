/*
 * Renders a form for joining a group call: two text fields for a group ID and a topic, and a
 * button. The button's enabled state comes from the view model's JoinGroupCallCommand.CanExecute,
 * evaluated on every render. Clicking executes the same command with parameters built from the
 * current field values. Because the input callbacks re-render the component, the button's enabled
 * state follows the typed text as it changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class JoinGroupCallInput : NowComponent, IDisposable
{
    /// <summary>
    /// Injected. It supplies both the command that runs on click and the CanExecute check that
    /// gates the button.
    /// </summary>
    [Inject] IJoinMeetingViewModel joinMeetingViewModel { get; set; }

    private string _groupId = String.Empty;
    private string _groupTopic = String.Empty;
    /// <summary>
    /// Passed as the third constructor argument wherever JoinGroupCallParameters is built in this
    /// component.
    /// </summary>
    private bool _withVideo = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h5);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Join Group Call")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        // Value and ValueChanged together give two-way binding: the setter stores the typed text,
        // and the following render passes it back as Value.
        builder.OpenComponent<MudTextField<string>>(4);
        builder.AddComponentParameter(5, "id", BuildId("groupId"));
        builder.AddComponentParameter(6, "Label", "ACS Group ID");
        builder.AddComponentParameter(7, "Value", _groupId);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _groupId = value));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n");
        builder.OpenComponent<MudTextField<string>>(10);
        builder.AddComponentParameter(11, "id", BuildId("groupTopic"));
        builder.AddComponentParameter(12, "Label", "Group Topic (used for chat)");
        builder.AddComponentParameter(13, "Value", _groupTopic);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _groupTopic = value));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n");
        builder.OpenComponent<MudButton>(16);
        builder.AddComponentParameter(17, "id", BuildId("joinGroupCallBtn"));
        builder.AddComponentParameter(18, "Class", "mt-2");
        builder.AddComponentParameter(19, "Variant", Variant.Filled);
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, JoinGroupCallAsync));
        // Evaluated on every render, so the enabled state reflects the field values at that moment
        // and not at initialization.
        builder.AddComponentParameter(21, "Disabled", !CanJoinGroupCall());
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Join Group Call")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Registers tracking and binds the view model once, before the first render builds the button
    /// that reads the command.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("debugComponents", new[] { "joinGroupCallInput" });
        SetBindingContext(joinMeetingViewModel);

    }

    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// The parameter object here is built from the same fields and constants as in
    /// CanJoinGroupCall, so the click runs with exactly the values that enabled the button.
    /// </summary>
    private async Task JoinGroupCallAsync()
    {
        await joinMeetingViewModel.JoinGroupCallCommand.ExecuteAsync(new JoinGroupCallParameters(_groupId, _groupTopic, _withVideo, true));
    }

    /// <summary>
    /// Builds a new parameter object on each call, so the check always sees the current ID, topic
    /// and flag values. Whether empty strings pass is decided by the command.
    /// </summary>
    private bool CanJoinGroupCall()
    {
        return joinMeetingViewModel.JoinGroupCallCommand.CanExecute(new JoinGroupCallParameters(_groupId, _groupTopic, _withVideo, true));
    }
}
