/*
 * Code-behind for a Blazor menu item that sends zoom-in, zoom-out and reset clicks to the pan/zoom
 * view model's commands. After each command it calls OpenMenuAsync on the parent MudMenu with the
 * click's mouse arguments. CanZoomIn and CanZoomOut ask the same commands whether they can run.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;

public partial class ZoomControlsMenuItem : NowComponent, IDisposable
{
    [Parameter, EditorRequired]
    public MudMenu Menu { get; set; }
    
    [Parameter, EditorRequired]
    public IStreamPanZoomViewModel StreamPanZoomViewModel { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("call", "shared", "zoomControlsMenuItem");

        // This runs once, at initialization, so the binding context is set only if the view model
        // was supplied by then.
        if (StreamPanZoomViewModel is not null) SetBindingContext(StreamPanZoomViewModel);
    }
    
    public void Dispose()
    {
        base.Dispose();
    }
    
    private async Task ZoomInAsync(MouseEventArgs args)
    {
        StreamPanZoomViewModel?.ZoomInCommand.Execute(false);
        // A null Menu skips the reopen, but the zoom command has already executed.
        if (Menu is not null) await Menu.OpenMenuAsync(args);
    }
    
    private async Task ZoomOutAsync(MouseEventArgs args)
    {
        StreamPanZoomViewModel?.ZoomOutCommand.Execute(false);
        if (Menu is not null) await Menu.OpenMenuAsync(args);
    }
    
    private async Task ResetAsync(MouseEventArgs args)
    {
        StreamPanZoomViewModel?.ResetPanZoomCommand.Execute(null);
        if (Menu is not null) await Menu.OpenMenuAsync(args);
    }
    
    /// <summary>
    /// With no view model, both flags resolve to false instead of throwing.
    /// </summary>
    private bool CanZoomIn => StreamPanZoomViewModel?.ZoomInCommand.CanExecute(false) ?? false;
    
    private bool CanZoomOut => StreamPanZoomViewModel?.ZoomOutCommand.CanExecute(false) ?? false;
}
