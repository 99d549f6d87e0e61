// Stand-in for the Syncfusion.Blazor package: SfPdfViewer2 showing the PDF in the browser's own viewer in an <iframe>.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Syncfusion.Blazor.SfPdfViewer;

public enum ToolbarItem
{
    PageNavigationTool,
    MagnificationTool,
    SelectionTool,
    PanTool,
    SearchOption,
    PrintOption,
    DownloadOption
}

public class PageData
{
    public int PageCount { get; set; }
}

public class LoadEventArgs
{
    public PageData PageData { get; set; } = new();
}

public class SfPdfViewer2 : ComponentBase, IAsyncDisposable
{
    private IJSObjectReference? _module;
    private string? _loadedPath;
    private string? _source;
    private bool _isBlob;
    private int _page = 1;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string? DocumentPath { get; set; }
    [Parameter] public string Height { get; set; } = "100%";
    [Parameter] public string Width { get; set; } = "100%";
    [Parameter] public bool EnableBookmarkPanel { get; set; } = true;
    [Parameter] public bool EnableDownload { get; set; } = true;
    [Parameter] public bool EnablePrint { get; set; } = true;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal PdfViewerEvents? Events { get; set; }
    internal List<ToolbarItem>? ToolbarItems { get; set; }

    public Task GoToPageAsync(int pageNumber)
    {
        _page = Math.Max(1, pageNumber);
        return InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<SfPdfViewer2>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        if (_source != null)
        {
            var items = (ToolbarItems ?? Enum.GetValues<ToolbarItem>().ToList())
                .Where(i => (EnableDownload || i != ToolbarItem.DownloadOption) && (EnablePrint || i != ToolbarItem.PrintOption));
            builder.OpenElement(4, "iframe");
            builder.SetKey(_page);
            // The browser viewer's toolbar can only be shown or hidden as a whole, so the chosen
            // ToolbarItems count only as none or some, unlike the library, which shows each listed
            // item on its own toolbar.
            builder.AddAttribute(5, "src", $"{_source}#page={_page}&toolbar={(items.Any() ? 1 : 0)}&navpanes={(EnableBookmarkPanel ? 1 : 0)}");
            builder.AddAttribute(6, "title", DocumentPath);
            builder.AddAttribute(7, "style", $"width:{Width};height:{Height};border:none;display:block");
            builder.CloseElement();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (DocumentPath == _loadedPath)
            return;

        _loadedPath = DocumentPath;
        _module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Syncfusion.Blazor/pdfviewer.js");
        await ReleaseAsync();
        _page = 1;
        var pageCount = 0;
        if (!string.IsNullOrEmpty(DocumentPath))
        {
            try
            {
                // If this call throws a JSException, the iframe points straight at DocumentPath
                // and DocumentLoaded then reports a PageCount of 0, whereas the library reports
                // the document's actual page count.
                var loaded = await _module.InvokeAsync<LoadedDocument>("load", DocumentPath);
                (_source, _isBlob, pageCount) = (loaded.Url, true, loaded.PageCount);
            }
            catch (JSException)
            {
                (_source, _isBlob) = (DocumentPath, false);
            }
        }

        StateHasChanged();
        if (Events != null && _source != null)
        {
            await Events.DocumentLoaded.InvokeAsync(new LoadEventArgs { PageData = new PageData { PageCount = pageCount } });
        }
    }

    private async Task ReleaseAsync()
    {
        if (_isBlob && _module != null)
            await _module.InvokeVoidAsync("unload", _source);
        (_source, _isBlob) = (null, false);
    }

    public async ValueTask DisposeAsync()
    {
        if (_module != null)
        {
            try
            {
                await ReleaseAsync();
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    private sealed record LoadedDocument(string Url, int PageCount);
}

public class PdfViewerEvents : ComponentBase
{
    [CascadingParameter] private SfPdfViewer2? Viewer { get; set; }

    [Parameter] public EventCallback<LoadEventArgs> DocumentLoaded { get; set; }

    protected override void OnInitialized()
    {
        if (Viewer != null)
            Viewer.Events = this;
    }
}

public class PdfViewerToolbarSettings : ComponentBase
{
    [CascadingParameter] private SfPdfViewer2? Viewer { get; set; }

    [Parameter] public List<ToolbarItem>? ToolbarItems { get; set; }

    protected override void OnParametersSet()
    {
        if (Viewer != null)
            Viewer.ToolbarItems = ToolbarItems;
    }
}
