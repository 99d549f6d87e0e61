/*
 * Shows a card title and subtitle, with a height style chosen from FixedHeight, and calls
 * InitializeTracking with "home" and "cardTitle".
 */
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public partial class HomeScreenCardTitle : NowComponent
{
    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string SubTitle { get; set; } = string.Empty;

    [Parameter]
    public bool FixedHeight { get; set; }

    private string _titleHeight
    {
        get
        {
            // FixedHeight pins the title at 100px; otherwise it fits its content.
            return FixedHeight ? "height: 100px" : "height: fit-content;";
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("home", ["cardTitle"]);
    }
}
