/*
 * Base component that adds shared plumbing to ComponentBase: tracking ids, re-rendering when a
 * bound object changes, and reacting to layout breakpoint, viewport size and element size changes.
 * Each kind of subscription has Start overloads, one taking a sync callback and one an async
 * callback, and a Stop method. A flag makes a repeated Start call do nothing until Stop clears it.
 * Every change handler first runs the sync callback if one is set, otherwise awaits the async one,
 * and then schedules StateHasChanged through InvokeStateHasChanged. Dispose drops the binding and
 * calls every Stop method, so subclasses do not need to clean up these subscriptions themselves.
 */
using AsyncAwaitBestPractices;
using EverCodo.ChangesMonitoring;
using Selrodex.UnifiedClient.Utility.ChangesMonitoring;
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor.Interop;
using MudBlazor.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.SharedUI.Base;

namespace Selrodex.UnifiedClient.SharedUI.Components;

public class NowComponent : ComponentBase, IDisposable
{
    /// <summary>
    /// Created by Bind for the current binding context. It is null when nothing is bound, and then
    /// the Suppress and Resume methods do nothing.
    /// </summary>
    private ChangesMonitorWithCommands? _changesMonitor;
    private bool _disposed;

    /// <summary>
    /// Set by the matching Start call and cleared by the matching Stop call. While a flag is set,
    /// further Start calls are ignored and do not replace the callback.
    /// </summary>
    private bool _processBreakpointChanges;
    private bool _processViewportSizeChanges;
    private bool _processSizeChanges;
    /// <summary>
    /// The Start overloads only ever set one callback of each pair, and Stop clears both. A handler
    /// checks the sync callback before the async one.
    /// </summary>
    private Action? _onCurrentBreakpointChanged;
    private Action? _onViewportSizeChanged;
    private Action? _onSizeChanged;
    private Func<Task?>? _onCurrentBreakpointChangedAsync;
    private Func<Task?>? _onViewportSizeChangedAsync;
    private Func<Task?>? _onSizeChangedAsync;
    private IResizeObserver? _resizeObserver;
    /// <summary>
    /// Key used to pick this element's rectangle out of the dictionary passed to
    /// HandleElementResized.
    /// </summary>
    private ElementReference? _resizeElement;


    /// <summary>
    /// Renders nothing, so subclasses override it to produce their markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }

    [Inject] ILayoutViewModel layoutViewModel { get; set; }

    [Inject] private IResizeObserverFactory _resizeObserverFactory { get; set; }
    [Inject] private IJSRuntime JS { get; set; }

    /// <summary>
    /// Empty until InitializeTracking runs; BuildId combines it with Components.
    /// </summary>
    protected string Root { get; private set; } = string.Empty;
    protected string[] Components { get; private set; } = Array.Empty<string>();
    /// <summary>
    /// Starts as a default rectangle. It is replaced on each resize report for the tracked element,
    /// including the first report made by StartProcessingSizeChangesAsync.
    /// </summary>
    protected BoundingClientRect ResizeElementRect = new();
    protected ILayoutViewModel LayoutViewModel
    {
        get
        {
            return layoutViewModel;
        }
    }
    /// <summary>
    /// _disposed turns repeat calls into no-ops. When disposing is false, only the flag is set and
    /// nothing is released. Each Stop call checks its own flag, so it does nothing for tracking
    /// that was never started.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                Unbind();
                StopProcessingBreakpointChanges();
                StopProcessingViewportSizeChanges();
                StopProcessingSizeChanges();
            }

            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Example: InitializeTracking("about", "manualDialog") sets Root to IDBuilder.RootPrefix +
    /// "about" and Components to ["manualDialog"].
    /// </summary>
    protected void InitializeTracking(string root, params string[] components)
    {
        Root = IDBuilder.RootPrefix + $"{root}";
        Components = components;
    }

    protected string BuildId(string id = "")
    {
        return IDBuilder.BuildId(Root, Components, id);
    }

    /// <summary>
    /// Unbind runs first so the previous monitor is unsubscribed and disposed before a new one is
    /// made. Passing null leaves no monitor bound.
    /// </summary>
    protected void SetBindingContext(object value)
    {
        Unbind();
        Bind(value);
    }

    /// <summary>
    /// Registers HandleCurrentBreakpointChanged for CurrentBreakpoint on the layout view model.
    /// With a null callback, the component still re-renders on each breakpoint change.
    /// </summary>
    protected void StartProcessingBreakpointChanges(Action? onCurrentBreakpointChanged = null)
    {
        if (!_processBreakpointChanges)
        {
            _processBreakpointChanges = true;
            _onCurrentBreakpointChanged = onCurrentBreakpointChanged;

            layoutViewModel.RegisterPropertyChangedCallback(
                nameof(LayoutViewModel.CurrentBreakpoint), HandleCurrentBreakpointChanged);
        }
    }

    protected void StartProcessingBreakpointChanges(Func<Task?> onCurrentBreakpointChangedAsync)
    {
        if (!_processBreakpointChanges)
        {
            _processBreakpointChanges = true;
            _onCurrentBreakpointChangedAsync = onCurrentBreakpointChangedAsync;

            layoutViewModel.RegisterPropertyChangedCallback(
                nameof(LayoutViewModel.CurrentBreakpoint), HandleCurrentBreakpointChanged);
        }
    }

    /// <summary>
    /// Removes the same handler method that Start registered, and clears both callbacks so a later
    /// Start can set either kind.
    /// </summary>
    protected void StopProcessingBreakpointChanges()
    {
        if (_processBreakpointChanges)
        {
            _processBreakpointChanges = false;
            _onCurrentBreakpointChanged = null;
            _onCurrentBreakpointChangedAsync = null;

            layoutViewModel.RemovePropertyChangedCallback(
                nameof(LayoutViewModel.CurrentBreakpoint), HandleCurrentBreakpointChanged);
        }
    }

    /// <summary>
    /// Works like the breakpoint version, but watches the ViewportSize property.
    /// </summary>
    protected void StartProcessingViewportSizeChanges(Action? onViewportSizeChanged = null)
    {
        if (!_processViewportSizeChanges)
        {
            _processViewportSizeChanges = true;
            _onViewportSizeChanged = onViewportSizeChanged;

            layoutViewModel.RegisterPropertyChangedCallback(
                nameof(LayoutViewModel.ViewportSize), HandleViewportSizeChanged);
        }
    }

    protected void StartProcessingViewportSizeChanges(Func<Task?> onViewportSizeChangedAsync)
    {
        if (!_processViewportSizeChanges)
        {
            _processViewportSizeChanges = true;
            _onViewportSizeChangedAsync = onViewportSizeChangedAsync;

            layoutViewModel.RegisterPropertyChangedCallback(
                nameof(LayoutViewModel.ViewportSize), HandleViewportSizeChanged);
        }
    }

    protected void StopProcessingViewportSizeChanges()
    {
        if (_processViewportSizeChanges)
        {
            _processViewportSizeChanges = false;
            _onViewportSizeChanged = null;
            _onViewportSizeChangedAsync = null;

            layoutViewModel.RemovePropertyChangedCallback(
                nameof(LayoutViewModel.ViewportSize), HandleViewportSizeChanged);
        }
    }

    /// <summary>
    /// The callback is stored only when size tracking is not already running; the private overload
    /// then sets the flag.
    /// </summary>
    protected async Task StartProcessingSizeChangesAsync(ElementReference element, Action? onSizeChanged = null)
    {
        if (!_processSizeChanges)
        {
            _onSizeChanged = onSizeChanged;

            await StartProcessingSizeChangesAsync(element);
        }
    }

    protected async Task StartProcessingSizeChangesAsync(ElementReference element, Func<Task?> onSizeChangedAsync)
    {
        if (!_processSizeChanges)
        {
            _onSizeChangedAsync = onSizeChangedAsync;

            await StartProcessingSizeChangesAsync(element);
        }
    }

    /// <summary>
    /// Steps in order: set the flag and element, create the observer and start observing, then
    /// subscribe. After that it calls the JavaScript function GetBoundingRect for the element's
    /// current rectangle and feeds it through HandleElementResized as a one-entry dictionary. This
    /// way ResizeElementRect and the callbacks get a value before the first real resize.
    /// </summary>
    private async Task StartProcessingSizeChangesAsync(ElementReference element)
    {
        _processSizeChanges = true;
        _resizeElement = element;

        _resizeObserver = _resizeObserverFactory.Create();

        await _resizeObserver.Observe(element);

        _resizeObserver.OnResized += HandleElementResized;

        BoundingClientRect rect = await JS.InvokeAsync<BoundingClientRect>("GetBoundingRect", element);

        Dictionary<ElementReference, BoundingClientRect> dict = new ();

        dict[element] = rect;
        HandleElementResized(dict);
    }

    /// <summary>
    /// Removing the handler before disposal stops this observer's later resize reports from
    /// reaching the component. The DisposeAsync task is not awaited.
    /// </summary>
    protected void StopProcessingSizeChanges()
    {
        if (_processSizeChanges)
        {
            _processSizeChanges = false;
            _onSizeChanged = null;
            _onSizeChangedAsync = null;

            if (_resizeObserver is not null)
            {
                _resizeObserver.OnResized -= HandleElementResized;
                _resizeObserver.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// The callback runs before the re-render is scheduled, so the render sees whatever state the
    /// callback changed.
    /// </summary>
    private async void HandleCurrentBreakpointChanged()
    {
        if (_onCurrentBreakpointChanged is not null)
        {
            _onCurrentBreakpointChanged.Invoke();
        }
        else if (_onCurrentBreakpointChangedAsync is not null)
        {
            await _onCurrentBreakpointChangedAsync.Invoke();
        }

        InvokeStateHasChanged();
    }

    private async void HandleViewportSizeChanged()
    {
        if (_onViewportSizeChanged is not null)
        {
            _onViewportSizeChanged.Invoke();
        }
        else if (_onViewportSizeChangedAsync is not null)
        {
            await _onViewportSizeChangedAsync.Invoke();
        }

        InvokeStateHasChanged();
    }

    /// <summary>
    /// ResizeElementRect is stored before the callbacks run, so they can read the new size. On the
    /// first call from StartProcessingSizeChangesAsync, the dictionary holds only the tracked
    /// element.
    /// </summary>
    private async void HandleElementResized(IDictionary<ElementReference, BoundingClientRect> changes)
    {
        if (_resizeElement.HasValue)
        {
            ResizeElementRect = changes[_resizeElement.Value];
        }

        if (_onSizeChanged is not null)
        {
            _onSizeChanged.Invoke();
        }
        else if (_onSizeChangedAsync is not null)
        {
            await _onSizeChangedAsync.Invoke();
        }

        InvokeStateHasChanged();
    }

    /// <summary>
    /// These four methods forward to the monitor and do nothing when no binding context is set.
    /// </summary>
    protected void SuppressNotifications()
    {
        _changesMonitor?.SuppressNotifications();
    }

    protected void ResumeNotifications()
    {
        _changesMonitor?.ResumeNotifications();
    }

    protected void SuppressCommandNotifications()
    {
        _changesMonitor?.SuppressCommandNotifications();
    }

    protected void ResumeCommandNotifications()
    {
        _changesMonitor?.ResumeCommandNotifications();
    }

    /// <summary>
    /// Every change reported by the monitor triggers a re-render through ChangesMonitor_Changed.
    /// </summary>
    private void Bind(object bindingContext)
    {
        if (bindingContext != null)
        {
            _changesMonitor = new ChangesMonitorWithCommands(bindingContext);

            _changesMonitor.Changed += ChangesMonitor_Changed;
        }
    }

    private void Unbind()
    {
        if (_changesMonitor != null)
        {
            _changesMonitor.Changed -= ChangesMonitor_Changed;
            _changesMonitor.Dispose();
            _changesMonitor = null;
        }
    }

    private void ChangesMonitor_Changed(object? sender, MonitoredObjectChangedEventArgs e)
    {
        InvokeStateHasChanged();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, so this can be called from
    /// event handlers on other threads. The task is fired and forgotten, and the caller does not
    /// wait for the render.
    /// </summary>
    public void InvokeStateHasChanged()
    {
        InvokeAsync(StateHasChanged).SafeFireAndForget();
    }
}
