/*
 * Dialog that shows the user manual PDF in a Syncfusion viewer, under a title row with a close
 * button and the localized title. Show opens it through IDialogService without a title string,
 * because the title comes from TitleContent. OnInitializedAsync sets up tracking ids, starts
 * breakpoint tracking so the dialog re-renders and recomputes its style, then resolves the PDF's
 * URL into DocumentPath. The close button closes the cascaded dialog instance with an Ok(true)
 * result.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Syncfusion.Blazor.SfPdfViewer;

namespace Selrodex.UnifiedClient.SharedUI.Components.UserManual;
public class UserManualDialog : NowComponent, IDisposable
{
    /// <summary>
    /// Supplied by the dialog host. When it is null, OnCloseButtonClicked does nothing.
    /// </summary>
    [CascadingParameter]
    MudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// Path relative to the library's static content. It is turned into the real URL by
    /// assetsService in OnInitializedAsync.
    /// </summary>
    public static string ManualUrl = "_content/Selrodex.UnifiedClient.SharedUI/assets/ON-NOW-User-Guide-400399-00_Rev_B0D.pdf";

    [Inject] private IAssetsService assetsService { get; set; } = default!;

    [Inject]
    private IBrowser Browser { get; set; } = default!;

    [Inject] private IDialogService dialogService { get; set; } = default!;


    /// <summary>
    /// Mobile layouts fill the whole screen; other layouts use 95% of the height. Breakpoint
    /// tracking in OnInitializedAsync makes this value re-evaluated on re-render.
    /// </summary>
    private string _dialogStyle
    {
        get
        {
            return LayoutViewModel.IsMobile ? "height: 100%; max-height: 100%; width: 100%; max-width: 100%; overflow: hidden;" : "height: 95%; overflow: hidden;";
        }
    }

    /// <summary>
    /// Stays empty until OnInitializedAsync resolves the manual's URL, so the first render passes
    /// an empty path to the viewer.
    /// </summary>
    private string DocumentPath { get; set; } = string.Empty;

    /// <summary>
    /// Toolbar entries offered by the viewer; the bookmark panel is switched off separately.
    /// </summary>
    List<ToolbarItem> ToolbarItems =
    [
        ToolbarItem.PageNavigationTool,
        ToolbarItem.MagnificationTool,
        ToolbarItem.SelectionTool,
        ToolbarItem.PanTool,
        ToolbarItem.SearchOption,
        ToolbarItem.PrintOption,
        ToolbarItem.DownloadOption,
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        // Ids come from BuildId, so they rely on the InitializeTracking call made in
        // OnInitializedAsync.
        builder.AddComponentParameter(1, "id", BuildId("manualViewer"));
        builder.AddComponentParameter(2, "Style", _dialogStyle);
        builder.AddComponentParameter(3, "TitleClass", "px-2 pb-0");
        builder.AddAttribute(4, "TitleContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenComponent<MudStack>(5);
            titleBuilder.AddComponentParameter(6, "id", BuildId("titleDiv"));
            titleBuilder.AddComponentParameter(7, "Row", true);
            titleBuilder.AddComponentParameter(8, "AlignItems", AlignItems.Center);
            titleBuilder.AddComponentParameter(9, "Justify", Justify.SpaceBetween);
            titleBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<MudIconButton>(11);
                rowBuilder.AddComponentParameter(12, "id", BuildId("closeButton"));
                rowBuilder.AddComponentParameter(13, "Icon", Icons.Material.Filled.Close);
                rowBuilder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseButtonClicked));
                rowBuilder.CloseComponent();

                rowBuilder.OpenElement(15, "div");
                rowBuilder.AddAttribute(16, "class", "d-flex flex-fill");
                rowBuilder.AddAttribute(17, "style", "min-width: 0");
                rowBuilder.AddAttribute(18, "b-73thm8uxn7");
                rowBuilder.OpenComponent<MudText>(19);
                rowBuilder.AddComponentParameter(20, "id", BuildId("title"));
                rowBuilder.AddComponentParameter(21, "Typo", Typo.body1);
                rowBuilder.AddComponentParameter(22, "Class", "px-2 fw-bold ellipsis");
                rowBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(24, Strings.UserManual);
                }));
                rowBuilder.CloseComponent();
                rowBuilder.CloseElement();

                rowBuilder.OpenComponent<MudSpacer>(25);
                rowBuilder.CloseComponent();
            }));
            titleBuilder.CloseComponent();
        }));
        builder.AddAttribute(26, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudStack>(27);
            contentBuilder.AddComponentParameter(28, "Spacing", 1);
            contentBuilder.AddComponentParameter(29, "Style", "height:100%;");
            contentBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<SfPdfViewer2>(31);
                stackBuilder.AddComponentParameter(32, "DocumentPath", DocumentPath);
                stackBuilder.AddComponentParameter(33, "Height", "100%");
                stackBuilder.AddComponentParameter(34, "Width", "100%");
                stackBuilder.AddComponentParameter(35, "EnableBookmarkPanel", false);
                stackBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(viewerBuilder =>
                {
                    viewerBuilder.OpenComponent<PdfViewerToolbarSettings>(37);
                    viewerBuilder.AddComponentParameter(38, "ToolbarItems", ToolbarItems);
                    viewerBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Tracking is set up before the await so the first render, which happens while the URL is
    /// being fetched, already builds prefixed ids. Once the task completes, Blazor renders again
    /// with the real DocumentPath.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        InitializeTracking("about", "manualDialog");
        StartProcessingBreakpointChanges();
        DocumentPath = await assetsService.GetFileUrlAsync(ManualUrl);
    }

    /// <summary>
    /// Hides the base Dispose with new. It still calls it, which stops breakpoint tracking.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// BackdropClick = false keeps a click outside the dialog from closing it.
    /// </summary>
    public static IDialogReference Show(IDialogService dialogService)
    {
        var prompt = new DialogParameters();
        return dialogService.Show<UserManualDialog>(string.Empty, prompt, new DialogOptions { FullWidth = true, MaxWidth = MaxWidth.Small, BackdropClick = false });
    }

    private void OnCloseButtonClicked()
    {
        MudDialog?.Close(DialogResult.Ok(true));
    }
}
