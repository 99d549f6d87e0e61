/*
 * Renders the per-file action menu of a knowledge collection as MudBlazor menu items, showing only
 * the entries that the permission parameters allow. Clicks either open the file, show the item
 * info drawer, start the parent's download callback, or go through a dialog before running a
 * view-model command. Rename and delete tell the parent through OnPerformingAction before the
 * command runs, and run the command only when the parent has bound that callback. OnInitialized
 * binds the injected view model before any of this is used.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Components.Ida.Dialogs;


namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection
{
    public class KCFileMoreMenuContent : NowComponent
    {
        /// <summary>
        /// SVG markup for each entry, passed unchanged to MudMenuItem's Icon parameter.
        /// </summary>
        private const string OpenIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";
        private const string InfoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";
        private const string RenameIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        [Inject]
        private IKnowledgeCollectionDrawerManager kcDrawerManager { get; set; } = null!;


        [Inject]
        private IBrowser browser { get; set; } = null!;
        [Inject]
        private IDialogService dialog { get; set; } = null!;

        [Inject]
        private IKnowledgeCollectionMoreMenuViewModel viewModel { get; set; } = null!;
        /// <summary>
        /// Raised with true before a rename or delete command runs, and with false after a rename
        /// completes.
        /// </summary>
        [Parameter, EditorRequired]
        public EventCallback<bool> OnPerformingAction { get; set; }
        [Parameter, EditorRequired]
        public string CollectionId { get; set; } = string.Empty;
        [Parameter, EditorRequired]
        public string ItemId { get; set; } = string.Empty;
        [Parameter, EditorRequired]
        public string DriveId { get; set; } = string.Empty;
        [Parameter, EditorRequired]
        public string FileName { get; set; } = string.Empty;
        [Parameter, EditorRequired]
        public string FullItemUrl { get; set; } = string.Empty;
        [Parameter, EditorRequired]
        public string FileContentType { get; set; } = string.Empty;
        /// <summary>
        /// Compared with Submitted when deleting, and the result is passed into the delete request.
        /// </summary>
        [Parameter, EditorRequired]
        public KnowledgeItemThumbnailStateDM ThumbnailState { get; set; }
        [Parameter]
        public bool CanReadItem { get; set; }
        [Parameter]
        public bool CanDeleteItem { get; set; }
        [Parameter]
        public bool CanRenameItem { get; set; }
        [Parameter, EditorRequired]
        public bool CanDownloadItem { get; set; }
        [Parameter, EditorRequired]
        public EventCallback Download { get; set; }
        /// <summary>
        /// Top-level sequence numbers 0 to 7 stay fixed whichever entries are skipped, so Blazor's
        /// diffing matches entries across renders even when permission flags change.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CanReadItem)
            {
                AddMenuItem(builder, 0, "openBtn", OpenIcon,
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OpenFile)), Strings.Open);
                AddMenuItem(builder, 1, "infoBtn", InfoIcon,
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ShowInfoAsync)), Strings.Info);
            }
            if (CanRenameItem)
            {
                AddMenuItem(builder, 2, "renameBtn", RenameIcon,
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(RenameFileAsync)), Strings.Rename);
            }
            // Download shows only when the user meets the SharePointFileDownload policy and
            // CanDownloadItem is true; if either fails, the AuthorizeView renders nothing.
            builder.OpenComponent<AuthorizeView>(3);
            builder.AddComponentParameter(4, "Policy", "SharePointFileDownload");
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
            {
                if (CanDownloadItem)
                {
                    AddMenuItem(authorizedBuilder, 6, "downloadBtn", DownloadIcon,
                        EventCallback.Factory.Create<MouseEventArgs>(this, Download), Strings.Download);
                }
            }));
            builder.CloseComponent();
            if (CanDeleteItem)
            {
                AddMenuItem(builder, 7, "deleteBtn", DeleteIcon,
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(DeleteFileAsync)), Strings.Delete);
            }
        }
        /// <summary>
        /// Wraps each entry in a region so its inner sequence numbers restart at 0 and cannot clash
        /// with the caller's numbering.
        /// </summary>
        private void AddMenuItem(RenderTreeBuilder builder, int sequence, string id, string icon,
                                 EventCallback<MouseEventArgs> onClick, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudMenuItem>(0);
            // BuildId turns the short name into the element id used for the menu item.
            builder.AddComponentParameter(1, "id", BuildId(id));
            builder.AddComponentParameter(2, "Icon", icon);
            builder.AddComponentParameter(3, "OnClick", onClick);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<MudText>(0);
                contentBuilder.AddComponentParameter(1, "Typo", Typo.body1);
                contentBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
        /// <summary>
        /// Registers tracking for this component and sets the view model as binding context before
        /// the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("collection", new string[] { "fileMoreMenuContent" });
            SetBindingContext(viewModel);
        }
        /// <summary>
        /// Forwards disposal to the base component.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Only an exact "application/pdf" content type opens the in-app document dialog with
        /// drive, collection and item ids. Any other value, including a differently cased one,
        /// opens FullItemUrl through the browser service.
        /// </summary>
        private async Task OpenFile()
        {
            if (FileContentType == "application/pdf")
            {
                DocumentDialog.Show(dialog, FullItemUrl, true, DriveId, CollectionId, ItemId);
            }
            else
            {
                await browser.OpenAsync(FullItemUrl);
            }
        }
        /// <summary>
        /// Opens the item info drawer for this collection and item.
        /// </summary>
        private void ShowInfoAsync()
        {
            kcDrawerManager.OpenKCItemInfoDrawer(CollectionId, ItemId);
        }
        /// <summary>
        /// CanDeleteItem is checked again at click time because the parameter may have changed
        /// since the menu rendered.
        /// </summary>
        private async Task DeleteFileAsync()
        {
            if (CanDeleteItem)
            {
                // A dismissed dialog returns null, which GetValueOrDefault turns into false, so
                // only an explicit OK continues.
                bool confirmed = (await OkCancelDialog.ShowOkCancelDialog(dialog,
                              Strings.DeleteFile, "kcFile", Strings.DeleteFileConfirmationText,
                              true, string.Empty).GetReturnValueAsync<bool?>()).GetValueOrDefault();

                if (confirmed)
                {
                    // With no delegate bound, the delete command does not run even after
                    // confirmation.
                    if (OnPerformingAction.HasDelegate)
                    {
                        await OnPerformingAction.InvokeAsync(true);
                        // The flag is true only when ThumbnailState is Submitted; the new-name
                        // field is empty because deletion needs none.
                        await viewModel.DeleteItemCommand.ExecuteAsync(new KCMoreMenuItem(CollectionId, ItemId, (ThumbnailState == KnowledgeItemThumbnailStateDM.Submitted), string.Empty));
                    }
                }
            }
        }
        private async Task RenameFileAsync()
        {
            if (CanRenameItem)
            {
                // The current name is passed to the dialog so it can prefill the field.
                var parameters = new DialogParameters();
                parameters.Add("FileName", FileName);

                // Clicking the backdrop does not close the dialog, so it ends only through its own
                // buttons.
                var options = new DialogOptions
                {
                    BackdropClick = false,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true
                };

                string? newFileName = await dialog.Show<RenameFileDialog>(Strings.RenameFile,
                                      parameters, options).GetReturnValueAsync<string?>();

                // A cancelled dialog returns null and is ignored. Equals is ordinal and
                // case-sensitive, so changing "Report.pdf" to "report.pdf" counts as a rename,
                // while an unchanged name does nothing.
                if (newFileName != null && !FileName.Equals(newFileName))
                {
                    if (OnPerformingAction.HasDelegate)
                    {
                        // Busy is set to true before the command and false after it, so the parent
                        // can block or show progress for the whole rename.
                        await OnPerformingAction.InvokeAsync(true);
                        await viewModel.RenameItemCommand.ExecuteAsync(new KCMoreMenuItem(CollectionId, ItemId, false, newFileName));
                        await OnPerformingAction.InvokeAsync(false);
                    }
                }
            }
        }
    }
}
