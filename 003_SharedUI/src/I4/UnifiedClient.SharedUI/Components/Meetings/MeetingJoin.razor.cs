/*
 * Renders a panel where the user pastes a meeting link and joins that meeting. Typing stores the
 * link in _meetingLink and clears any alert that is showing. The Join button stays disabled while
 * the link is blank or the join view model is busy. On click, the link is first resolved to a
 * meeting id through the view model; if that fails, a Teams link is passed on as it is. Either
 * success closes the open drawers, and anything else shows an error alert. After each render the
 * container's top offset is read through JavaScript, so the panel's height fills the rest of the
 * viewport.
 */
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Selrodex.UnifiedClient.SharedUI.Components.Meetings
{
    public class MeetingJoin : NowComponent, IDisposable
    {
        [Inject]
        IDrawerManager drawerManager { get; set; } = default!;

        [Inject]
        IDialogService dialogService { get; set; } = default!;

        [Inject]
        IJoinMeetingViewModel joinMeetingViewModel { get; set; } = default!;

        [Inject]
        Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Holds the current alert state. A failed join replaces it with a new instance, and Reset
        /// is called when the user edits the link or closes the alert.
        /// </summary>
        AlertNotificationHelper _notification = new();
        /// <summary>
        /// Pixel offset of the container from the top of the page, read in OnAfterRenderAsync. It
        /// stays 0 until the first render has finished.
        /// </summary>
        int _containerTop = 0;
        string? _meetingLink;
        /// <summary>
        /// Worked example: if ViewportHeightStr were 100vh and the container top were 64, the paper
        /// height becomes calc(100vh - 64px), so the panel ends at the bottom of the viewport.
        /// </summary>
        string _containerHeight => $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";

        /// <summary>
        /// The outer paper's id is the one OnAfterRenderAsync passes to the JavaScript lookup, so
        /// both places must use the same BuildId argument.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "id", BuildId("meetingJoinContainer"));
            builder.AddComponentParameter(2, "Height", _containerHeight);
            builder.AddComponentParameter(3, "Class", "d-flex flex-column");
            builder.AddComponentParameter(4, "Outlined", false);
            builder.AddComponentParameter(5, "Elevation", 0);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudStack>(0);
                paper.AddComponentParameter(1, "Class", "flex-fill");
                paper.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderStackContent);
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers are grouped in blocks (0, 10, 20, 30). This keeps the field, spacer and
        /// button at stable positions in the render diff whether or not the conditional alert is
        /// emitted.
        /// </summary>
        void RenderStackContent(RenderTreeBuilder stack)
        {
            // A null helper counts as hidden.
            if (_notification?.Visible ?? false)
            {
                stack.OpenComponent<MudAlert>(0);
                stack.AddComponentParameter(1, "Class", "mx-4 my-2 pa-2");
                stack.AddComponentParameter(2, "Severity", _notification.Severity);
                stack.AddComponentParameter(3, "Variant", Variant.Filled);
                stack.AddComponentParameter(4, "ShowCloseIcon", true);
                // The callback is created with this component as receiver, so the component
                // re-renders after Reset runs and the alert disappears.
                stack.AddComponentParameter(5, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => _notification.Reset()));
                stack.AddComponentParameter(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, _notification?.Text)));
                stack.CloseComponent();
            }

            stack.OpenComponent<MudField>(10);
            stack.AddComponentParameter(11, "Label", Strings.PasteLink);
            stack.AddComponentParameter(12, "Variant", Variant.Outlined);
            stack.AddComponentParameter(13, "InnerPadding", false);
            stack.AddComponentParameter(14, "Class", "ma-0 pt-2 px-4 flex-initial");
            stack.AddComponentParameter(15, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<MudTextField<string>>(0);
                field.AddComponentParameter(1, "id", BuildId("meetingLink"));
                field.AddComponentParameter(2, "Clearable", true);
                field.AddComponentParameter(3, "Underline", false);
                field.AddComponentParameter(4, "Margin", Margin.Dense);
                field.AddComponentParameter(5, "DebounceInterval", 200d);
                field.AddComponentParameter(6, "Placeholder", Strings.OnsightOrTeamsLink);
                field.AddComponentParameter(7, "Style", "margin-top:0px!important");
                field.AddComponentParameter(8, "Variant", Variant.Text);
                field.AddComponentParameter(9, "Text", _meetingLink);
                // The link is stored before JoinLinkChanged runs, so the next render sees the new
                // text and recomputes the Join button's disabled state. Because of the 200 ms
                // debounce, this fires only after the user pauses typing.
                field.AddComponentParameter(10, "TextChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    _meetingLink = value;
                    JoinLinkChanged(value);
                }));
                field.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<MudSpacer>(20);
            stack.CloseComponent();

            stack.OpenComponent<MudStack>(30);
            stack.AddComponentParameter(31, "Row", true);
            stack.AddComponentParameter(32, "Justify", (Justify?)Justify.FlexEnd);
            stack.AddComponentParameter(33, "Class", "ma-4 flex-initial");
            stack.AddComponentParameter(34, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<MudButton>(0);
                buttons.AddComponentParameter(1, "id", BuildId("joinButton"));
                buttons.AddComponentParameter(2, "Variant", Variant.Filled);
                buttons.AddComponentParameter(3, "Color", Color.Primary);
                buttons.AddComponentParameter(4, "Style", "background-color:var(--mud-palette-info-darken);");
                buttons.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, JoinButtonClickedAsync));
                // Evaluated on every render. A link that is only whitespace counts as empty.
                buttons.AddComponentParameter(6, "Disabled", string.IsNullOrWhiteSpace(_meetingLink) || joinMeetingViewModel.IsBusy);
                buttons.AddComponentParameter(7, "ChildContent", (RenderFragment)(button => button.AddContent(0, Strings.Join)));
                buttons.CloseComponent();
            }));
            stack.CloseComponent();
        }

        protected override void OnInitialized()
        {
            base.InitializeTracking("meetings", "join");
            SetBindingContext(joinMeetingViewModel);
            this.StartProcessingViewportSizeChanges();
        }
        public void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// The offset is read after every render, but only the first render forces another render.
        /// A later change in the offset takes effect the next time the component renders for some
        /// other reason.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            _containerTop = await JS.InvokeAsync<int>("GetTopOfElementById", BuildId("meetingJoinContainer"));
            if (firstRender)
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Any edit, including pressing the clear button, hides a previous invalid-link alert.
        /// </summary>
        void JoinLinkChanged(string value)
        {
            _notification?.Reset();
        }

        /// <summary>
        /// The whitespace check repeats the button's disabled rule. A resolved meeting id takes
        /// precedence; the Teams substring test runs only when GetMeetingId returns null or empty.
        /// If either command throws, the exception propagates, so the drawers stay open and no
        /// alert is set.
        /// </summary>
        async Task JoinButtonClickedAsync()
        {
            if (!string.IsNullOrWhiteSpace(_meetingLink))
            {
                bool joined = false;
                string meetingId = joinMeetingViewModel.GetMeetingId(_meetingLink);
                if (!string.IsNullOrEmpty(meetingId))
                {
                    await joinMeetingViewModel.SetMeetingCommand.ExecuteAsync(new SetMeetingParameters(meetingId, null));
                    joined = true;
                }
                else if (_meetingLink.Contains("teams.microsoft"))
                {
                    await joinMeetingViewModel.SetTeamsMeetingCommand.ExecuteAsync(new SetTeamsMeetingParameters(_meetingLink, null));
                    joined = true;
                }

                if (joined)
                {
                    await drawerManager.CloseOpenDrawersAsync();
                }
                else
                {
                    // A new helper replaces the old one instead of being changed in place. The
                    // re-render that follows the click handler then shows the alert.
                    _notification = new AlertNotificationHelper()
                    {
                        Visible = true,
                        Severity = Severity.Error,
                        Text = Strings.InvalidMeetingLink
                    };
                }
            }
        }
    }
}
