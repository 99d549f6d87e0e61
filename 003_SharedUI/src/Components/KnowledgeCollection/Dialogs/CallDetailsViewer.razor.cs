/*
 * Shows details of one knowledge collection call in a MudBlazor dialog backed by an injected view
 * model. The static Show opens it, each parameter update copies the ids into the view model, and
 * either button closes it with Ok(true). The show-collection button also navigates to the
 * collection route and closes any open drawers.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs
{

    public partial class KnowledgeCollectionCallViewerDialog : NowComponent, IDisposable
    {
        /// <summary>
        /// Supplied by the enclosing dialog and null when there is none, so both close paths check
        /// it first.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance? MudDialog { get; set; }

        [Parameter]
        public string KnowledgeCollectionId { get; set; } = string.Empty;

        [Parameter]
        public string CallId { get; set; } = string.Empty;
        /// <summary>
        /// When non-empty this takes precedence, and CallId is then not passed to the view model.
        /// </summary>
        [Parameter]
        public string CallSummaryId { get; set; } = string.Empty;

        [Inject]
        private IDrawerManager drawerManager { get; set; } = null!;

        [Inject]
        private NavigationManager navManager { get; set; } = null!;

        [Inject]
        private IKnowledgeCollectionCallDetailsViewModel viewModel { get; set; } = null!;

        protected override void OnInitialized()
        {
            InitializeTracking("collection", new[] { "dialogs", "call" });

            SetBindingContext(viewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter update. With CallSummaryId "s1" and CallId "c1", only
            // CurrentCallSummaryId becomes "s1"; with an empty summary id, CurrentCallId becomes
            // "c1".
            viewModel.CurrentKnowledgeCollectionId = KnowledgeCollectionId;
            if (!string.IsNullOrEmpty(CallSummaryId))
            {
                viewModel.CurrentCallSummaryId = CallSummaryId;
            }
            else
            {
                viewModel.CurrentCallId = CallId;
            }
        }
        private void OnCloseButtonClicked()
        {
            MudDialog?.Close(DialogResult.Ok(true));
        }

        private async void OnShowCollectionClicked()
        {
            if (MudDialog != null)
            {
                MudDialog.Close(DialogResult.Ok(true));
                // The route uses the view model's CurrentCallId rather than the CallId parameter.
                navManager.NavigateTo($"/collections/{KnowledgeCollectionId}/{viewModel.CurrentCallId}", forceLoad: false);
                await drawerManager.CloseOpenDrawersAsync();
            }
        }

        public static IDialogReference Show(IDialogService dialogService, string knowledgeCollectionId, string callId, string callSummaryId)
        {
            // The keys must match the parameter property names, since MudBlazor assigns the values
            // by name.
            var parameters = new DialogParameters
                    {
                        { "KnowledgeCollectionId", knowledgeCollectionId },
                        { "CallId", callId },
                        { "CallSummaryId", callSummaryId }
                    };

            // With BackdropClick false, a click outside the dialog does not close it.
            DialogOptions options = new()
            {
                FullWidth = true,
                MaxWidth = MaxWidth.Small,
                BackdropClick = false,
            };

            return dialogService.Show<KnowledgeCollectionCallViewerDialog>(string.Empty, parameters, options);
        }
    }
}
