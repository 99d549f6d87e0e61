/*
 * Renders the white-label logo image at a width of 110. When AllowNavigateHome is true, the image
 * shows a pointer cursor and a click navigates to the root path. Otherwise the CSS
 * pointer-events:none setting stops the browser from delivering clicks. On initialization it
 * registers tracking under "shared" and "logo".
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class Logo : NowComponent
{
    [Inject]
    private NavigationManager navMan { get; set; }

    /// <summary>
    /// Component control.  Allows clicking the logo to navigate home.
    /// This should only be set to true for the top header bar.
    /// </summary>
    [Parameter]
    public bool AllowNavigateHome { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudImage>(0);
        builder.AddComponentParameter(1, "Class", "px-2 py-0");
        builder.AddComponentParameter(2, "Src", Selrodex.UnifiedClient.WhiteLabelling.WhiteLabelling.Logo);
        builder.AddComponentParameter(3, "Style", LogoImageStyle);
        builder.AddComponentParameter(4, "Width", (int?)110);
        // The click handler checks AllowNavigateHome again, so a click that still arrives does
        // nothing when navigation is off.
        builder.AddComponentParameter(5, "onclick", new Action(() => OnLogoClick()));
        builder.CloseComponent();
    }

    protected override void OnInitialized() {
        InitializeTracking("shared", "logo");
    }

    private void OnLogoClick() {
        if(AllowNavigateHome) {
            // forceLoad false keeps client-side routing, and replace false adds a history entry.
            navMan.NavigateTo("/", false, false);
        }
    }
    /// <summary>
    /// For example, true yields "cursor:pointer" and false yields "pointer-events:none".
    /// </summary>
    private string LogoImageStyle {
        get => (AllowNavigateHome) ? "cursor:pointer" : "pointer-events:none";
    }
}
