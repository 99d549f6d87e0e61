/*
 * Frames the content under MainLayout in a flat, square MudPaper whose height follows the
 * viewport, with a ToolBar after it unless the view model reports mobile full-screen. It cascades
 * itself by name so nested layouts can set HideOverflow. UpdateLayoutHeight recomputes the height
 * when the view model reports a breakpoint, full-screen or call change, on navigation, and when
 * the browser module reports a resize. OnInitialized creates the .NET reference and subscriptions,
 * the first render loads the module and passes it that reference, and DisposeAsync unwinds both.
 */
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Layouts;

[Layout(typeof(MainLayout))]
public class FullScreenLayout : LayoutComponentBase, IAsyncDisposable
{

    #region Properties

    [Inject] IJSRuntime JS { get; set; }
    [Inject] NavigationManager navMan { get; set; }
    [Inject] ILayoutViewModel viewModel { get; set; }

    [CascadingParameter] private MainLayout MainLayout { get; set; }

    #endregion

    #region Delegates

    #endregion

    #region Fields
    private IJSObjectReference _fullScreenLayoutModule;

    private IJSObjectReference _jsWindowResizeCallback;
    private DotNetObjectReference<FullScreenLayout> _thisDotNetRef;

    /// <summary>
    /// Starting height, kept until UpdateLayoutHeight first runs. OnInitialized does not call it,
    /// so at first only the app bar height is subtracted.
    /// </summary>
    string _paperHeight = "calc(100dvh - var(--mud-appbar-height))";

    /// <summary>
    /// Stays empty, so the paper gets no classes, until something assigns HideOverflow.
    /// </summary>
    string _paperClass = string.Empty;

    bool _hideOverflow = true;
    /// <summary>
    /// Rebuilds the paper class using IsFullScreen as read at that moment, so a later full-screen
    /// change on its own leaves the class as it was. Example: setting false while full-screen gives
    /// "d-flex flex-column flex-grow-1 overflow-scroll rounded-0".
    /// </summary>
    public bool HideOverflow
    {
        get => _hideOverflow;
        set
        {
            _hideOverflow = value;
            _paperClass = $"d-flex flex-column flex-grow-1 overflow-{(_hideOverflow ? "hidden" : "scroll")}" +
                $"{(viewModel.IsFullScreen ? " rounded-0" : "")}";
            StateHasChanged();
        }
    }

    /// <summary>
    /// Set first in DisposeAsync, so repeated disposal does nothing and a first-render callback
    /// arriving after disposal skips loading the module.
    /// </summary>
    bool _disposed = false;
    #endregion

    #region Constructor

    #endregion

    #region Methods

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<FullScreenLayout>>(0);
        builder.AddComponentParameter(1, "Name", "FullScreenLayout");
        builder.AddComponentParameter(2, "Value", this);
        builder.AddComponentParameter(3, "IsFixed", true);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(cascadeContent =>
        {
            cascadeContent.OpenComponent<MudPaper>(5);
            cascadeContent.AddComponentParameter(6, "id", "fslPaper");
            cascadeContent.AddComponentParameter(7, "Elevation", 0);
            cascadeContent.AddComponentParameter(8, "Square", true);
            cascadeContent.AddComponentParameter(9, "Class", _paperClass);
            cascadeContent.AddComponentParameter(10, "Style", _backgroundColor);
            cascadeContent.AddComponentParameter(11, "Height", _paperHeight);
            cascadeContent.AddComponentParameter(12, "Width", "100%");
            cascadeContent.AddAttribute(13, "ChildContent", (RenderFragment)(paperContent =>
            {
                paperContent.AddContent(14, Body);
            }));
            cascadeContent.CloseComponent();
        }));
        builder.CloseComponent();

        if (!viewModel.IsMobileFullScreen)
        {
            builder.OpenComponent<Shared.ToolBar>(15);
            builder.CloseComponent();
        }
    }

    #region Lifecycle Methods
    protected override void OnInitialized()
    {
        _thisDotNetRef = DotNetObjectReference.Create(this);
        viewModel.RegisterPropertyChangedCallback(nameof(ILayoutViewModel.CurrentBreakpoint), UpdateLayoutHeight);
        viewModel.RegisterPropertyChangedCallback(nameof(ILayoutViewModel.IsFullScreen), UpdateLayoutHeight);
        viewModel.RegisterPropertyChangedCallback(nameof(ILayoutViewModel.IsCallActive), UpdateLayoutHeight);

        navMan.LocationChanged += HandleLocationChanged;
        // Sets BarMode from the current address before the first render, because the height
        // formula reads it.
        viewModel.ConfigureBarMode(navMan.Uri, navMan.BaseUri);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_disposed)
        {
            _fullScreenLayoutModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Selrodex.UnifiedClient.SharedUI/Layouts/FullScreenLayout.razor.js?v=1");
            // The module gets the .NET reference and the callback name. The returned handle is
            // kept so DisposeAsync can pass it to cleanUp.
            _jsWindowResizeCallback = await _fullScreenLayoutModule.InvokeAsync<IJSObjectReference>("initialize", _thisDotNetRef, nameof(OnViewportSizeChanged));
        }
    }

    /// <summary>
    /// Tears down in order: the JS handle goes to cleanUp before it and the module are disposed,
    /// then the view-model callbacks and the navigation handler are detached.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (!_disposed)
        {
            _disposed = true;
            _thisDotNetRef?.Dispose();
            _thisDotNetRef = null;
            if (_jsWindowResizeCallback != null)
            {
                if (_fullScreenLayoutModule is not null)
                {
                    await _fullScreenLayoutModule.InvokeVoidAsync("cleanUp", _jsWindowResizeCallback);
                }
                await _jsWindowResizeCallback.DisposeAsync();
            }
            if (_fullScreenLayoutModule is not null)
            {
                await _fullScreenLayoutModule.DisposeAsync();
            }

            viewModel.RemovePropertyChangedCallback(nameof(ILayoutViewModel.CurrentBreakpoint), UpdateLayoutHeight);
            viewModel.RemovePropertyChangedCallback(nameof(ILayoutViewModel.IsFullScreen), UpdateLayoutHeight);
            viewModel.RemovePropertyChangedCallback(nameof(ILayoutViewModel.IsCallActive), UpdateLayoutHeight);
            navMan.LocationChanged -= HandleLocationChanged;
        }
    }

    #endregion

    /// <summary>
    /// Called by the browser module on resize. The name reaches JS through nameof, so a rename
    /// stays in step.
    /// </summary>
    [JSInvokable]
    public void OnViewportSizeChanged(int width, int height)
    {
        viewModel.ViewportSize = new System.Drawing.Size(width, height);
        UpdateLayoutHeight();
    }


    private string _backgroundColor 
    {
        get
        {
            return "background-color: var(--mud-palette-background)";
        }
    }

    private void HandleLocationChanged(object sender, LocationChangedEventArgs e)
    {
        // BarMode is refreshed from the new address first because the height padding depends on
        // it.
        viewModel.ConfigureBarMode(navMan.Uri, navMan.BaseUri);
        UpdateLayoutHeight();
    }

    private void UpdateLayoutHeight()
    {
        // Reserves 64px when BarMode is not Hidden or on mobile outside full-screen, otherwise 0.
        // Example: ViewportHeightStr "800px" with a visible bar gives "calc(800px -
        // var(--mud-appbar-height) - 64px)". In mobile full-screen the paper takes the viewport
        // string alone.
        int topPadding = (viewModel.BarMode != Selrodex.UnifiedClient.ViewModels.Models.ToolBar.ToolBarMode.Hidden) || (viewModel.IsMobile && viewModel.IsFullScreen is false) ? 64 : 0;
        _paperHeight = viewModel.IsMobileFullScreen 
            ? viewModel.ViewportHeightStr 
            : $"calc({viewModel.ViewportHeightStr} - var(--mud-appbar-height) - {topPadding}px)";

        // Queued through InvokeAsync because callers include navigation events, view-model
        // callbacks and browser calls. The task is not awaited.
        InvokeAsync(StateHasChanged);
    }
    #endregion
}
