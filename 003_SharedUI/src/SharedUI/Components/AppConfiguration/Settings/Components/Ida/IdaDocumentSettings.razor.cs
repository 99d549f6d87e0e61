/*
 * Edits one document source in a settings form through an injected view model. OnInitialized calls
 * InitializeTracking with keys built from the parameter source's name, passes that source to the
 * view model's Initialize and sets the view model as binding context. The private properties then
 * read and write the view model's current source, falling back to empty strings or false while it
 * is null. The SharePoint and blob-storage properties cast that source to a concrete type, and the
 * save, index and delete handlers forward to the view model's commands.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.SettingComponents;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Ida;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Ida
{
    public partial class IdaDocumentSettings
    {
        [Inject] private IDialogService Dialog { get; set; } = default!;
        [Inject] private IIdaDocumentSourceViewModel ViewModel { get; set; } = default!;
        /// <summary>
        /// Must be supplied by the parent; OnInitialized reads its Name directly, before the view
        /// model holds it.
        /// </summary>
        [Parameter, EditorRequired] public required IBaseIdaDocumentSourceDM IdaDocumentSource { get; set; }
        [Parameter] public bool ForGroupSettings { get; set; }

        private MudTextField<string> sharePointSiteRef = new();
        private AlertNotificationHelper notification = new();

        private string Name
        {
            get => ViewModel.Source?.Name ?? string.Empty;
            set
            {
                // Writes are dropped without error while the view model holds no source, so the
                // getter keeps returning the fallback.
                if (ViewModel.Source == null) return;

                ViewModel.Source.Name = value;
            }
        }

        private bool UseDefaultAISearch
        {
            get => ViewModel.Source?.UseDefaultAISearch ?? false;
            set
            {
                if (ViewModel.Source == null) return;

                ViewModel.Source.UseDefaultAISearch = value;
            }
        }

        private string Endpoint
        {
            get => ViewModel.Source?.Endpoint ?? string.Empty;
            set
            {
                if (ViewModel.Source == null) return;

                ViewModel.Source.Endpoint = value;
            }
        }

        private string Key
        {
            get => ViewModel.Source?.Key ?? string.Empty;
            set
            {
                if (ViewModel.Source == null) return;

                ViewModel.Source.Key = value;
            }
        }

        /// <summary>
        /// A direct cast: a null source yields null, which the properties below check for, but a
        /// source of a different concrete type throws InvalidCastException whenever this is read.
        /// </summary>
        private IdaSharepointDocumentSourceDM SharepointSource => (IdaSharepointDocumentSourceDM)ViewModel.Source!;

        private IdaBlobStorageDocumentSourceDM BlobStorageSource => (IdaBlobStorageDocumentSourceDM)ViewModel.Source!;

        private string SharePointSite
        {
            get => SharepointSource?.SharePointSite ?? string.Empty;
            set
            {
                if (SharepointSource == null) return;

                SharepointSource.SharePointSite = value;
            }
        }

        /// <summary>
        /// Read-only, so the form can show this value but cannot change it.
        /// </summary>
        private string SharePointLibrary
        {
            get => SharepointSource?.SharePointDocumentLibraryUrl ?? string.Empty;
        }

        private string SharePointQueryPath
        {
            get => SharepointSource?.QueryPath ?? string.Empty;
            set
            {
                if (SharepointSource == null) return;

                SharepointSource.QueryPath = value;
            }
        }

        private string SharePointAzureTenantId
        {
            get => SharepointSource?.AzureTenantId ?? string.Empty;
            set
            {
                if (SharepointSource == null) return;

                SharepointSource.AzureTenantId = value;
            }
        }

        private string DocumentStorageAccountContainerName
        {
            get => BlobStorageSource?.DocumentStorageAccountContainerName ?? string.Empty;
            set
            {
                if (BlobStorageSource == null) return;

                BlobStorageSource.DocumentStorageAccountContainerName = value;
            }
        }

        private string DocumentStorageAccountConnectionString
        {
            get => BlobStorageSource?.DocumentStorageAccountConnectionString ?? string.Empty;
            set
            {
                if (BlobStorageSource == null) return;

                BlobStorageSource.DocumentStorageAccountConnectionString = value;
            }
        }

        /// <summary>
        /// True if the site field reports a validation error or the site is empty; for example, a
        /// source whose SharePointSite is "" counts as invalid even when the field shows no error.
        /// </summary>
        private bool sharePointSiteInvalid => sharePointSiteRef.Error || string.IsNullOrEmpty(SharePointSite);

        protected override void OnInitialized()
        {
            // The last key segment is the source name with spaces removed, so "Team Docs" becomes
            // "TeamDocs".
            InitializeTracking("ida", new string[] { "documentSettings", IdaDocumentSource.Name.Replace(" ", string.Empty) });
            ViewModel.Initialize(IdaDocumentSource);
            SetBindingContext(ViewModel);
        }

        public void Dispose()
        {
            base.Dispose();
        }

        private async Task SaveDocuments()
        {
            await ViewModel.SaveCommand.ExecuteAsync(null);
        }

        private async Task IndexDocuments()
        {
            await ViewModel.IndexCommand.ExecuteAsync(null);
        }

        private async Task ShowDeleteDialog()
        {
            // A new source is deleted at once, with no confirmation dialog.
            if (ViewModel.IsNew)
            {
                await ViewModel.DeleteCommand.ExecuteAsync(null);
                return;
            }

            // The returned dialog reference's Result task completes when the user closes the
            // dialog.
            DialogResult? result = await OkCancelDialog.ShowOkCancelDialog(Dialog, string.Empty, "confirmDeleteDocumentSource", Strings.DeleteDocumentSource, true).Result;
            // A null result counts as canceled, so the delete runs only when a result exists and
            // is not canceled.
            if (!(result?.Canceled ?? true))
                await ViewModel.DeleteCommand.ExecuteAsync(null);
        }
    }
}
