/*
 * Shows a document inside a MudBlazor dialog with the Syncfusion PDF viewer, built by hand in
 * BuildRenderTree instead of Razor markup. Callers open it through Show, which passes the URL, the
 * storage kind and optional collection, item and page values as dialog parameters. After the first
 * render, OnAfterRender hands the URL to the injected view model, and the viewer appears once the
 * view model exposes a non-empty ViewerUrl. The title bar holds close, info and options controls,
 * and the info button opens a drawer for the collection item. Both closing and disposal run the
 * view model's ResetCommand.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.ManagedMetadata;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Syncfusion.Blazor.SfPdfViewer;

namespace Selrodex.UnifiedClient.SharedUI.Components.Ida.Dialogs;

public class DocumentDialog : NowComponent, IDisposable
{
    /// <summary>
    /// SVG path markup passed straight to the Icon parameters. CloseIcon serves both the title
    /// close button and the info drawer's close button.
    /// </summary>
    private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
    private const string InfoIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h2v2h-2zm0 4h2v6h-2zm1-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";
    private const string MoreIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 10c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

    /// <summary>
    /// Supplied by MudBlazor when the component is hosted by the dialog service, and null
    /// otherwise, which is why OnCloseButtonClicked checks it before closing.
    /// </summary>
    [CascadingParameter] private MudDialogInstance? MudDialog { get; set; }
    [Inject] private IBrowser Browser { get; set; }
    [Inject] private IDialogService dialogService { get; set; }
    [Inject] private IDocumentViewerViewModel viewModel { get; set; }

    [Parameter, EditorRequired]
    public string Url { get; set; } = string.Empty;
    [Parameter, EditorRequired]
    public string DriveId { get; set; } = string.Empty;
    [Parameter, EditorRequired]
    public bool IsSharePoint { get; set; } = false;
    [Parameter] public string CollectionId { get; set; } = string.Empty;
    [Parameter] public string ItemId { get; set; } = string.Empty;
    [Parameter] public int Page { get; set; }
    /// <summary>
    /// Starts as an unattached instance and is replaced by the reference capture in
    /// RenderDocumentContent once the viewer has rendered, so DocumentLoaded goes through the
    /// rendered viewer.
    /// </summary>
    public SfPdfViewer2 Viewer { get; set; } = new();
    /// <summary>
    /// Passed to PdfViewerToolbarSettings, so only these tools appear. Download and print are also
    /// disabled on the viewer itself.
    /// </summary>
    List<ToolbarItem> ToolbarItems = new List<ToolbarItem>
    {
        ToolbarItem.PageNavigationTool,
        ToolbarItem.MagnificationTool,
        ToolbarItem.SelectionTool,
        ToolbarItem.PanTool,
        ToolbarItem.SearchOption,
    };

    /// <summary>
    /// On mobile layouts the dialog fills the whole screen; elsewhere it takes 95% of the height
    /// and the width comes from the options set in Show.
    /// </summary>
    private string _dialogStyle
    {
        get
        {
            return 
                LayoutViewModel.IsMobile
                ? "height: 100%; max-height: 100%; width: 100%; max-width: 100%; overflow: hidden;"
                : "height: 95%; overflow: hidden;";
        }
    }

    /// <summary>
    /// Both ids must hold non-whitespace text. For example, CollectionId "abc" with ItemId " "
    /// yields false, so no metadata tags are rendered.
    /// </summary>
    private bool _showManagedMetadataTags
    {
        get
        {
            return !string.IsNullOrWhiteSpace(this.CollectionId) && !string.IsNullOrWhiteSpace(this.ItemId);
        }
    }

    /// <summary>
    /// Set only by the info button and cleared only when the drawer reports it has closed.
    /// </summary>
    private bool _kcItemInfoDrawerOpen;

    /// <summary>
    /// The sequence numbers are fixed per call site so Blazor's diffing can match frames between
    /// renders, and they must stay unique and stable within each method. The drawer is a sibling of
    /// the dialog rather than its child, and DisplayAboveDialog asks it to layer over the dialog.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "id", BuildId("documentViewer"));
        builder.AddComponentParameter(2, "Style", _dialogStyle);
        builder.AddComponentParameter(3, "TitleClass", "px-2 pb-0");
        builder.AddComponentParameter(4, "TitleContent", (RenderFragment)RenderTitleContent);
        builder.AddComponentParameter(5, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.CloseComponent();

        builder.OpenComponent<Drawer>(6);
        builder.AddComponentParameter(7, "Title", Strings.Info);
        builder.AddComponentParameter(8, "CloseButtonIcon", CloseIcon);
        builder.AddComponentParameter(9, "DrawerOpen", _kcItemInfoDrawerOpen);
        // The drawer reports open-state changes through this callback, which is how a close from
        // inside the drawer resets the flag.
        builder.AddComponentParameter(10, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, HandleKCItemInfoDrawerOpenChanged));
        builder.AddComponentParameter(11, "DisplayAboveDialog", true);
        builder.AddComponentParameter(12, "Child", (RenderFragment)RenderInfoDrawerContent);
        builder.CloseComponent();
    }

    private void RenderTitleContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "id", BuildId("titleDiv"));
        builder.AddComponentParameter(2, "Row", true);
        builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(4, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderTitleRow);
        builder.CloseComponent();
    }

    private void RenderTitleRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "id", BuildId("closeButton"));
        builder.AddComponentParameter(2, "Icon", CloseIcon);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseButtonClicked));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex flex-fill");
        builder.AddAttribute(6, "style", "min-width: 0");
        builder.OpenComponent<MudText>(7);
        builder.AddComponentParameter(8, "id", BuildId("title"));
        builder.AddComponentParameter(9, "Typo", Typo.body1);
        builder.AddComponentParameter(10, "Class", "px-2 fw-bold ellipsis");
        // The title is the fixed localized Strings.Document text, not the document's name. The
        // flex-fill wrapper with min-width 0 lets the ellipsis class truncate it in a narrow row.
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, Strings.Document)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudSpacer>(12);
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(13);
        builder.AddComponentParameter(14, "Class", "m-y2 mb-3");
        builder.AddComponentParameter(15, "Row", true);
        builder.AddComponentParameter(16, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(17, "Justify", (Justify?)Justify.FlexEnd);
        builder.AddComponentParameter(18, "Spacing", 0);
        builder.AddComponentParameter(19, "Style", "margin-right:0");
        builder.AddComponentParameter(20, "ChildContent", (RenderFragment)RenderTitleButtons);
        builder.CloseComponent();
    }

    private void RenderTitleButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", InfoIcon);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnInfoButtonClicked));
        builder.CloseComponent();

        builder.OpenComponent<MudMenu>(3);
        builder.AddComponentParameter(4, "id", BuildId("optionsButton"));
        builder.AddComponentParameter(5, "Icon", MoreIcon);
        builder.AddComponentParameter(6, "Class", "d-flex");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<DocumentDialogMenu>(0);
            // CanExecute is read at render time, so the Download item's enabled state only
            // reflects the view model as of the latest render.
            menu.AddComponentParameter(1, "DownloadEnabled", viewModel.TriggerBrowserDownloadCommand.CanExecute(null));
            menu.AddComponentParameter(2, "Download", EventCallback.Factory.Create(this, OnDownloadMenuItemClicked));
            menu.AddComponentParameter(3, "Open", EventCallback.Factory.Create(this, OpenUrl));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudOverlay>(0);
        // Covers the content with a spinner while the view model reports it is busy, for example
        // while a URL command or a download runs.
        builder.AddComponentParameter(1, "Visible", viewModel.IsBusy);
        builder.AddComponentParameter(2, "LightBackground", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(overlay =>
        {
            overlay.OpenComponent<MudProgressCircular>(0);
            overlay.AddComponentParameter(1, "Indeterminate", true);
            overlay.AddComponentParameter(2, "Color", Color.Primary);
            overlay.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(4);
        builder.AddComponentParameter(5, "Spacing", 1);
        builder.AddComponentParameter(6, "Style", "height: 100%; overflow: hidden;");
        // Middle stretching lets the viewer container between the metadata tags and the bottom row
        // take the remaining height.
        builder.AddComponentParameter(7, "StretchItems", (StretchItems?)StretchItems.Middle);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderDocumentContent);
        builder.CloseComponent();
    }

    private void RenderDocumentContent(RenderTreeBuilder builder)
    {
        if (_showManagedMetadataTags)
        {
            builder.OpenComponent<ManagedMetadata>(0);
            builder.AddComponentParameter(1, "CollectionId", CollectionId);
            builder.AddComponentParameter(2, "ItemId", ItemId);
            builder.CloseComponent();
        }

        // On the first render ViewerUrl is normally still empty, because the URL is only handed to
        // the view model in OnAfterRender. The viewer is therefore created on a later render.
        if (!string.IsNullOrEmpty(viewModel.ViewerUrl))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "min-height: 0; overflow: auto; height: 100%");
            builder.OpenComponent<SfPdfViewer2>(5);
            builder.AddComponentParameter(6, "DocumentPath", viewModel.ViewerUrl);
            builder.AddComponentParameter(7, "Height", "100%");
            builder.AddComponentParameter(8, "Width", "100%");
            builder.AddComponentParameter(9, "EnableBookmarkPanel", false);
            builder.AddComponentParameter(10, "EnableDownload", false);
            builder.AddComponentParameter(11, "EnablePrint", false);
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderViewerSettings);
            // Keeps Viewer pointing at the live component so DocumentLoaded can call GoToPageAsync
            // on it.
            builder.AddComponentReferenceCapture(13, value => Viewer = (SfPdfViewer2)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<MudStack>(14);
        builder.AddComponentParameter(15, "id", BuildId("bottomButtonsDiv"));
        builder.AddComponentParameter(16, "Row", true);
        builder.AddComponentParameter(17, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(18, "Justify", (Justify?)Justify.FlexEnd);
        builder.AddComponentParameter(19, "Spacing", 3);
        builder.AddComponentParameter(20, "Class", "d-flex flex-wrap");
        builder.CloseComponent();
    }

    private void RenderViewerSettings(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PdfViewerEvents>(0);
        builder.AddComponentParameter(1, "DocumentLoaded", EventCallback.Factory.Create<LoadEventArgs>(this, DocumentLoaded));
        builder.CloseComponent();

        builder.OpenComponent<PdfViewerToolbarSettings>(2);
        builder.AddComponentParameter(3, "ToolbarItems", ToolbarItems);
        builder.CloseComponent();
    }

    /// <summary>
    /// Starts the drawer with this dialog's collection and item ids, which may be empty strings
    /// when Show was called without them.
    /// </summary>
    private void RenderInfoDrawerContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<KnowledgeCollectionItemInfoDrawer>(0);
        builder.AddComponentParameter(1, "InitialCollectionId", CollectionId);
        builder.AddComponentParameter(2, "InitialItemId", ItemId);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("ida", "documentDialog");

        // The tracking and binding setup runs before the first render, and breakpoint processing
        // feeds LayoutViewModel.IsMobile used by _dialogStyle.
        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
    }

    public void Dispose()
    {
        // Resets the shared view model even when the dialog goes away without the close button, so
        // the next dialog does not start with the previous document's state.
        viewModel.ResetCommand.Execute(null);

        base.Dispose();
    }

    private async Task OpenUrl()
    {
        // Opens AccessUrl, which is held separately from ViewerUrl, so the document opens outside
        // the embedded viewer.
        await Browser.OpenAsync(viewModel.AccessUrl);
    }

    private async Task OnDownloadMenuItemClicked()
    {
        await viewModel.TriggerBrowserDownloadCommand.ExecuteAsync(null);
    }

    private async Task DocumentLoaded(LoadEventArgs args)
    {
        // The page is only applied when it lies inside the loaded document. For example, Page 0
        // (the default from Show) or Page 5 in a 3-page file leaves the viewer on its first page,
        // while Page 2 in a 3-page file navigates.
        if (Page > 0 && Page <= args.PageData.PageCount)
            await Viewer.GoToPageAsync(Page);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // The URL is sent to the view model exactly once per component instance, after parameters
        // have been set and the first frame is on screen.
        if (!firstRender)
            return;

        if (IsSharePoint)
        {
            // SharePoint documents need the drive id alongside the URL; blob storage documents
            // only need the URL.
            viewModel.UpdateSharePointUrlCommand.Execute(new UpdateSharePointUrlParams(Url, DriveId));
        }
        else
        {
            viewModel.UpdateBlobStorageUrlCommand.Execute(Url);
        }
    }

    public static IDialogReference Show(IDialogService dialogService, string url, bool isSharePoint = false, string driveId = "", string collectionId = "", string itemId = "", int page = 0)
    {
        // Keys must match the parameter property names so the dialog service can assign them.
        var param = new DialogParameters
        {
            { nameof(Url), url },
            { nameof(DriveId), driveId },
            { nameof(IsSharePoint), isSharePoint},
            { nameof(CollectionId), collectionId },
            { nameof(ItemId), itemId },
            { "page", page },
        };

        // BackdropClick false keeps a click outside the dialog from closing it, so closing goes
        // through the close button and its reset.
        var options = new DialogOptions
        {
            FullWidth = true,
            MaxWidth = MaxWidth.ExtraLarge,
            BackdropClick = false,
        };

        // The title is an empty string because the title bar is rendered through TitleContent.
        return dialogService.Show<DocumentDialog>(string.Empty, param, options);
    }

    private void OnCloseButtonClicked()
    {
        // Outside a dialog instance the click does nothing, including skipping the reset.
        if (MudDialog is not null)
        {
            viewModel.ResetCommand.Execute(null);
            MudDialog.Close(DialogResult.Ok(true));
        }
    }

    private void OnInfoButtonClicked()
    {
        this._kcItemInfoDrawerOpen = true;
    }

    private void HandleKCItemInfoDrawerOpenChanged(bool open)
    {
        // Only a close is handled here. An open report leaves the flag unchanged, because opening
        // happens through OnInfoButtonClicked.
        if (!open)
        {
            this._kcItemInfoDrawerOpen = false;
        }
    }
}
