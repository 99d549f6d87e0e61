/*
 * Shows a recording link for one knowledge item, only to users who satisfy the "CallRecording"
 * authorization policy and only while the view model's app setting flag is on. OnParametersSet
 * asks the view model for the item's status by CollectionId and item Id and caches it in
 * _callRecordingStatus, which BuildRenderTree reads. The icon button is enabled only for
 * Available; Available also adds a "Recording" link and InProgress adds a plain text message. The
 * button and the link both call OpenCallRecordinginVideoViewer, which opens the video viewer
 * dialog for the same collection and item.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.SharedUI.Components.CallRecording
{
    public class CallRecordingLink : NowComponent, IDisposable
    {
        /// <summary>
        /// Written only by OnParametersSet and read on every render; it holds the enum's default
        /// until the first successful lookup.
        /// </summary>
        private CallRecordingStatus _callRecordingStatus;

        [Inject]
        private Selrodex.UnifiedClient.ViewModels.Call.ICallRecordingViewModel callRecordingViewModel { get; set; } = default!;
        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        [Parameter]
        public string CollectionId { get; set; } = string.Empty;

        [Parameter]
        public CallRecordingKnowledgeItemDM CallRecordingKnowledgeItem { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer arguments are Blazor sequence numbers that the diff uses to match frames
            // between renders, so each must stay a unique literal per call site and must not be
            // computed.
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "CallRecording");
            // The AuthenticationState context is not used; no NotAuthorized fragment is set, so
            // unauthorized users get no output at all.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
            {
                // Read at render time, so the flag is checked again on every rerender rather than
                // once at startup.
                if (callRecordingViewModel.IsCallRecordingAppSettingEnabled)
                {
                    authorizedBuilder.OpenComponent<MudStack>(3);
                    authorizedBuilder.AddComponentParameter(4, "Row", true);
                    authorizedBuilder.AddComponentParameter(5, "AlignItems", AlignItems.Center);
                    authorizedBuilder.AddComponentParameter(6, "Spacing", 0);
                    authorizedBuilder.AddComponentParameter(7, "Style", "margin-left:auto;margin-right:0");
                    authorizedBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        stackBuilder.OpenComponent<MudIconButton>(9);
                        stackBuilder.AddComponentParameter(10, "Class", "p-1");
                        stackBuilder.AddComponentParameter(11, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 14.5v-9l6 4.5-6 4.5z\"/>");
                        stackBuilder.AddComponentParameter(12, "DropShadow", false);
                        stackBuilder.AddComponentParameter(13, "Ripple", false);
                        stackBuilder.AddComponentParameter(14, "Color", Color.Info);
                        // Shares its handler with the link below, so both open the same dialog.
                        stackBuilder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCallRecordinginVideoViewer));
                        // Disabled for InProgress and for every other status except Available.
                        stackBuilder.AddComponentParameter(16, "Disabled", _callRecordingStatus != CallRecordingStatus.Available);
                        stackBuilder.CloseComponent();

                        // Trace: Available gives an enabled button plus the link, InProgress gives
                        // a disabled button plus the text, and any other status gives only the
                        // disabled button.
                        if (_callRecordingStatus == CallRecordingStatus.Available)
                        {
                            stackBuilder.OpenComponent<MudLink>(17);
                            stackBuilder.AddComponentParameter(18, "id", BuildId("openVideoViewerBtn"));
                            stackBuilder.AddComponentParameter(19, "Typo", Typo.body2);
                            stackBuilder.AddComponentParameter(20, "Underline", Underline.None);
                            stackBuilder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCallRecordinginVideoViewer));
                            stackBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(linkBuilder =>
                            {
                                linkBuilder.AddContent(23, Strings.Recording);
                            }));
                            stackBuilder.CloseComponent();
                        }
                        else if (_callRecordingStatus == CallRecordingStatus.InProgress)
                        {
                            stackBuilder.OpenComponent<MudText>(24);
                            stackBuilder.AddComponentParameter(25, "Typo", Typo.body2);
                            stackBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(27, Strings.RecordingInProgressLinkMessage);
                            }));
                            stackBuilder.CloseComponent();
                        }
                    }));
                    authorizedBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("callRecording", "link");
            SetBindingContext(callRecordingViewModel);
        }

        protected override void OnParametersSet()
        {
            // If either parameter is null, the lookup is skipped and the previous status stays
            // cached.
            if (CollectionId != null && CallRecordingKnowledgeItem != null)
            {
                // This runs on each parameter update, so a parent that swaps the collection or the
                // item triggers a fresh status query before the next render.
                _callRecordingStatus = callRecordingViewModel.GetCallRecordingStatus(CollectionId, CallRecordingKnowledgeItem.Id);
            }
        }

        /// <summary>
        /// Hides the base Dispose and only forwards to it; this component has no resources of its
        /// own.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        private void OpenCallRecordinginVideoViewer()
        {
            // The click does nothing if no item is set, so Show is never called with a missing Id.
            if (CallRecordingKnowledgeItem != null)
            {
                SharedUI.Components.Video.VideoViewerDialog.Show(DialogService, CollectionId, CallRecordingKnowledgeItem.Id, true);
            }
        }
    }
}
