/*
 * Wraps caller-supplied content in an outlined MudCard that takes the shadow-card class. The class
 * is defined by an inline style block emitted ahead of the card, so the rule travels with the
 * component instead of living in a separate stylesheet. Any classes the caller passes in are
 * appended after it.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class ShadowCard : NowComponent
{
    private const string ShadowCardStyle =
        "<style type=\"text/css\">\r\n" +
        "    .shadow-card {\r\n" +
        "        height: 100%;\r\n" +
        "        border-radius: 8px;\r\n" +
        "        box-shadow: 0px 3px 3px -2px rgba(0, 0, 0, 0.2), 0px 3px 4px rgba(0, 0, 0, 0.14), 0px 1px 8px rgba(0, 0, 0, 0.12);\r\n" +
        "    }\r\n" +
        "</style>\r\n\r\n";

    [Parameter]
    public string Class { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public RenderFragment ShadowCardContent { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style block is written as raw markup on every render, once per instance, so each
        // card carries its own copy of the rule.
        builder.AddMarkupContent(0, ShadowCardStyle);

        builder.OpenComponent<MudCard>(1);
        // Classes are joined by simple concatenation: Class "mt-2" gives "shadow-card mt-2", and
        // the empty default leaves only a trailing space.
        builder.AddComponentParameter(2, "Class", "shadow-card " + Class);
        builder.AddComponentParameter(3, "Outlined", true);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(card => card.AddContent(5, ShadowCardContent)));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new[] { "shadowCard" });
    }
}
