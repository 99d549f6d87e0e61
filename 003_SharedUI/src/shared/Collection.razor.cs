/*
 * Generic list renderer that lays out Items through ItemTemplate in one of three ways, chosen at
 * each render. When Items is null or empty it renders the EmptyResults fragment or nothing. When
 * Columns is above 1 it renders a responsive MudGrid, and otherwise a MudStack. Id and Spacing go
 * to whichever container is used, while Row and Class are passed only to the stack.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class Collection<TItem> : NowComponent
    {
        [Parameter]
        [EditorRequired] public IEnumerable<TItem> Items { get; set; } = default!;

        [Parameter]
        [EditorRequired] public RenderFragment<TItem> ItemTemplate { get; set; } = default!;

        [Parameter] public bool Row { get; set; }

        [Parameter] public int Spacing { get; set; } = 3;

        /// <summary>
        /// Any value of 1 or less, including zero or negatives, selects the stack layout.
        /// </summary>
        [Parameter] public int Columns { get; set; } = 1;

        [Parameter] public string Class { get; set; } = string.Empty;

        [Parameter] public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Rendered only when Items is null or empty; if this fragment is also null, nothing is
        /// rendered at all.
        /// </summary>
        [Parameter] public RenderFragment EmptyResults { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Items == null || !Items.Any())
            {
                if (EmptyResults != null)
                    builder.AddContent(0, EmptyResults);
            }
            else if (Columns > 1)
            {
                // Integer division of the 12-unit grid: Columns 3 gives lg 4, so three items per
                // row on large screens, two on medium (md 6) and one on extra small; Columns 5
                // gives lg 2, so six per row on large screens.
                int lg = 12 / Columns;
                int md = 6;
                int xs = 12;

                builder.OpenComponent<MudGrid>(1);
                builder.AddComponentParameter(2, "id", Id);
                builder.AddComponentParameter(3, "Spacing", Spacing);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
                {
                    foreach (TItem item in Items)
                    {
                        grid.OpenComponent<MudItem>(5);
                        grid.AddComponentParameter(6, "xs", xs);
                        grid.AddComponentParameter(7, "md", md);
                        grid.AddComponentParameter(8, "lg", lg);
                        grid.AddAttribute(9, "ChildContent", (RenderFragment)(cell => cell.AddContent(10, ItemTemplate(item))));
                        grid.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudStack>(11);
                builder.AddComponentParameter(12, "id", Id);
                builder.AddComponentParameter(13, "Row", Row);
                builder.AddComponentParameter(14, "Spacing", Spacing);
                builder.AddComponentParameter(15, "Class", Class);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(stack =>
                {
                    foreach (TItem item in Items)
                    {
                        // Reusing one sequence number for every item is the normal pattern inside
                        // a loop, because each pass emits the same source position.
                        stack.AddContent(17, ItemTemplate(item));
                    }
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("shared", "collection");
        }
    }
}
