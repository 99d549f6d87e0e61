/*
 * Renders the in-call header while the call is connected or in the lobby. On non-mobile layouts it
 * shows a top-left cluster holding transcription and recording status icons, plus a back button
 * and a knowledge collection chip for users in the USER role. It also shows a control bar whose
 * More button toggles the options drawer. The drawer is rendered in every call state, and its
 * instance is captured so the More callback can reach it. Activity events from the injected
 * monitor trigger a re-render so the back button and chip follow ShowUI, and the subscription made
 * at initialization is removed in Dispose.
 */
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;

public class CallHeader : NowComponent, IDisposable
{
    /// <summary>
    /// Gets or sets the Activity Monitor service.
    /// </summary>
    [Inject] IActivityMonitor activityMonitor { get; set; } = null!;

    /// <inheritdoc/>
    [Inject] private NavigationManager navManager { get; set; } = null!;

    /// <inheritdoc/>
    [Inject] private ICallViewModel callViewModel { get; set; } = null!;

    /// <summary>
    /// Null until the first render captures the drawer instance; the More callback uses ?. to cover
    /// that window.
    /// </summary>
    private CallOptionsDrawer? _callOptionsDrawer;

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // In any other call state, only the options drawer below is rendered.
        if(callViewModel.CallState == CallState.Connected || callViewModel.CallState == CallState.InLobby)
        {
            if (!LayoutViewModel.IsMobile)
            {
                __builder.OpenComponent<MudStack>(0);
                __builder.AddComponentParameter(1, "Style", "position: absolute; top: 16px; left: 16px;");
                __builder.AddComponentParameter(2, "Row", true);
                __builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
                __builder.AddComponentParameter(4, "Spacing", 1);
                __builder.AddAttribute(5, "ChildContent", (RenderFragment)(__builder2 =>
                {
       __builder2.OpenComponent<AuthorizeView>(6);
       __builder2.AddComponentParameter(7, "Roles", "USER");
       __builder2.AddAttribute(8, "Authorized", (RenderFragment<AuthenticationState>)(context => (__builder3 =>
            {
                __builder3.OpenComponent<SharedUI.Shared.CircularButton>(9);
                __builder3.AddComponentParameter(10, "Id", BuildId("backButton"));
                __builder3.AddComponentParameter(11, "Type", SharedUI.Shared.CircularButtonType.Overlay);
                __builder3.AddComponentParameter(12, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
                __builder3.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateAway));
                __builder3.AddComponentParameter(14, "IsActivityAware", true);
                __builder3.AddComponentParameter(15, "Tooltip", Resources.Strings.Back);
                __builder3.AddComponentParameter(16, "TooltipPlacement", Placement.End);
                // The button stays in the tree and is hidden by style while ShowUI is false; the
                // chip below gets the same condition through its Hidden parameter.
                __builder3.AddComponentParameter(17, "Style", activityMonitor.ShowUI ? string.Empty : $"display: none !important;");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(18, "\r\n                    ");
                __builder3.OpenComponent<Components.KnowledgeCollection.KnowledgeCollectionChip>(19);
                __builder3.AddComponentParameter(20, "ExistingCollectionId", callViewModel.KnowledgeCollectionId);
                __builder3.AddComponentParameter(21, "Darken", true);
                __builder3.AddComponentParameter(22, "Hidden", !activityMonitor.ShowUI);
                __builder3.CloseComponent();
            })
            ));
       __builder2.CloseComponent();
       __builder2.AddMarkupContent(23, "\r\n            ");
       __builder2.OpenComponent<CallTranscriptionStatusIcon>(24);
       __builder2.CloseComponent();
       __builder2.AddMarkupContent(25, "\r\n            ");
       __builder2.OpenComponent<Components.CallRecording.CallRecordingStatusIcon>(26);
       __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
            }

            __builder.OpenComponent<CallHeaderControlBar>(27);
            __builder.AddComponentParameter(28, "MoreButtonCallback", EventCallback.Factory.Create(this, () =>
            {
                _callOptionsDrawer?.ToggleDrawer();
            }));
            // The More button is offered only on non-mobile layouts, matching the top-left cluster
            // above.
            __builder.AddComponentParameter(29, "ShowMoreButton", !LayoutViewModel.IsMobile);
            __builder.CloseComponent();
        }

        __builder.OpenComponent<CallOptionsDrawer>(30);
        // Re-captured on each render, and placed outside the state check so a reference exists
        // whatever the call state.
        __builder.AddComponentReferenceCapture(31, __value => _callOptionsDrawer = (CallOptionsDrawer)__value);
        __builder.CloseComponent();

    }

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        InitializeTracking("call", "shared", "header");
        SetBindingContext(callViewModel);
        base.StartProcessingBreakpointChanges();
        // Each registered activity re-renders the header so the ShowUI-dependent styling is
        // re-evaluated.
        activityMonitor.ActivityRegsitered += OnActivityRegistered;
    }

    /// <inheritdoc/>
    public new void Dispose()
    {
        // Removed here because the monitor's event would otherwise keep a reference to this
        // component and call StateHasChanged on it after disposal; re-declaring IDisposable routes
        // IDisposable.Dispose to this method.
        activityMonitor.ActivityRegsitered -= OnActivityRegistered;
        base.Dispose();
    }

    /// <summary>
    /// Navigates the user away from the call at this point
    /// </summary>
    protected void NavigateAway()
    {
        // Resumes the activity monitor before leaving the call page for the root route.
        activityMonitor.Resume();
        navManager.NavigateTo("/");
    }

    private void OnActivityRegistered(object? sender, ActivityMonitorEventArgs activityMonitorEventArgs)
    {
        StateHasChanged();
    }
}
