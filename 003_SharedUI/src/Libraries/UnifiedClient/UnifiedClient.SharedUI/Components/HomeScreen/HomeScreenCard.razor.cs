/*
 * Wraps home-screen card content in a bordered, rounded card whose class and style strings combine
 * fixed values with the caller's Class and Style. On initialization it calls InitializeTracking
 * with "home" and "card".
 */
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public partial class HomeScreenCard : NowComponent
{
    [Parameter]
    public RenderFragment AvatarContent { get; set; } = default!;

    [Parameter]
    public RenderFragment CardContent { get; set; } = default!;

    [Parameter]
    public RenderFragment? ActionsContent { get; set; }

    [Parameter]
    public string HrefLink { get; set; } = string.Empty;

    [Parameter]
    public string Style { get; set; } = string.Empty;

    [Parameter]
    public string Class { get; set; } = string.Empty;

    [Parameter]
    public string CardContentClass { get; set; } = "p-3";

    [Parameter]
    public int CardWidth { get; set; } = 295;

    [Parameter]
    public bool IsMobile { get; set; }

    private string CardClassToUse
    {
        get
        {
            // The caller's classes are appended after the border and rounding classes rather than
            // replacing them.
            return "border rounded-lg " + Class;
        }
    }

    private string CardStyleToUse
    {
        get
        {
            // Only mobile gets a fixed width and scroll-snap. Style comes last, so its
            // declarations can override those. When IsMobile is false the result is just a space
            // followed by Style.
            return "" +
                (IsMobile ? $"width: {CardWidth}px; height: auto; scroll-snap-align: start;" : string.Empty) +
                " " +
                Style;
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("home", ["card"]);
    }
}
