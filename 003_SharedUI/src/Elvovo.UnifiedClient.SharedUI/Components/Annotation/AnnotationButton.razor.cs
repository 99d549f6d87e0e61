/*
 * Renders a circular annotation button whose SVG icon reflects the bound view model's annotation
 * type, and which toggles an open state on click. While open, the injected activity monitor is
 * suspended; closing by a second click, by OnToolbarClosed or by disposal resumes it. On
 * initialization the component subscribes to the view model's Type change notifications so the
 * icon re-renders, and Dispose removes that subscription before calling the base disposal.
 */
using System;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using static Selrodex.UnifiedClient.Utility.Extensions.INotifyPropertyChangedEx;

namespace Selrodex.UnifiedClient.SharedUI.Components.Annotation;

public partial class AnnotationButton : NowComponent, IDisposable
{
    [Inject] 
    private IActivityMonitor activityMonitor { get; set; }
    [Parameter, EditorRequired]
    public IAnnotationsViewModel ViewModel { get; set; }
    [Parameter, EditorRequired]
    public string Id { get; set; } = string.Empty;
    [Parameter]
    public bool InHeader { get; set; } = false;
    [Parameter, EditorRequired]
    public bool Enabled { get; set; } = true;
    [Parameter]
    public MudBlazor.Origin AnchorOrigin { get; set; } = MudBlazor.Origin.TopCenter;
    [Parameter]
    public MudBlazor.Origin TransformOrigin { get; set; } = MudBlazor.Origin.BottomCenter;
    [Parameter]
    public MudBlazor.Placement TooltipPlacement { get; set; } = MudBlazor.Placement.Top;

    
    /// <summary>
    /// True between a click that opens the button and the next click, OnToolbarClosed or disposal;
    /// each change to it is paired with a Suspend or Resume on the activity monitor.
    /// </summary>
    private bool _active = false;

    /// <summary>
    /// Returns raw SVG markup chosen by ViewModel.Type; some fragments are bare inner elements
    /// while others carry their own svg element, so the consumer of this string receives both
    /// forms.
    /// </summary>
    private string Icon
    {
        get
        {
            if (ViewModel is not null)
            {
                switch (ViewModel.Type)
                {
                    case AnnotationTypeDM.Circle:
                        return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12,2C6.47,2,2,6.47,2,12c0,5.53,4.47,10,10,10s10-4.47,10-10C22,6.47,17.53,2,12,2z M12,20c-4.42,0-8-3.58-8-8 c0-4.42,3.58-8,8-8s8,3.58,8,8C20,16.42,16.42,20,12,20z\"/></g>";
                    case AnnotationTypeDM.Freehand:
                        return "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4.59 6.89c.7-.71 1.4-1.35 1.71-1.22.5.2 0 1.03-.3 1.52-.25.42-2.86 3.89-2.86 6.31 0 1.28.48 2.34 1.34 2.98.75.56 1.74.73 2.64.46 1.07-.31 1.95-1.4 3.06-2.77 1.21-1.49 2.83-3.44 4.08-3.44 1.63 0 1.65 1.01 1.76 1.79-3.78.64-5.38 3.67-5.38 5.37 0 1.7 1.44 3.09 3.21 3.09 1.63 0 4.29-1.33 4.69-6.1H21v-2.5h-2.47c-.15-1.65-1.09-4.2-4.03-4.2-2.25 0-4.18 1.91-4.94 2.84-.58.73-2.060 2.48-2.29 2.72-.25.3-.68.84-1.11.84-.45 0-.72-.83-.36-1.92.35-1.09 1.4-2.86 1.85-3.52.78-1.14 1.3-1.92 1.3-3.28C8.95 3.69 7.31 3 6.44 3 5.12 3 3.97 4 3.72 4.25c-.36.36-.66.66-.88.93l1.75 1.71zm9.29 11.66c-.31 0-.74-.26-.74-.72 0-.6.73-2.2 2.87-2.76-.3 2.69-1.43 3.48-2.13 3.48z\"/>".Replace("-2.060 ", "-2.06 ");
                    case AnnotationTypeDM.Line:
                        return "<svg xmlns=\"http://www.w3.org/2000/svg\" height=\"24\" viewBox=\"0 -960 960 960\" width=\"24\"><path d=\"M212-212q-11-11-11-28t11-28l480-480q11-12 27.5-12t28.5 12q11 11 11 28t-11 28L268-212q-11 11-28 11t-28-11Z\"/></svg>";
                    case AnnotationTypeDM.Rectangle:
                        return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M3,3v18h18V3H3z M19,19H5V5h14V19z\"/></g></g>";
                    case AnnotationTypeDM.Text:
                        return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M2.5,4v3h5v12h3V7h5V4H2.5z M21.5,9h-9v3h3v7h3v-7h3V9z\"/></g></g></g>";
                    default:
                        break;
                }

                // Reached for any Type value that has no case above, so new annotation types still
                // get an icon.
                return "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M9,5v2h6.59L4,18.59L5.41,20L17,8.41V15h2V5H9z\"/>";
            }

            // Used only when no view model is bound.
            return "<svg xmlns=\"http://www.w3.org/2000/svg\" height=\"24\" viewBox=\"0 -960 960 960\" width=\"24\"><path d=\"m499-287 335-335-52-52-335 335 52 52Zm-379-62q0 29 20 45t66 21q16 2 25.5 14.5T240-240q-1 17-12 28t-27 9q-81-10-121-46.5T40-349q0-65 53.5-105.5T242-503q39-3 58.5-12.5T320-542q0-22-21-34.5T230-596q-16-2-25.5-15t-7.5-29q2-17 14-27.5t28-8.5q83 12 122 44.5t39 89.5q0 53-38.5 83T248-423q-64 5-96 23.5T120-349Zm398 156L353-358l382-382q20-20 47.5-20t47.5 20l70 70q20 20 20 47.5T900-575L518-193Zm-159 33q-17 4-30-9t-9-30l33-159 165 165-159 33Z\"/></svg>";
        }
    }

    /// <summary>
    /// Header placement selects the overlay style; any other placement uses the toolbar style.
    /// </summary>
    private CircularButtonType Type => InHeader ? CircularButtonType.Overlay : CircularButtonType.Toolbar;

    protected override void OnInitialized()
    {
        InitializeTracking("annotation", "button");

        if (ViewModel is not null)
        {
            // The same InvokeStateHasChanged delegate must be passed to
            // RemovePropertyChangedCallback in Dispose for the subscription to be removed.
            ViewModel.RegisterPropertyChangedCallback(nameof(ViewModel.Type), InvokeStateHasChanged);
        }
    }

    public void Dispose()
    {
        // Disposing while open would otherwise leave the activity monitor suspended with no later
        // click to resume it.
        if (_active)
        {
            activityMonitor.Resume();
        }

        if (ViewModel is not null)
        {
            // Skipped when ViewModel is null, matching the guarded registration in OnInitialized.
            ViewModel.RemovePropertyChangedCallback(nameof(ViewModel.Type), InvokeStateHasChanged);
        }

        base.Dispose();
    }

    public void OnAnnotationButtonClicked()
    {
        // For example, a first click sets true and suspends monitoring, and a second click sets
        // false and resumes it.
        _active = !_active;
        if (_active)
        {
            activityMonitor.Suspend();
        }
        else
        {
            activityMonitor.Resume();
        }
        
        // Re-renders so markup depending on _active reflects the toggled value.
        StateHasChanged();
    }

    private void OnToolbarClosed()
    {
        // Forces the closed state and resumes monitoring whatever _active held before, then
        // re-renders.
        _active = false;
        activityMonitor.Resume();
        StateHasChanged();
    }

}
