/*
 * Renders the more-menu contents for one video recording in a knowledge collection, building
 * MudMenuItem entries in code. Open and Info need CanReadItem, Download needs both the
 * SharePointFileDownload policy and CanDownloadItem, and Delete needs CanDeleteItem. Each entry
 * goes through AddMenuItem with a MenuText label. Clicks open the video viewer dialog, open the
 * item info drawer, run the parent's Download callback, or confirm and then delete through the
 * injected view model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Shared;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Components.Video;
using System;
using Microsoft.AspNetCore.Components.Authorization;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
public class KCVideoRecordingMoreMenuContent : NowComponent
{
    private const string OpenIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";
    private const string InfoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";
    private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject] private IKnowledgeCollectionDrawerManager kcDrawerManager { get; set; } = null!;
    [Inject] private IDialogService dialog { get; set; } = null!;
    /// <summary>
    /// This view model is used only by the delete handler and is never set as a binding context.
    /// </summary>
    [Inject] private IVideoRecordingMoreMenuViewModel videoRecordingMoreMenuModel { get; set; } = null!;

    [Parameter, EditorRequired] public EventCallback<bool> OnPerformingAction { get; set; }
    [Parameter, EditorRequired] public string CollectionId { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string ItemId { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string FullItemUrl { get; set; } = string.Empty;
    [Parameter, EditorRequired] public KnowledgeItemThumbnailStateDM ThumbnailState { get; set; }

    [Parameter] public bool CanReadItem { get; set; }
    [Parameter] public bool CanDeleteItem { get; set; }
    [Parameter, EditorRequired] public bool CanDownloadItem { get; set; }
    [Parameter, EditorRequired] public EventCallback Download { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CanReadItem)
        {
            AddMenuItem(builder, 0, "openBtn", OpenIcon,
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenVideoRecording), Strings.Open);
            AddMenuItem(builder, 10, "infoBtn", InfoIcon,
                EventCallback.Factory.Create<MouseEventArgs>(this, ShowInfoAsync), Strings.Info);
        }

        // The Authorized fragment has its own builder starting at sequence 0, and CanDownloadItem
        // is checked inside it, so the entry needs both the policy and the flag.
        builder.OpenComponent<AuthorizeView>(20);
        builder.AddComponentParameter(21, "Policy", "SharePointFileDownload");
        builder.AddAttribute(22, "Authorized", (RenderFragment<AuthenticationState>)(context => downloadBuilder =>
        {
            if (CanDownloadItem)
            {
                AddMenuItem(downloadBuilder, 0, "downloadBtn", DownloadIcon,
                    EventCallback.Factory.Create<MouseEventArgs>(this, Download), Strings.Download);
            }
        }));
        builder.CloseComponent();

        if (CanDeleteItem)
        {
            // Sequence 30 stays clear of the Info item's range, 10 to 14, and the AuthorizeView at
            // 20 to 22.
            AddMenuItem(builder, 30, "deleteBtn", DeleteIcon,
                EventCallback.Factory.Create<MouseEventArgs>(this, DeleteVideoRecordingAsync), Strings.Delete);
        }
    }

    /// <summary>
    /// Uses sequence through sequence+4 per item and has no disabled option, so every entry renders
    /// enabled.
    /// </summary>
    private void AddMenuItem(RenderTreeBuilder builder, int sequence, string id, string icon, EventCallback<MouseEventArgs> onClick, string text)
    {
        builder.OpenComponent<MudMenuItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "id", BuildId(id));
        builder.AddComponentParameter(sequence + 2, "Icon", icon);
        builder.AddComponentParameter(sequence + 3, "OnClick", onClick);
        builder.AddAttribute(sequence + 4, "ChildContent", MenuText(text));
        builder.CloseComponent();
    }

    private static RenderFragment MenuText(string text) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
        builder.CloseComponent();
    };

    protected override void OnInitialized()
    {
        // Only tracking is set up here; no binding context is registered.
        InitializeTracking("collection", "videoRecordingMoreMenuContent");
    }

    private void OpenVideoRecording()
    {
        VideoViewerDialog.Show(dialog, CollectionId, ItemId, false);
    }

    private void ShowInfoAsync()
    {
        kcDrawerManager.OpenKCItemInfoDrawer(CollectionId, ItemId);
    }

    private async Task DeleteVideoRecordingAsync()
    {
        // CanDeleteItem is checked again here, even though the Delete entry is only rendered when
        // it is true.
        if (CanDeleteItem)
        {
            var result = await OkCancelDialog.ShowOkCancelDialog(dialog, Strings.DeleteVideo, "kcVideoRecording", Strings.DeleteVideoConfirmationText).Result;
            // A null dialog result is treated as canceled, so deletion proceeds only on an
            // explicit non-canceled result.
            if (!(result?.Canceled ?? true))
            {
                // The delete command runs only when a parent handler is attached, and the parent
                // is notified with true before the command starts.
                if (OnPerformingAction.HasDelegate)
                {
                    await OnPerformingAction.InvokeAsync(true);
                    // A Failed thumbnail state is converted into the boolean third argument of
                    // DeleteSharePointItemParameters.
                    await videoRecordingMoreMenuModel.DeleteSharePointItemCommand.ExecuteAsync(new DeleteSharePointItemParameters(CollectionId, ItemId, ThumbnailState == KnowledgeItemThumbnailStateDM.Failed));
                }
            }
        }
    }
}
