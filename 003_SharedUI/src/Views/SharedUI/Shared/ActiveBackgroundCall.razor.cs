/*
 * Shows the floating CallOverlay while a call is connected or connecting and the user is not on
 * the /call base page. Otherwise it renders nothing. It binds to the call view model and
 * re-renders on every navigation, so the overlay appears when the user leaves the call page and
 * disappears on return.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Selrodex.UnifiedClient.SharedUI.Shared;
public class ActiveBackgroundCall : NowComponent, IDisposable
{
    [Inject] private ICallViewModel callViewModel { get; set; } = default!;
    [Inject] private NavigationManager navMan { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!navMan.IsOnBasePage("/call"))
        {
            // Only Connected and Connecting show the overlay, so any other call state hides it.
            if (callViewModel.CallState == CallState.Connected || callViewModel.CallState == CallState.Connecting)
            {
                builder.OpenComponent<CallOverlay>(0);
                builder.CloseComponent();
            }
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", "activeBackgroundCall");
        SetBindingContext(callViewModel);

        navMan.LocationChanged += HandleLocationChanged;
    }

    public new void Dispose()
    {
        // The handler is removed before base disposal, so the longer-lived NavigationManager no
        // longer holds this component.
        navMan.LocationChanged -= HandleLocationChanged;

        base.Dispose();
    }

    void HandleLocationChanged(object sender, LocationChangedEventArgs e)
    {
        // LocationChanged can be raised outside the renderer's synchronization context, and
        // InvokeAsync runs StateHasChanged on it.
        InvokeAsync(() =>
        {
            StateHasChanged();
        });
    }
}
