/*
 * Full-screen call page at /call that binds to the call view model and hides the layout's
 * overflow. It resets the activity monitor when it loads and again whenever navigation lands back
 * on the call route. Content focus is stored in the view model, and each set requests a re-render.
 * Leaving the page is deferred while the image viewer dialog is visible.
 */
using System;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Image;
using Selrodex.UnifiedClient.SharedUI.Layouts;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Pages;

[Authorize]
[Layout(typeof(FullScreenLayout))]
[Route("/call")]
public partial class Call : NowComponent, IDisposable
{
    [Inject]
    private IActivityMonitor activityMonitor { get; set; } = null!;

    [Inject]
    private NavigationManager navManager { get; set; } = null!;

    [Inject]
    private ICallViewModel callViewModel { get; set; } = null!;

    [CascadingParameter(Name = "FullScreenLayout")]
    private FullScreenLayout FullScreenLayout { get; set; } = null!;

    public string ContainerId => BuildId("callContainer");

    public bool IsContentFocused
    {
        get => callViewModel.IsContentFocused;
        set
        {
            callViewModel.IsContentFocused = value;
            InvokeStateHasChanged();
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("pages", new[] { "call" });
        SetBindingContext(callViewModel);
        FullScreenLayout.HideOverflow = true;

        activityMonitor.Reset();
        // The handler fires on every location change, not only those on this page. It is removed
        // in Dispose.
        navManager.LocationChanged += HandleLocationChanged;
    }

    /// <summary>
    /// The new modifier hides the base Dispose instead of overriding it, so the base cleanup is
    /// invoked explicitly.
    /// </summary>
    public new void Dispose()
    {
        navManager.LocationChanged -= HandleLocationChanged;
        base.Dispose();
    }

    private void OnActivityRegistered() => activityMonitor.RegisterActivity();

    protected void NavigateAway()
    {
        // While the image viewer is open, nothing navigates here; only the dialog's NavigateHome
        // flag is set.
        if (ImageViewerDialog.IsVisible)
        {
            ImageViewerDialog.NavigateHome = true;
            return;
        }

        navManager.NavigateTo("/", forceLoad: false, replace: false);
    }

    private void HandleLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
    {
        if (navManager.IsOnBasePage("/call"))
        {
            activityMonitor.Reset();
        }
    }
}
