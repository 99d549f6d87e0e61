using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;

public class TeamsIconBadge : NowComponent
{

    /// <summary>
    /// The height of the teams badge.
    /// </summary>
    [Parameter]
    public string Height { get; set; } = "0.9em";

    /// <summary>
    /// The width of the teams badge.
    /// </summary>
    [Parameter]
    public string Width { get; set; } = "0.9em";

    /// <summary>
    /// The icon to show.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether the icon is disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    private string _teamsIconBaseStyle => $"height: {Height}; width: {Width}; position: absolute; top: -4px; right: -4px;";
    private string _teamsIconDisabledStyle => _teamsIconBaseStyle + " opacity: 0.5;";

    /// <summary>
    /// Renders the icon with the Teams badge in its top right corner.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "position: relative;");
        builder.AddContent(2, ChildContent);
        builder.AddMarkupContent(3, "\r\n    ");
        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "src", "_content/Selrodex.UnifiedClient.SharedUI/images/MicrosoftTeams.png");
        builder.AddAttribute(6, "style", Disabled ? _teamsIconDisabledStyle : _teamsIconBaseStyle);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized() => 
        InitializeTracking("call", "shared", "teamsIconBadge");
}
