/*
 * Takes avatar and content fragments plus a content class as parameters, and calls
 * InitializeTracking with "home" and "cardContent".
 */
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public partial class HomeScreenCardContent : NowComponent
{
    [Parameter]
    public RenderFragment AvatarContent { get; set; } = default!;

    [Parameter]
    public RenderFragment CardContent { get; set; } = default!;

    /// <summary>
    /// Defaults to empty, unlike HomeScreenCard's "p-3", so no class applies unless one is given.
    /// </summary>
    [Parameter]
    public string CardContentClass { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        InitializeTracking("home", ["cardContent"]);
    }
}
