/*
 * Blazor code-behind for an overlay panel that a JavaScript module makes draggable. After the
 * first render it imports the module and calls its initialize with the panel's element, a .NET
 * object reference and the name of OnDraggingChanged, which the script calls back with the drag
 * state; state changes go to the parent through DraggingChanged. Panel width is recomputed on each
 * breakpoint change from Size and the mobile layout flag. DisposeAsync runs once, asking the
 * module to clean up and releasing it before the base disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public partial class DraggableOverlayPaper : NowComponent, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Parameter] public Size Size { get; set; } = Size.Large;
    [Parameter] public string Style { get; set; } = string.Empty;
    [Parameter, EditorRequired] public RenderFragment Content { get; set; } = null!;
    [Parameter, EditorRequired] public bool IsVisible { get; set; } = false;
    [Parameter] public EventCallback<bool> DraggingChanged { get; set; }

    /// <summary>
    /// Width style set by HandleBreakpointChanged; empty until that runs.
    /// </summary>
    private string? _containerStyle = "";
    /// <summary>
    /// For example "visibility: hidden" when IsVisible is false.
    /// </summary>
    private string ContainerVisibility => "visibility: " + (IsVisible ? "visible" : "hidden");
    private bool _disposed = false;
    private IJSObjectReference? _jsDraggableCallOverlayModule = null;
    /// <summary>
    /// Created in OnInitialized so it already exists when OnAfterRenderAsync hands it to the
    /// script.
    /// </summary>
    private DotNetObjectReference<DraggableOverlayPaper>? _thisDotNetRef = null;
    private ElementReference _draggableElementRef;
    private bool _isDragging = false;

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new string[]
        {
            "draggableOverlayPaper"
        });
        StartProcessingBreakpointChanges(HandleBreakpointChanged);
        _thisDotNetRef = DotNetObjectReference.Create(this);

    }

    public async ValueTask DisposeAsync()
    {
        // The flag makes repeated DisposeAsync calls no-ops and stops OnAfterRenderAsync from
        // importing the module after disposal.
        if (!_disposed)
        {
            _disposed = true;
            // Null when the import failed or the first render never ran, in which case the
            // JavaScript cleanup is skipped.
            if (_jsDraggableCallOverlayModule != null)
            {
                await _jsDraggableCallOverlayModule.InvokeVoidAsync("cleanUp");
                await _jsDraggableCallOverlayModule.DisposeAsync();
            }
            Dispose();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_disposed)
        {
            try
            {
                _jsDraggableCallOverlayModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Selrodex.UnifiedClient.SharedUI/Shared/DraggableOverlayPaper.razor.js");
            }
            catch (Exception ex)
            {
                // A failed import is only logged; the module stays null, so initialize below is
                // skipped and the panel is not draggable.
                Console.WriteLine("DraggableOverlayPaper Error importing JS module: " + ex.Message);
            }
            if (_jsDraggableCallOverlayModule != null)
            {
                // nameof keeps the callback name passed to the script in step with the method if
                // it is renamed.
                await _jsDraggableCallOverlayModule.InvokeVoidAsync("initialize", _draggableElementRef, _thisDotNetRef, nameof(OnDraggingChanged));
            }
        }
    }

    private void HandleBreakpointChanged()
    {
        // Small and Medium give fixed widths whatever the device; any other Size, including the
        // default Large, gets 280px on mobile and 340px otherwise.
        if (Size == Size.Small)
        {
            _containerStyle = "width: 200px";
        }
        else if (Size == Size.Medium)
        {
            _containerStyle = "width: 240px";
        }
        else if (LayoutViewModel.IsMobile)
        {
            _containerStyle = "width: 280px";
        }
        else
        {
            _containerStyle = "width: 340px";
        }
    }

    [JSInvokable]
    public async Task OnDraggingChanged(bool isDragging)
    {
        // Only real transitions reach the parent: reports of true, true, false raise
        // DraggingChanged twice, with true and then false.
        if (isDragging != _isDragging)
        {
            await DraggingChanged.InvokeAsync(isDragging);
        }

        _isDragging = isDragging;
    }
}
