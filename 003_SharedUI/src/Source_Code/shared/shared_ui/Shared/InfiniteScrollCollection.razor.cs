using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using AsyncAwaitBestPractices;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class InfiniteScrollCollection<TItem> : Collection<TItem>, IAsyncDisposable
{
    /// <summary>
    /// Template to display while more records are loading (should just use simple controls).
    /// </summary>
    [Parameter]
    public RenderFragment? InfiniteScrollLoadingTemplate { get; set; }

    /// <summary>
    /// Informs the parent holding the collection if there are more items to be loaded for the Collection.  Use
    /// Two way binding when this properly to allow the component to return false for more Items.  By default
    /// The current infinite scrolling collection has no restriction on the maximum size.
    /// </summary>
    [Parameter]
    public bool InfiniteScrollMoreItems { get; set; } = true;

    /// <summary>
    /// Defines a callback that asynchronously provides data through the "Items" RenderFragment
    /// </summary>
    /// <returns>Returns a boolean to inform the collection if more items are available to load.</returns>
    public delegate Task<bool> InfiniteScrollItemsProviderDelegate();

    /// <summary>
    /// Delegate to inform the Collection if there are additional Items to load
    /// </summary>
    [Parameter]
    public InfiniteScrollItemsProviderDelegate? InfiniteScrollItemsProvider { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.AddContent(0, RenderBase());
        builder.AddMarkupContent(1, "\r\n\r\n");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "height:1px;flex-shrink:0");
        builder.AddElementReferenceCapture(4, (__value) => {
        _lastItemIndicator = __value;
    }
    );
        builder.CloseElement();
        if(_loading) {
            builder.AddContent(5, InfiniteScrollLoadingTemplate);
        }
    }

    /// <summary>
    /// RenderFragment for render the base element.
    /// </summary>
    private RenderFragment RenderBase() =>
        builder => base.BuildRenderTree(builder);

    [Inject]
    private IJSRuntime JS { get; set; }

    /// <summary>
    /// JS object reference.
    /// </summary>
    private IJSObjectReference? _componentJsModule;

    /// <summary>
    /// JS object reference for dot net class library instance.
    /// In this case, this component.
    /// </summary>
    private DotNetObjectReference<InfiniteScrollCollection<TItem>>? _thisDotNetRef;

    /// <summary>
    /// JS object reference to hold initialized JS observer object.
    /// </summary>
    private IJSObjectReference? _jsLoadingObserver;

    /// <summary>
    /// Element reference for the last item to be loaded.
    /// </summary>
    private ElementReference? _lastItemIndicator;

    /// <summary>
    /// Bool to determine whether component is in loading state;
    /// </summary>
    private bool _loading;

    /// <summary>
    /// Ensures object cleanup is executed only once.
    /// </summary>
    private bool _disposed;

    protected override void OnInitialized() {
        base.OnInitialized();

        InitializeTracking("shared", "infinteScrollCollection");

        // Bring an object reference to this to JS interop.
        _thisDotNetRef = DotNetObjectReference.Create(this);
    }

    protected override async Task OnParametersSetAsync() {

        // Configure component observer.
        // This configuration is the second of the two executions.
        // The first being done in OnAfterRenderAsync().
        await ConfigureObserverAsync();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender) {
        if(firstRender && !_disposed) {
            if(_lastItemIndicator == null) {
                return;
            }

            _componentJsModule = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Selrodex.UnifiedClient.SharedUI/Shared/InfiniteScrollCollection.razor.js");
            _jsLoadingObserver = await _componentJsModule.InvokeAsync<IJSObjectReference>(
                "initialize", _lastItemIndicator, _thisDotNetRef);

            // Configure component observer.
            // This configuration is the first of the two configurations.
            // The second being done in OnParametersSetAsync().
            await ConfigureObserverAsync();
        }
    }

    /// <summary>
    /// This is called after the component receives new data and when the component first renders.
    /// The method instructs the JS to disconnect or re-connect the observer.. or not.
    /// </summary>
    private async Task ConfigureObserverAsync() {
        if(!_disposed && !_loading && _jsLoadingObserver != null) {
            if(Items!= null && Items.Any() && InfiniteScrollMoreItems) {
                await _jsLoadingObserver.InvokeVoidAsync("connectObserver");
            } else {
                await _jsLoadingObserver.InvokeVoidAsync("disconnectObserver");
            }
        }
    }

    public async ValueTask DisposeAsync() {
        if(!_disposed) {
            _disposed = true;

            if(_jsLoadingObserver != null) {
                await _jsLoadingObserver.InvokeVoidAsync("disconnectObserver");
                await _jsLoadingObserver.DisposeAsync();
                _jsLoadingObserver = null;
            }

            if(_componentJsModule != null) {
                await _componentJsModule.DisposeAsync();
                _componentJsModule = null;
            }

            if(_thisDotNetRef != null) {
                _thisDotNetRef.Dispose();
                _thisDotNetRef = null;
            }

            Dispose();
        }
    }

    /// <summary>
    /// Method for JS invocation called by JS to load the next page of data.
    /// Current implementation of the JS leverages intersection method.
    /// </summary>
    [JSInvokable]
    public async Task LoadMoreItems() {
        if(!_disposed && !_loading) {
            if(InfiniteScrollItemsProvider != null) {
                try {
                    int currentScrollTop = Int32.MaxValue;

                    if(_jsLoadingObserver != null) {
                        currentScrollTop = await _jsLoadingObserver.InvokeAsync<int>("getCurrentScrollTop");
                    }

                    _loading = true;
                    StateHasChanged();

                    InfiniteScrollMoreItems = await InfiniteScrollItemsProvider();
                    if(_jsLoadingObserver != null) {
                        if(currentScrollTop != Int32.MaxValue) {
                            await _jsLoadingObserver.InvokeVoidAsync("setScrollTop", currentScrollTop);
                        }
                        if(InfiniteScrollMoreItems) {
                            await _jsLoadingObserver.InvokeVoidAsync("connectObserver");
                        }
                    }
                } finally {
                    _loading = false;
                }

                StateHasChanged();
            }
        }
    }
}
