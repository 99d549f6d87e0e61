/*
 * Renders a MudBlazor card with an optional header, where the title shows as h4 text and the
 * subtitle as muted body text, above a spaced stack that holds the caller's ItemTemplate content.
 * BuildRenderTree nests one render fragment per level: card, then card content, then a header
 * stack followed by an item stack. On initialization the component registers tracking under
 * "shared" and "form".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class Form : NowComponent
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public RenderFragment? ItemTemplate { get; set; }

    /// <summary>
    /// Sequence numbers are literal constants tied to each source position, so Blazor's diffing can
    /// match frames between renders; computing them at runtime would break that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Class", "pa-4");
        builder.AddComponentParameter(2, "Elevation", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder => {
            cardBuilder.OpenComponent<MudCardContent>(4);
            cardBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(contentBuilder => {
                contentBuilder.OpenComponent<MudStack>(6);
                contentBuilder.AddComponentParameter(7, "Spacing", 0);
                // The header stack is emitted even when both Title and Subtitle are null, which
                // leaves an empty MudStack above the items.
                contentBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(headerBuilder => {
                    // Only null is tested, so an empty Title still renders an empty h4 element.
                    if(Title != null) {
                        headerBuilder.OpenComponent<MudText>(9);
                        headerBuilder.AddComponentParameter(10, "Typo", Typo.h4);
                        headerBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(12, Title)));
                        headerBuilder.CloseComponent();
                    }
                    if(Subtitle != null) {
                        headerBuilder.OpenComponent<MudText>(13);
                        headerBuilder.AddComponentParameter(14, "Typo", Typo.body1);
                        headerBuilder.AddComponentParameter(15, "Class", "text-muted");
                        headerBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(17, Subtitle)));
                        headerBuilder.CloseComponent();
                    }
                }));
                contentBuilder.CloseComponent();

                contentBuilder.OpenComponent<MudStack>(19);
                contentBuilder.AddComponentParameter(20, "Spacing", 4);
                contentBuilder.AddComponentParameter(21, "Class", "pt-4");
                // When ItemTemplate is null, AddContent adds nothing and the item stack renders
                // empty.
                contentBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(itemsBuilder => itemsBuilder.AddContent(23, ItemTemplate)));
                contentBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Tracking is registered once, when the component first initializes, not on every parameter
    /// change.
    /// </summary>
    protected override void OnInitialized() {
        InitializeTracking("shared", "form");
    }
}
