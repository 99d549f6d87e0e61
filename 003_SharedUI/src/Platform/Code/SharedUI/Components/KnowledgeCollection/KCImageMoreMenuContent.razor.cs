/*
 * Renders the contents of a MudBlazor more-menu for one image in a knowledge collection, building
 * the render tree in code rather than markup. BuildRenderTree picks which MudMenuItem entries to
 * emit from the Can* parameters, the view model's call state and two AuthorizeView policies, and
 * each entry is built by AddMenuItem with its label from MenuText. Clicks go to handlers that open
 * a viewer, open the item info drawer, spotlight the image through the view model, run the
 * parent's Download callback, or confirm and delete. The view model is bound in OnInitialized,
 * before any render reads its call state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using MudBlazor;
using Microsoft.AspNetCore.Components.Authorization;
using Selrodex.UnifiedClient.SharedUI.Components.Image;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
public class KCImageMoreMenuContent : NowComponent, IDisposable
{
    /// <summary>
    /// Each icon constant is raw SVG inner markup, handed unchanged to MudMenuItem's Icon
    /// parameter.
    /// </summary>
    private const string OpenIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";
    private const string InfoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";
    private const string PinIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M16,9V4l1,0c0.55,0,1-0.45,1-1v0c0-0.55-0.45-1-1-1H7C6.45,2,6,2.45,6,3v0 c0,0.55,0.45,1,1,1l1,0v5c0,1.66-1.34,3-3,3h0v2h5.97v7l1,1l1-1v-7H19v-2h0C17.34,12,16,10.66,16,9z\" fill-rule=\"evenodd\"/></g>";
    private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject] private IDrawerManager drawerManager { get; set; } = null!;
    [Inject] private IKnowledgeCollectionDrawerManager kcDrawerManager { get; set; } = null!;
    [Inject] private NavigationManager navManager { get; set; } = null!;
    [Inject] private IBrowser browser { get; set; } = null!;
    [Inject] private IDialogService dialog { get; set; } = null!;
    [Inject] private IKnowledgeCollectionMoreMenuViewModel viewModel { get; set; } = null!;

    [Parameter, EditorRequired] public EventCallback<bool> OnPerformingAction { get; set; }
    [Parameter, EditorRequired] public string CollectionId { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string ImageId { get; set; } = string.Empty;
    /// <summary>
    /// ThumbnailState is read only on delete, where Failed becomes the boolean flag of
    /// KCMoreMenuItem.
    /// </summary>
    [Parameter, EditorRequired] public KnowledgeItemThumbnailStateDM ThumbnailState { get; set; }
    [Parameter, EditorRequired] public string FullImageUrl { get; set; } = string.Empty;

    [Parameter] public bool CanReadItem { get; set; }
    [Parameter] public bool CanDeleteImage { get; set; }
    /// <summary>
    /// CanDownloadItem is checked inside the download policy fragment, so the Download entry needs
    /// both the policy and this flag.
    /// </summary>
    [Parameter,EditorRequired] public bool CanDownloadItem { get; set; }
    [Parameter,EditorRequired] public EventCallback Download {  get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Open, Info and Spotlight all require read access, while Download and Delete are gated
        // separately below.
        if (CanReadItem)
        {
            AddMenuItem(builder, 0, "openBtn", OpenIcon,
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenImageAsync), Strings.Open);
            AddMenuItem(builder, 10, "infoBtn", InfoIcon,
                EventCallback.Factory.Create<MouseEventArgs>(this, ShowInfoAsync), Strings.Info);

            // Spotlight appears only during an active call and only under the SpotlightImage
            // policy; even then it renders disabled when the view model reports that this image
            // cannot be spotlighted.
            if (viewModel.IsCallActive)
            {
                builder.OpenComponent<AuthorizeView>(20);
                builder.AddComponentParameter(21, "Policy", "SpotlightImage");
                // The Authorized fragment gets its own builder, so sequence numbers inside it
                // start again at 0 rather than continuing after 22.
                builder.AddAttribute(22, "Authorized", (RenderFragment<AuthenticationState>)(context => spotlightBuilder =>
                    AddMenuItem(spotlightBuilder, 0, "spotlightBtn", PinIcon,
                        EventCallback.Factory.Create<MouseEventArgs>(this, SpotlightImageAsync), Strings.Pin,
                        !viewModel.CanSpotlightImage(CollectionId, ImageId))));
                builder.CloseComponent();
            }
        }

        builder.OpenComponent<AuthorizeView>(30);
        builder.AddComponentParameter(31, "Policy", "SharePointFileDownload");
        builder.AddAttribute(32, "Authorized", (RenderFragment<AuthenticationState>)(context => downloadBuilder =>
        {
            if (CanDownloadItem)
            {
                AddMenuItem(downloadBuilder, 0, "downloadBtn", DownloadIcon,
                    EventCallback.Factory.Create<MouseEventArgs>(this, Download), Strings.Download);
            }
        }));
        builder.CloseComponent();

        if (CanDeleteImage)
        {
            // Sequence 40 keeps clear of AddMenuItem's offsets; for example, Info at 10 uses 10 to
            // 15 and never reaches the AuthorizeView at 20 or 30.
            AddMenuItem(builder, 40, "deleteBtn", DeleteIcon,
                EventCallback.Factory.Create<MouseEventArgs>(this, DeleteImage), Strings.Delete);
        }
    }

    /// <summary>
    /// Uses sequence through sequence+5 for one item, which is why callers space their items 10
    /// apart.
    /// </summary>
    private void AddMenuItem(RenderTreeBuilder builder, int sequence, string id, string icon, EventCallback<MouseEventArgs> onClick, string text, bool? disabled = null)
    {
        builder.OpenComponent<MudMenuItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "id", BuildId(id));
        builder.AddComponentParameter(sequence + 2, "Icon", icon);
        builder.AddComponentParameter(sequence + 3, "OnClick", onClick);
        // A null value leaves MudMenuItem's own Disabled default in place; the spotlight entry is
        // the only caller that passes a value.
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(sequence + 4, "Disabled", disabled.Value);
        }
        builder.AddAttribute(sequence + 5, "ChildContent", MenuText(text));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps the label in a body1 MudText; it is static because it reads only its argument.
    /// </summary>
    private static RenderFragment MenuText(string text) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
        builder.CloseComponent();
    };

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "moreMenuContent");
        SetBindingContext(viewModel);
    }
    public new void Dispose()
    {
        base.Dispose();
    }
    private async Task OpenImageAsync()
    {
        // The feature flag chooses between the in-app ImageViewerDialog and opening FullImageUrl
        // through the browser service.
        if(await viewModel.GetImageViewerFeatureEnabledAsync())
        {
            await ImageViewerDialog.ShowAsync(dialog, CollectionId, ImageId, true);
        }
        else
        {
            await browser.OpenAsync(FullImageUrl);
        }
    }

    private void ShowInfoAsync()
    {
        kcDrawerManager.OpenKCItemInfoDrawer(CollectionId, ImageId);
    }

    private async Task SpotlightImageAsync()
    {
        await viewModel.SpotlightImageCommand.ExecuteAsync(new KCMoreMenuItem(CollectionId, ImageId, false, ""));
        // IsSpotlighted is read after the command finishes, and only when it is true does the
        // component move to /call (unless already there) and close both drawers, so an
        // unsuccessful spotlight leaves the view unchanged.
        if(viewModel.IsSpotlighted)
        {
            if (!navManager.IsOnPage("/call"))
            {
                navManager.NavigateTo("/call", false);
            }
            kcDrawerManager.CloseKCCallDetailsDrawer();
            drawerManager.CloseKCPreviewDrawer();
        }
    }

    private async Task DeleteImage()
    {
        if (CanDeleteImage)
        {
            var result = await OkCancelDialog.ShowOkCancelDialog(dialog, Strings.DeleteImage, "kcImage", Strings.DeleteImageConfirmationText).Result;
            // A null dialog result counts as canceled, so only an explicit non-canceled result
            // goes on to delete.
            if (!(result?.Canceled ?? true))
            {
                // Without a parent OnPerformingAction handler the delete command never runs; with
                // one, the parent is notified with true first and the command runs afterward.
                if (OnPerformingAction.HasDelegate)
                {
                    await OnPerformingAction.InvokeAsync(true);
                    await viewModel.DeleteItemCommand.ExecuteAsync(
                        new KCMoreMenuItem(
                            CollectionId, 
                            ImageId,
                            ThumbnailState == KnowledgeItemThumbnailStateDM.Failed,
                            ""));
                }
            }
        }
    }
}
