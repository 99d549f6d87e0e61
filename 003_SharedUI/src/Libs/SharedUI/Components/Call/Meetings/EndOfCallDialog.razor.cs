/*
 * Renders the end-of-call panel with the RenderTreeBuilder API instead of Razor markup, reading
 * all of its state from the injected end-of-call view model. The panel shows the collection name
 * and, unless only notes are wanted, a collection chip and a summary prompt. It also shows a notes
 * editor that can only be typed into while the view model holds the notes lock. When the dialog
 * appears (outside notes-only mode), a one-shot 60-second timer is started that closes it through
 * the same path as the Dismiss button. Asking for the lock cancels that timer. OnInitialized
 * subscribes to view-model events and Dispose removes the same subscriptions, so they must stay
 * paired.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Meetings
{
    /// <summary>
    /// Builds its render tree by hand, so each OpenComponent/AddComponentParameter sequence number
    /// is a fixed literal per method; the diffing relies on them staying the same between renders,
    /// so keep them constant when editing.
    /// </summary>
    public class EndOfCallDialog : NowComponent, IDisposable
    {
        /// <summary>
        /// Due time for the auto-close timer in milliseconds: 60,000 ms is 60 seconds after the
        /// dialog is shown.
        /// </summary>
        private const int DialogTimeout = 60_000;

        /// <summary>
        /// Inline SVG markup handed to MudIcon as its Icon value in RenderSummary.
        /// </summary>
        private const string SummaryIcon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<path d=\"M9.70088 14.8973L5.49023 19.9994V14.3653C5.49023 13.8469 5.90456 13.4268 6.41576 13.4268H8.77579C9.287 13.4268 9.70132 13.8469 9.70132 14.3653V14.8973H9.70088Z\" fill=\"#2369F5\"/>\r\n<path d=\"M13.9122 10.3346C13.9122 11.1886 13.2359 11.8811 12.4018 11.8811C11.8841 11.8811 10.8512 11.8756 10.8512 11.8756L10.8496 8.7948C10.8496 8.7948 11.5677 8.78809 12.4018 8.78809C13.2359 8.78809 13.9122 9.48055 13.9122 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M15.0605 10.3346C15.0605 9.48055 15.8214 8.78809 16.7597 8.78809C17.3421 8.78809 18.5041 8.79354 18.5041 8.79354L18.506 11.8744C18.506 11.8744 17.6981 11.8811 16.7597 11.8811C15.8214 11.8811 15.0605 11.1886 15.0605 10.3346Z\" fill=\"#2369F5\"/>\r\n<path d=\"M8.09785 8.78809H7.4765C6.59094 8.78809 5.87305 9.48048 5.87305 10.3346C5.87305 11.1887 6.59094 11.8811 7.4765 11.8811H8.09785C8.98342 11.8811 9.70131 11.1887 9.70131 10.3346C9.70131 9.48048 8.98342 8.78809 8.09785 8.78809Z\" fill=\"#2369F5\"/>\r\n<path d=\"M16.8293 3H7.17021C3.21003 3 0 6.24235 0 10.2414C0 13.669 2.35781 16.5399 5.52472 17.2909V14.6888C3.74152 14.0139 2.46912 12.2747 2.46912 10.241C2.46912 7.62291 4.57834 5.49275 7.17065 5.49275H16.8298C19.4221 5.49275 21.5313 7.62291 21.5313 10.241C21.5313 12.859 19.4221 14.9892 16.8298 14.9892H16.6859V17.4828H16.8298C20.79 17.4828 24 14.2405 24 10.2414C24 6.24191 20.7895 3 16.8298 3H16.8293Z\" fill=\"#2369F5\"/>\r\n<path d=\"M9.67284 14.9893V14.9924L7.60938 17.4824H16.6847L16.928 14.9893H9.67284Z\" fill=\"url(#paint0_linear_881_82890)\"/>\r\n<defs>\r\n<linearGradient id=\"paint0_linear_881_82890\" x1=\"10.3535\" y1=\"14.3019\" x2=\"15.1406\" y2=\"19.0419\" gradientUnits=\"userSpaceOnUse\">\r\n<stop stop-color=\"#2369F5\" stop-opacity=\"0\"/>\r\n<stop offset=\"0.06\" stop-color=\"#2369F5\" stop-opacity=\"0.16\"/>\r\n<stop offset=\"0.17\" stop-color=\"#2369F5\" stop-opacity=\"0.41\"/>\r\n<stop offset=\"0.28\" stop-color=\"#2369F5\" stop-opacity=\"0.62\"/>\r\n<stop offset=\"0.38\" stop-color=\"#2369F5\" stop-opacity=\"0.79\"/>\r\n<stop offset=\"0.46\" stop-color=\"#2369F5\" stop-opacity=\"0.9\"/>\r\n<stop offset=\"0.54\" stop-color=\"#2369F5\" stop-opacity=\"0.97\"/>\r\n<stop offset=\"0.6\" stop-color=\"#2369F5\"/>\r\n</linearGradient>\r\n</defs>\r\n</svg>";

        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        private IEndOfCallViewModel viewModel { get; set; }


        /// <summary>
        /// Created in HandleShowEndOfCallDialogChanged and stays null until the dialog is first
        /// shown outside notes-only mode; StopTimer and Dispose tolerate that null.
        /// </summary>
        private Timer _autoCloseTimer;

        /// <summary>
        /// Re-read from the view model on every access, so each render sees the current collection;
        /// BuildRenderTree's null check is what lets RenderHeader and RenderBody dereference Name
        /// and Id.
        /// </summary>
        private KnowledgeCollectionDM CollectionDetails => viewModel.CurrentCollection;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When the dialog is hidden or there is no collection, nothing is emitted at all,
            // including the overlay, so the dim background goes away with the panel.
            if (!viewModel.ShowEndOfCallDialog || CollectionDetails == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "end-of-call-notes-container");

            builder.OpenComponent<MudStack>(2);
            builder.AddComponentParameter(3, "Row", true);
            builder.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Start);
            builder.AddComponentParameter(5, "Spacing", 0);
            builder.AddComponentParameter(6, "Class", "pr-4");
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderHeader);
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(8);
            builder.AddComponentParameter(9, "Spacing", 4);
            builder.AddComponentParameter(10, "Class", "px-4 pb-4");
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();

            builder.CloseElement();

            // The overlay is a sibling of the panel and sits two steps below the dialog z-index,
            // so it darkens the page without covering the panel.
            builder.OpenComponent<MudOverlay>(12);
            builder.AddComponentParameter(13, "Visible", true);
            builder.AddComponentParameter(14, "DarkBackground", true);
            builder.AddComponentParameter(15, "Style", "z-index: calc(var(--mud-zindex-dialog) - 2)");
            builder.AddComponentParameter(16, "OnClosed", EventCallback.Factory.Create(this, Close));
            // Clicking the backdrop closes the dialog only while the lock is not held; once the
            // user is editing notes, an outside click cannot trigger Close and discard them.
            builder.AddComponentParameter(17, "AutoClose", !viewModel.HasLock);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "id", BuildId("closeButton"));
            builder.AddComponentParameter(2, "Icon", Icons.Material.Filled.Close);
            builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(4);
            builder.AddComponentParameter(5, "Typo", Typo.h6);
            builder.AddComponentParameter(6, "Class", "pt-2");
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, CollectionDetails.Name)));
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            // In notes-only mode the chip and the summary prompt are skipped, leaving just the
            // notes section and the action row.
            if (!viewModel.ShowOnlyEndOfCallNotes)
            {
                builder.OpenComponent<KnowledgeCollectionChip>(0);
                builder.AddComponentParameter(1, "ExistingCollectionId", CollectionDetails.Id);
                builder.AddComponentParameter(2, "Class", "mx-0");
                builder.CloseComponent();

                if (viewModel.CallSummarizationEnabled)
                {
                    builder.OpenComponent<MudStack>(3);
                    builder.AddComponentParameter(4, "Spacing", 2);
                    builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderSummary);
                    builder.CloseComponent();
                }
            }

            // The action row below is rendered in every case; only the notes block depends on this
            // flag.
            if (viewModel.EndOfCallNotesEnabled)
            {
                builder.OpenComponent<MudStack>(6);
                builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(outer =>
                {
                    outer.OpenComponent<MudStack>(0);
                    outer.AddComponentParameter(1, "Spacing", 1);
                    outer.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderNotes);
                    outer.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudStack>(8);
            builder.AddComponentParameter(9, "Row", true);
            builder.AddComponentParameter(10, "Justify", (Justify?)Justify.FlexEnd);
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        private void RenderSummary(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIcon>(0);
            builder.AddComponentParameter(1, "Icon", SummaryIcon);
            builder.AddComponentParameter(2, "Size", Size.Large);
            builder.AddComponentParameter(3, "Class", "mx-auto");
            builder.CloseComponent();

            builder.OpenComponent<MudText>(4);
            builder.AddComponentParameter(5, "Typo", Typo.body2);
            builder.AddComponentParameter(6, "Align", Align.Center);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.IdaGenerateSummary)));
            builder.CloseComponent();
        }

        private void RenderNotes(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(3, "Justify", (Justify?)Justify.SpaceBetween);
            builder.AddComponentParameter(4, "Style", "height: 48px");
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderNotesHeader);
            builder.CloseComponent();

            // Shows the being-edited message when access was requested but the lock is not held;
            // once HasLock is true it disappears.
            if (viewModel.RequestedAccess && !viewModel.HasLock)
            {
                builder.OpenComponent<MudText>(6);
                builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.NotesBeingEdited)));
                builder.CloseComponent();
            }

            // While the current notes are loading, only the loader is shown and the return skips
            // the text field, so no stale value can be edited.
            if (viewModel.FetchingCurrentNotes)
            {
                builder.OpenComponent<IndeterminateLoader>(8);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudTextField<string>>(9);
            builder.AddComponentParameter(10, "id", BuildId("notes"));
            // The placeholder text appears only for a user without the lock; the lock holder sees
            // an empty field.
            builder.AddComponentParameter(11, "Placeholder", viewModel.HasLock ? string.Empty : Strings.NotesPlaceholder);
            builder.AddComponentParameter(12, "Variant", Variant.Outlined);
            builder.AddComponentParameter(13, "Lines", 5);
            builder.AddComponentParameter(14, "Disabled", !viewModel.HasLock);
            // Immediate makes the field raise ValueChanged on each input rather than on blur, so
            // viewModel.Notes is current even if Submit is clicked right after typing.
            builder.AddComponentParameter(15, "Immediate", true);
            builder.AddComponentParameter(16, "Value", viewModel.Notes);
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => viewModel.Notes = value)));
            builder.CloseComponent();
        }

        private void RenderNotesHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.subtitle1);
            builder.AddComponentParameter(2, "Style", "font-weight: 500;");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.Notes)));
            builder.CloseComponent();

            // The header has three exclusive states checked in order: a spinner while the lock is
            // being fetched, a disabled lock icon once access was requested, otherwise an edit
            // button that asks for the lock.
            if (viewModel.FetchingLock)
            {
                builder.OpenComponent<MudProgressCircular>(4);
                builder.AddComponentParameter(5, "Class", "mr-3");
                builder.AddComponentParameter(6, "Indeterminate", true);
                builder.AddComponentParameter(7, "Size", Size.Small);
                builder.CloseComponent();
                return;
            }

            if (viewModel.RequestedAccess)
            {
                builder.OpenComponent<MudIconButton>(8);
                builder.AddComponentParameter(9, "id", BuildId("lockButton"));
                builder.AddComponentParameter(10, "Icon", Icons.Material.Filled.Lock);
                builder.AddComponentParameter(11, "Disabled", true);
                // visibility rather than omitting the button keeps its space in the 48px row, so
                // the title does not shift when the lock is gained.
                builder.AddComponentParameter(12, "Style", "visibility: " + (viewModel.HasLock ? "hidden" : "visible"));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudIconButton>(13);
            builder.AddComponentParameter(14, "id", BuildId("editButton"));
            builder.AddComponentParameter(15, "Icon", Icons.Material.Filled.Edit);
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestLock));
            builder.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "id", BuildId("dismissButton"));
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Color", Color.Primary);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.Dismiss)));
            builder.CloseComponent();

            // Submit appears only when notes are enabled and stays disabled until the lock is
            // held; SubmitAsync repeats the lock check.
            if (viewModel.EndOfCallNotesEnabled)
            {
                builder.OpenComponent<MudButton>(6);
                builder.AddComponentParameter(7, "id", BuildId("submitButton"));
                builder.AddComponentParameter(8, "Variant", Variant.Filled);
                builder.AddComponentParameter(9, "Color", Color.Primary);
                builder.AddComponentParameter(10, "Disabled", !viewModel.HasLock);
                builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
                builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content => content.AddContent(0, Strings.Submit)));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            // Registers tracking and the binding context before subscribing to the view model.
            InitializeTracking("call", new[] { "meetings", "endOfCallDialog" });
            SetBindingContext(viewModel);
            viewModel.NotificationRaised += HandleEndOfCallNotesNotification;

            // Only changes to ShowEndOfCallDialog are routed here; they drive the auto-close
            // timer.
            viewModel.RegisterPropertyChangedCallback(nameof(IEndOfCallViewModel.ShowEndOfCallDialog), HandleShowEndOfCallDialogChanged);
        }

        /// <summary>
        /// Detaches exactly the two handlers added in OnInitialized, halts and releases the timer,
        /// then runs the base disposal.
        /// </summary>
        public new void Dispose()
        {
            viewModel.NotificationRaised -= HandleEndOfCallNotesNotification;
            viewModel.RemovePropertyChangedCallback(nameof(IEndOfCallViewModel.ShowEndOfCallDialog), HandleShowEndOfCallDialogChanged);

            StopTimer();
            _autoCloseTimer?.Dispose();
            base.Dispose();
        }

        private void HandleShowEndOfCallDialogChanged()
        {
            // In notes-only mode no timer is ever started or stopped, so the dialog stays open
            // until it is dismissed.
            if (viewModel.ShowOnlyEndOfCallNotes == false)
            {
                if (viewModel.ShowEndOfCallDialog)
                {
                    // Period Timeout.Infinite makes this a one-shot: AutoCloseTimeOut runs once,
                    // 60 seconds after the dialog is shown, on a thread-pool thread.
                    _autoCloseTimer = new Timer(AutoCloseTimeOut, null, DialogTimeout, Timeout.Infinite);
                }
                else
                {
                    StopTimer();
                }
            }
        }

        /// <summary>
        /// Reacts only to LockRetrieved; every other notification code is ignored here.
        /// </summary>
        private void HandleEndOfCallNotesNotification(NotificationArgs<EndOfCallNotesNotificationCode, object> args)
        {
            if (args.Code == EndOfCallNotesNotificationCode.LockRetrieved)
            {
                // Moves focus into the notes field once the lock arrives; the returned task is not
                // awaited, so the handler returns at once.
                JS.InvokeVoidAsync("SetFocusForElement", BuildId("notes"), true);
            }
        }

        /// <summary>
        /// Changing both times to Infinite disarms the timer without disposing it, so a pending
        /// callback will not fire; it does nothing when no timer exists.
        /// </summary>
        private void StopTimer()
        {
            _autoCloseTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Timer callback that routes auto-close through Close, the same path the Dismiss and close
        /// buttons use.
        /// </summary>
        private async void AutoCloseTimeOut(object stateInfo)
        {
            await Close();
        }

        private async Task SubmitAsync()
        {
            // Guard matching the disabled Submit button, so notes are only submitted while the
            // lock is held.
            if (viewModel.HasLock)
            {
                await viewModel.SubmitNotesCommand.ExecuteAsync(null);
            }
        }

        /// <summary>
        /// Closing is left wholly to the view model's reset command; the component keeps no open
        /// flag of its own and stops rendering only once BuildRenderTree's check on
        /// ShowEndOfCallDialog and the collection fails.
        /// </summary>
        private async Task Close()
        {
            await viewModel.ResetCommand.ExecuteAsync(null);
        }

        private async Task RequestLock()
        {
            // The timer is stopped before asking for the lock so the dialog cannot auto-close
            // while the user starts editing; nothing in this class restarts it afterwards.
            StopTimer();
            await viewModel.RequestEndOfCallNotesLockCommand.ExecuteAsync(null);
        }
    }
}
