/*
 * Shows one chat thread in a MudBlazor dialog by pointing the shared chat list and chat view
 * models at that thread and jumping to a given message time. When parameters arrive, it records
 * the thread that was active before switching. Closing the dialog switches back to that thread.
 * "Show full chat" keeps the dialog's thread active and opens the full chat view instead. The
 * static Show method is the entry point that opens the dialog.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat
{
    public partial class ChatViewerDialog : ChatComponentBase, IDisposable
    {
        private bool _loading = true;
        /// <summary>
        /// An empty value means there is no earlier thread to restore on close.
        /// </summary>
        private string _previousChatThreadId = string.Empty;
        #region Parameters

        [CascadingParameter]
        private MudBlazor.MudDialogInstance? MudDialog { get; set; } = default;

        [Parameter]
        public string ChatThreadId { get; set; } = string.Empty;
        [Parameter]
        public DateTimeOffset MessageStartDate { get; set; } = DateTimeOffset.MaxValue;
        #endregion

        [Inject] private NavigationManager navManager { get; set; } = null!;
        [Inject] private IDrawerManager drawerManager { get; set; } = null!;
        [Inject] private IChatListViewModel chatListViewModel { get; set; } = null!;
        [Inject] private IChatViewModel chatViewModel { get; set; } = null!;



        protected override void OnInitialized()
        {
            InitializeTracking("chat", "viewerDialog");
            SetBindingContext(chatViewModel);
            StartProcessingBreakpointChanges();
        }

        public void Dispose()
        {
            base.Dispose();
        }

        protected override async Task OnParametersSetAsync()
        {
            // This must run before GotoExistingChatCommand, which replaces the active thread.
            // Which thread counts as previous depends on IsIdaActive.
            _previousChatThreadId = chatListViewModel.IsIdaActive ? chatListViewModel.ActiveIdaChatThreadId : chatListViewModel.MostRecentChatThreadId;
            await chatListViewModel.GotoExistingChatCommand.ExecuteAsync(ChatThreadId);
            await chatViewModel.GoToMessageCommand.ExecuteAsync(MessageStartDate);
            // This is cleared only after both commands have finished, so loading stays set while
            // the thread and message position are still being applied.
            _loading = false;
        }

        private void OnCloseButtonClicked()
        {
            if(MudDialog != null)
            {
                MudDialog.Close(MudBlazor.DialogResult.Ok(true));
            }
            // The close button restores the earlier thread. The full-chat button does not, so the
            // dialog's thread stays selected there.
            if(_previousChatThreadId != string.Empty)
            {
                chatListViewModel.GotoExistingChatCommand.Execute(_previousChatThreadId);
            }
        }

        private void OnShowFullChatClicked()
        {

            if (MudDialog != null)
            {
                MudDialog.Close(MudBlazor.DialogResult.Ok(true));
                // On desktop the app navigates to the chat page. On mobile the chat drawer opens
                // on this same thread.
                if (!LayoutViewModel.IsMobile)
                {
                    navManager.NavigateTo("/chat", false, false);
                }
                else
                {
                    drawerManager.OpenChatDrawer(ChatThreadId);
                }
            }
        }

        public static MudBlazor.IDialogReference Show(MudBlazor.IDialogService dialogService, string chatThreadId, DateTimeOffset messageStartDate)
        {
            // These keys must match the [Parameter] property names exactly, or the values will not
            // bind.
            MudBlazor.DialogParameters parameters = new()
            {
                { "ChatThreadId", chatThreadId },
                { "MessageStartDate", messageStartDate }
            };

            MudBlazor.DialogOptions options = new()
            {
                FullWidth = true,
                MaxWidth = MudBlazor.MaxWidth.Small,
                BackdropClick = false
            };
            return dialogService.Show<ChatViewerDialog>(string.Empty, parameters, options);
        }
    }
}
