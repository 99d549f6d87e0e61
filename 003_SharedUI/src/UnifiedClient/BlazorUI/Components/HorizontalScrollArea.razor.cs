/*
 * Wraps caller content in a horizontally scrolling row, optionally followed by a "View All"
 * button. Scroll events, plus the size changes wired up after the first render, all go to
 * ScrollChanged. ScrollChanged starts a one-shot 200 ms timer. When the timer fires, it asks a
 * global JS function whether the element identified by Id is at its scroll limits and passes the
 * result to OnScrollChanged. Parents can scroll by one ContainerWidth per call, or request a
 * limits report without a scroll.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.SharedUI.Components;
using MudBlazor;
using System.Timers;
using Selrodex.UnifiedClient.Resources;


namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class HorizontalScrollArea : NowComponent, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Rendered as the div's id and passed to both global JS functions, so it should be unique on
    /// the page.
    /// </summary>
    [Parameter, EditorRequired] public string Id { get; set; } = string.Empty;
    [Parameter] public RenderFragment? ScrollAreaContent { get; set; }
    [Parameter] public Action<ScrollLimits>? OnScrollChanged { get; set; }
    /// <summary>
    /// Distance in pixels that ScrollAsync moves per call.
    /// </summary>
    [Parameter] public int ContainerWidth { get; set; } = 300;   // Default to 300px

    // View All Button
    [Parameter] public bool ShowViewAll { get; set; }
    [Parameter] public EventCallback OnViewAllClicked { get; set; }

    private ElementReference? _scrollArea;
    private System.Timers.Timer? _scrollTimer;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", "pb-4 horizontal-scroll");
        builder.AddAttribute(3, "onscroll", EventCallback.Factory.Create<EventArgs>(this, ScrollChanged));
        // The captured reference is only available after rendering, which is why
        // OnAfterRenderAsync checks HasValue before using it.
        builder.AddElementReferenceCapture(4, value => _scrollArea = value);
        builder.OpenComponent<MudStack>(5);
        builder.AddComponentParameter(6, "Row", true);
        builder.AddComponentParameter(7, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(8, "Justify", Justify.FlexStart);
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.AddContent(10, ScrollAreaContent);
            if (ShowViewAll)
            {
                stackBuilder.OpenElement(11, "div");
                // The button snaps like the items before it, so scrolling to the end aligns on it.
                stackBuilder.AddAttribute(12, "style", "scroll-snap-align: start;");
                stackBuilder.AddAttribute(13, "class", "flex-shrink-0");
                stackBuilder.OpenComponent<MudButton>(14);
                stackBuilder.AddComponentParameter(15, "Class", "px-4");
                stackBuilder.AddComponentParameter(16, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
                stackBuilder.AddComponentParameter(17, "Variant", Variant.Outlined);
                stackBuilder.AddComponentParameter(18, "Color", Color.Info);
                stackBuilder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnViewAllClicked));
                stackBuilder.AddComponentParameter(20, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(21, Strings.ViewAll)));
                stackBuilder.CloseComponent();
                stackBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", "horizontalScrollArea");
    }

    public void Dispose()
    {
        // Stops a pending tick so that no limits query runs after the component is gone.
        if (_scrollTimer != null)
        {
            _scrollTimer.Stop();
            _scrollTimer.Dispose();
            _scrollTimer = null;
        }
        base.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Layout has completed, wire up the scroll event listener and resize handler
            // to track changes to the scrollArea element
            if (_scrollArea.HasValue)
            {
                // The same ScrollChanged handler serves size changes, so resizing also triggers a
                // limits report.
                await StartProcessingSizeChangesAsync(_scrollArea.Value, ScrollChanged);
            }
        }
    }

    private void ScrollChanged()
    {
        // The timer is created lazily on the first scroll and reused after that.
        if (_scrollTimer == null)
        {
            _scrollTimer = new System.Timers.Timer(200);
            _scrollTimer.Elapsed += async (obj, e) =>
            {
                // Runs on a timer thread, 200 ms after Start, and queries the element by Id rather
                // than by the captured reference.
                ScrollLimits scrollLimits = await JS.InvokeAsync<ScrollLimits>("IsElementAtScrollLimit", Id);
                OnScrollChanged?.Invoke(scrollLimits);
            };
            // With AutoReset off, each Start produces at most one tick rather than a repeating
            // query.
            _scrollTimer.AutoReset = false;
        }

        // On rapid scroll changes the pending timer coalesces them so blazor will not re-render for each scroll
        _scrollTimer.Start();
    }

    public async Task ScrollAsync(bool scrollRight)
    {
        // Example: with the default width of 300, scrolling right passes 300 and scrolling left
        // passes -300.
        await JS.InvokeVoidAsync("ScrollElement", Id, scrollRight ? ContainerWidth : -ContainerWidth);
    }

    /// <summary>
    /// Lets a parent get a fresh limits report, with the usual 200 ms delay, without a scroll
    /// event.
    /// </summary>
    public void ForceScrollChanged()
    {
        ScrollChanged();
    }
}
