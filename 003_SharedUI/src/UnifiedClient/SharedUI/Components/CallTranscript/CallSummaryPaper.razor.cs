/*
 * Renders a collapsible, optionally editable call summary card for users who meet the
 * CallTranscription authorization policy. The summary itself lives in the injected transcript view
 * model. Each parameter update pushes the call identifiers and participants into that view model
 * and runs its status command. BuildRenderTree then picks between a loader, nothing, or the
 * summary paper, and the paper's header and body switch on the availability status, paragraph
 * count and edit flags. Edit mode is a two-step handoff: the edit flags force a re-render that
 * creates the text field, and OnAfterRenderAsync then fills it with the current paragraphs. Saving
 * passes the field's text to the view model's update command.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.CallTranscript;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using CallTranscriptSummaryStatus = Selrodex.UnifiedClient.ViewModels.Models.CallTranscript.CallTranscriptSummaryStatus;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallTranscript
{
    /// <summary>
    /// Subscribes to view model notifications in OnInitialized and unsubscribes in Dispose, so the
    /// handler is detached from the injected view model when the component goes away.
    /// </summary>
    public class CallSummaryPaper : NowComponent, IDisposable
    {
        [Inject]
        private ICallTranscriptViewModel callTranscriptViewModel { get; set; }

        [EditorRequired, Parameter]
        public string KnowledgeCollectionId { get; set; }

        [EditorRequired, Parameter]
        public string ServerCallId { get; set; }

        /// <summary>
        /// Copied by reference into the view model on each parameter update that carries both
        /// identifiers.
        /// </summary>
        [Parameter]
        public List<string> ParticipantUserIds { get; set; } = new List<string>();

        /// <summary>
        /// When true, the whole card is skipped if the summary has no paragraphs; see
        /// ShouldShowSummary.
        /// </summary>
        [Parameter]
        public bool HideEmptySummary { get; set; }

        /// <summary>
        /// Gates both the edit button and the handling of every view model notification.
        /// </summary>
        [Parameter]
        public bool AllowEditing { get; set; }

        /// <summary>
        /// Used for both the text field's counter and its MaxLength, so the counter's upper bound
        /// matches the input limit.
        /// </summary>
        private const int MaxSummaryCharacters = 10000;

        private const string SummaryIcon =
            "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n" +
            "<path d=\"M9.70088 14.8973L5.49023 19.9994V14.3653C5.49023 13.8469 5.90456 13.4268 6.41576 13.4268H8.77579C9.287 13.4268 9.70132 13.8469 9.70132 14.3653V14.8973H9.70088Z\" fill=\"#2369F5\"/>\r\n" +
            "<path d=\"M13.9122 10.3346C13.9122 11.1886 13.2359 11.8811 12.4018 11.8811C11.8841 11.8811 10.8512 11.8756 10.8512 11.8756L10.8496 8.7948C10.8496 8.7948 11.5677 8.78809 12.4018 8.78809C13.2359 8.78809 13.9122 9.48055 13.9122 10.3346Z\" fill=\"#2369F5\"/>\r\n" +
            "<path d=\"M15.0605 10.3346C15.0605 9.48055 15.8214 8.78809 16.7597 8.78809C17.3421 8.78809 18.5041 8.79354 18.5041 8.79354L18.506 11.8744C18.506 11.8744 17.6981 11.8811 16.7597 11.8811C15.8214 11.8811 15.0605 11.1886 15.0605 10.3346Z\" fill=\"#2369F5\"/>\r\n" +
            "<path d=\"M8.09785 8.78809H7.4765C6.59094 8.78809 5.87305 9.48048 5.87305 10.3346C5.87305 11.1887 6.59094 11.8811 7.4765 11.8811H8.09785C8.98342 11.8811 9.70131 11.1887 9.70131 10.3346C9.70131 9.48048 8.98342 8.78809 8.09785 8.78809Z\" fill=\"#2369F5\"/>\r\n" +
            "<path d=\"M16.8293 3H7.17021C3.21003 3 0 6.24235 0 10.2414C0 13.669 2.35781 16.5399 5.52472 17.2909V14.6888C3.74152 14.0139 2.46912 12.2747 2.46912 10.241C2.46912 7.62291 4.57834 5.49275 7.17065 5.49275H16.8298C19.4221 5.49275 21.5313 7.62291 21.5313 10.241C21.5313 12.859 19.4221 14.9892 16.8298 14.9892H16.6859V17.4828H16.8298C20.79 17.4828 24 14.2405 24 10.2414C24 6.24191 20.7895 3 16.8298 3H16.8293Z\" fill=\"#2369F5\"/>\r\n" +
            "<path d=\"M9.67284 14.9893V14.9924L7.60938 17.4824H16.6847L16.928 14.9893H9.67284Z\" fill=\"url(#paint0_linear_881_82890)\"/>\r\n" +
            "<defs>\r\n" +
            "<linearGradient id=\"paint0_linear_881_82890\" x1=\"10.3535\" y1=\"14.3019\" x2=\"15.1406\" y2=\"19.0419\" gradientUnits=\"userSpaceOnUse\">\r\n" +
            "<stop stop-color=\"#2369F5\" stop-opacity=\"0\"/>\r\n" +
            "<stop offset=\"0.06\" stop-color=\"#2369F5\" stop-opacity=\"0.16\"/>\r\n" +
            "<stop offset=\"0.17\" stop-color=\"#2369F5\" stop-opacity=\"0.41\"/>\r\n" +
            "<stop offset=\"0.28\" stop-color=\"#2369F5\" stop-opacity=\"0.62\"/>\r\n" +
            "<stop offset=\"0.38\" stop-color=\"#2369F5\" stop-opacity=\"0.79\"/>\r\n" +
            "<stop offset=\"0.46\" stop-color=\"#2369F5\" stop-opacity=\"0.9\"/>\r\n" +
            "<stop offset=\"0.54\" stop-color=\"#2369F5\" stop-opacity=\"0.97\"/>\r\n" +
            "<stop offset=\"0.6\" stop-color=\"#2369F5\"/>\r\n" +
            "</linearGradient>\r\n" +
            "</defs>\r\n" +
            "</svg>";

        /// <summary>
        /// Counted on every access, and read several times per render (ShouldShowSummary, the body
        /// branches, the see-more link).
        /// </summary>
        private int NumSummaryParagraphs => callTranscriptViewModel.Summary.Count();

        /// <summary>
        /// Only shown when the status is not Available, so Unknown reads as still loading and every
        /// other non-available status reads as not available.
        /// </summary>
        private string AvailabilityStr => callTranscriptViewModel.SummaryAvailabilityStatus switch
        {
            CallTranscriptSummaryStatus.Unknown => Strings.Loading,
            _ => Strings.NotAvailable,
        };

        /// <summary>
        /// Assigned by the reference capture when the edit text field renders; it is null until
        /// edit mode has rendered at least once.
        /// </summary>
        private MudTextField<string> _callSummaryRef;

        /// <summary>
        /// False shows only the first paragraph; toggled by the see-more link and set by the
        /// ExpandSummary notification.
        /// </summary>
        private bool _expandedSummary = false;
        private bool _editingSummaryInProgress = false;
        /// <summary>
        /// Set whenever edit mode is switched and consumed once in OnAfterRenderAsync to load the
        /// field text after the field exists.
        /// </summary>
        private bool _editingSummaryChanged = false;

        /// <summary>
        /// For example, HideEmptySummary true with zero paragraphs gives false and nothing is
        /// drawn; with HideEmptySummary false the card shows even when empty.
        /// </summary>
        private bool ShouldShowSummary => !HideEmptySummary || NumSummaryParagraphs > 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // Content is rendered only for users who satisfy the CallTranscription policy; other
            // users get no output from this component.
            builder.AddComponentParameter(1, "Policy", "CallTranscription");
            builder.AddAttribute(2, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
            {
                // Busy takes priority, so the loader replaces the card entirely while the view
                // model is working.
                if (callTranscriptViewModel.IsBusy)
                {
                    content.OpenComponent<IndeterminateLoader>(3);
                    content.CloseComponent();
                }
                else if (ShouldShowSummary)
                {
                    content.OpenComponent<MudStack>(4);
                    content.AddComponentParameter(5, "Spacing", 1);
                    content.AddAttribute(6, "ChildContent", (RenderFragment)BuildSummaryPaper);
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Nests the header row, with its title and action buttons spread to opposite ends, above
        /// the body inside a flat grey paper.
        /// </summary>
        private void BuildSummaryPaper(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(7);
            builder.AddComponentParameter(8, "Class", "pa-2 rounded-lg");
            builder.AddComponentParameter(9, "Elevation", 0);
            builder.AddComponentParameter(10, "Style", "background: " + Colors.Gray.Lighten4 + ";");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudStack>(12);
                paper.AddComponentParameter(13, "Row", true);
                paper.AddComponentParameter(14, "Justify", Justify.SpaceBetween);
                paper.AddComponentParameter(15, "AlignItems", AlignItems.Center);
                paper.AddAttribute(16, "ChildContent", (RenderFragment)BuildSummaryHeader);
                paper.CloseComponent();

                BuildSummaryBody(paper);
            }));
            builder.CloseComponent();
        }

        private void BuildSummaryHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(17);
            builder.AddComponentParameter(18, "Row", true);
            builder.AddComponentParameter(19, "Spacing", 3);
            builder.AddComponentParameter(20, "AlignItems", AlignItems.Center);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudIcon>(22);
                title.AddComponentParameter(23, "Icon", SummaryIcon);
                title.AddComponentParameter(24, "Size", Size.Large);
                title.CloseComponent();

                title.OpenComponent<MudText>(26);
                title.AddComponentParameter(27, "Typo", Typo.body2);
                title.AddComponentParameter(28, "Style", "font-weight: 500");
                title.AddAttribute(29, "ChildContent", (RenderFragment)(text => text.AddContent(30, Strings.Summary)));
                title.CloseComponent();
            }));
            builder.CloseComponent();

            // While editing, cancel and confirm buttons replace the edit button; the edit button
            // appears only if the parameter and the view model both allow editing.
            if (_editingSummaryInProgress)
            {
                builder.OpenComponent<MudStack>(31);
                builder.AddComponentParameter(32, "Row", true);
                builder.AddComponentParameter(33, "Spacing", 3);
                builder.AddComponentParameter(34, "AlignItems", AlignItems.Center);
                builder.AddAttribute(35, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudIconButton>(36);
                    actions.AddComponentParameter(37, "Icon", Icons.Material.Filled.Close);
                    actions.AddComponentParameter(38, "Size", Size.Small);
                    actions.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEditCallSummary));
                    actions.CloseComponent();

                    actions.OpenComponent<MudIconButton>(41);
                    actions.AddComponentParameter(42, "Icon", Icons.Material.Filled.Check);
                    actions.AddComponentParameter(43, "Size", Size.Small);
                    actions.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateCallSummary));
                    actions.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (AllowEditing && callTranscriptViewModel.CanEditSummary)
            {
                builder.OpenComponent<MudIconButton>(45);
                builder.AddComponentParameter(46, "Icon", Icons.Material.Filled.Edit);
                builder.AddComponentParameter(47, "Size", Size.Small);
                // Entering edit mode also sets the changed flag, which makes the next render's
                // OnAfterRenderAsync load the current text into the field.
                builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetEditCallSummary(true)));
                builder.CloseComponent();
            }
        }

        private void BuildSummaryBody(RenderTreeBuilder builder)
        {
            // The branches are checked in order, so an unavailable status wins over an empty
            // summary, and an empty summary wins over edit mode; with zero paragraphs no text
            // field is created even while editing.
            if (callTranscriptViewModel.SummaryAvailabilityStatus != CallTranscriptSummaryStatus.Available)
            {
                builder.OpenComponent<MudText>(87);
                builder.AddComponentParameter(88, "Typo", Typo.body2);
                builder.AddComponentParameter(89, "Style", "font-weight: 400");
                builder.AddAttribute(90, "ChildContent", (RenderFragment)(text => text.AddContent(91, AvailabilityStr)));
                builder.CloseComponent();
            }
            else if (NumSummaryParagraphs == 0)
            {
                builder.OpenComponent<MudText>(49);
                builder.AddComponentParameter(50, "Typo", Typo.body2);
                builder.AddComponentParameter(51, "Style", "font-weight: 400");
                builder.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, Strings.NoContent)));
                builder.CloseComponent();
            }
            else if (_editingSummaryInProgress)
            {
                // The focus trap focuses its first child, so the text field gets focus as soon as
                // edit mode renders.
                builder.OpenComponent<MudFocusTrap>(54);
                builder.AddComponentParameter(55, "DefaultFocus", DefaultFocus.FirstChild);
                builder.AddComponentParameter(56, "Style", "flex-grow: 1");
                builder.AddAttribute(57, "ChildContent", (RenderFragment)(trap =>
                {
                    trap.OpenComponent<MudTextField<string>>(58);
                    trap.AddComponentParameter(59, "AutoGrow", true);
                    trap.AddComponentParameter(60, "Variant", Variant.Outlined);
                    trap.AddComponentParameter(61, "Counter", (int?)MaxSummaryCharacters);
                    trap.AddComponentParameter(62, "MaxLength", MaxSummaryCharacters);
                    // Immediate makes the field update its value on each keystroke rather than on
                    // blur, so the Text read in UpdateCallSummary reflects what was typed.
                    trap.AddComponentParameter(63, "Immediate", true);
                    // Captures the live field so OnAfterRenderAsync can set its text and
                    // UpdateCallSummary can read it.
                    trap.AddComponentReferenceCapture(64, value => _callSummaryRef = (MudTextField<string>)value);
                    trap.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudStack>(65);
                builder.AddComponentParameter(66, "Spacing", 0);
                builder.AddAttribute(67, "ChildContent", (RenderFragment)(summary =>
                {
                    summary.OpenComponent<MudStack>(68);
                    summary.AddComponentParameter(69, "Spacing", 1);
                    summary.AddAttribute(70, "ChildContent", (RenderFragment)(paragraphs =>
                    {
                        if (_expandedSummary)
                        {
                            foreach (string paragraph in callTranscriptViewModel.Summary)
                            {
                                paragraphs.OpenComponent<MudText>(71);
                                paragraphs.AddComponentParameter(72, "Typo", Typo.body2);
                                paragraphs.AddAttribute(73, "ChildContent", (RenderFragment)(text => text.AddContent(74, paragraph)));
                                paragraphs.CloseComponent();
                            }
                        }
                        else
                        {
                            paragraphs.OpenComponent<MudText>(75);
                            paragraphs.AddComponentParameter(76, "Typo", Typo.body2);
                            // Safe to take the first paragraph here because the zero-paragraph
                            // case is handled by an earlier branch.
                            paragraphs.AddAttribute(77, "ChildContent", (RenderFragment)(text => text.AddContent(78, callTranscriptViewModel.Summary.First())));
                            paragraphs.CloseComponent();
                        }
                    }));
                    summary.CloseComponent();

                    // A single paragraph is always shown in full, so the toggle link is only
                    // offered when there is something hidden.
                    if (NumSummaryParagraphs > 1)
                    {
                        summary.OpenElement(79, "div");
                        // Stops the click from bubbling to handlers on enclosing elements, so
                        // toggling the summary does not also trigger a click on the container.
                        summary.AddEventStopPropagationAttribute(80, "onclick", true);
                        summary.OpenComponent<MudLink>(81);
                        summary.AddComponentParameter(82, "Typo", Typo.body2);
                        summary.AddComponentParameter(83, "Underline", Underline.None);
                        summary.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleExpandSummaryClick));
                        summary.AddAttribute(85, "ChildContent", (RenderFragment)(link => link.AddContent(86, _expandedSummary ? Strings.SeeLess : Strings.SeeMore)));
                        summary.CloseComponent();
                        summary.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            // Passes the tracking identifiers and the view model to NowComponent's setup methods
            // before subscribing to notifications.
            InitializeTracking("callTranscript", new string[] { "summaryPaper" });
            SetBindingContext(callTranscriptViewModel);

            callTranscriptViewModel.NotificationRaised += HandleCallTranscriptNotification;
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            callTranscriptViewModel.NotificationRaised -= HandleCallTranscriptNotification;
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Runs only when both required identifiers are set; if either is null, the view model
        /// keeps its previous call context.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (ServerCallId != null && KnowledgeCollectionId != null)
            {
                // Cancels any status request still running for earlier identifiers before the
                // identifiers are replaced and a new request starts.
                callTranscriptViewModel.GetSummaryStatusCommand.Cancel();
                callTranscriptViewModel.ServerCallId = ServerCallId;
                callTranscriptViewModel.KnowledgeCollectionId = KnowledgeCollectionId;
                callTranscriptViewModel.ParticipantUserIds = ParticipantUserIds;
                await callTranscriptViewModel.GetSummaryStatusCommand.ExecuteAsync(null);
            }
        }

        /// <summary>
        /// The text field only exists after a render in edit mode, which is why its text is set
        /// here rather than in SetEditCallSummary.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_editingSummaryChanged && _callSummaryRef != null)
            {
                // Cleared before the await, so a render that happens while SetText is pending does
                // not load the text a second time.
                _editingSummaryChanged = false;

                // Paragraphs are joined with single newlines, for example ["First", "Second"]
                // becomes "First\nSecond"; an empty summary yields an empty string.
                string val = string.Empty;
                for (int i = 0; i < callTranscriptViewModel.Summary.Count; i++)
                {
                    if (i > 0)
                    {
                        val += "\n";
                    }
                    val += callTranscriptViewModel.Summary[i];
                }
                await _callSummaryRef!.SetText(val);
            }
        }

        /// <summary>
        /// Ignores every notification when editing is not allowed; codes other than the two handled
        /// here do nothing.
        /// </summary>
        private void HandleCallTranscriptNotification(NotificationArgs<CallTranscriptNotificationCodeDM, object> args)
        {
            if (AllowEditing)
            {
                switch (args.Code)
                {
                    case CallTranscriptNotificationCodeDM.ExpandSummary:
                        {
                            // An expand request on a one-paragraph summary leaves the flag
                            // unchanged, since there is nothing collapsed to reveal.
                            if (NumSummaryParagraphs > 1)
                            {
                                _expandedSummary = true;
                            }
                            break;
                        }
                    case CallTranscriptNotificationCodeDM.EditSummaryCancelled:
                        {
                            CancelEditCallSummary();
                            break;
                        }
                }
            }
        }

        private void HandleExpandSummaryClick()
        {
            _expandedSummary = !_expandedSummary;
        }

        /// <summary>
        /// Every change of edit mode, on or off, marks the field text for reloading on the next
        /// render.
        /// </summary>
        private void SetEditCallSummary(bool enabled)
        {
            _editingSummaryInProgress = enabled;
            _editingSummaryChanged = true;
        }

        private void CancelEditCallSummary()
        {
            SetEditCallSummary(false);
        }

        /// <summary>
        /// The edit flag is cleared first, but the field reference still points to the field, so
        /// its text can be read here. If no field was ever captured, null is passed to the update
        /// command.
        /// </summary>
        private async Task UpdateCallSummary()
        {
            SetEditCallSummary(false);
            await callTranscriptViewModel.UpdateSummaryCommand.ExecuteAsync(_callSummaryRef?.Text);
        }
    }
}
