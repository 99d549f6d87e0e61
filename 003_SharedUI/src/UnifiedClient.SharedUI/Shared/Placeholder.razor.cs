/*
 * Renders a page placeholder: a header row with the page name, then a card that splits content
 * into "available now" and "coming soon" columns next to an image. The IndexPage and AboutPage
 * flags decide which columns appear and whether a back button shows. PageTitle controls the column
 * headings. LayoutViewModel.IsMobile is read on every render to switch between a stacked mobile
 * layout and a side-by-side wide layout. For that reason, breakpoint processing is started during
 * initialization.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class Placeholder : NowComponent, IDisposable
{
    [Parameter]
    public string PageName { get; set; } = string.Empty;

    [Parameter]
    public string ImagePath { get; set; } = string.Empty;

    [Parameter]
    public bool PageTitle { get; set; } = true;

    [Parameter]
    public bool IndexPage { get; set; }

    [Parameter]
    public bool AboutPage { get; set; }

    [Parameter, EditorRequired]
    public RenderFragment PlaceholderAvailableContent { get; set; } = null!;

    [Parameter, EditorRequired]
    public RenderFragment PlaceholderComingContent { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per call site rather than running counters. This
        // lets Blazor's diff match the same element across renders even when conditional branches,
        // such as the back button, appear or disappear.
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(header =>
        {
            // Index pages omit the back button; every other page renders it to the left of the
            // title.
            if (!IndexPage)
            {
                header.OpenComponent<BackButton>(3);
                header.CloseComponent();
            }

            header.OpenComponent<MudStack>(4);
            header.AddComponentParameter(5, "Spacing", 0);
            header.AddComponentParameter(6, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(7);
                title.AddComponentParameter(8, "Class", "pt-3");
                title.AddComponentParameter(9, "Typo", Typo.h5);
                title.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, PageName)));
                title.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(13);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(15);
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(card =>
        {
            // On mobile the image is emitted first and made Fluid, so it sits above the content
            // stack instead of beside it.
            if (LayoutViewModel.IsMobile)
            {
                card.OpenComponent<MudImage>(17);
                card.AddComponentParameter(18, "Class", "pa-4");
                card.AddComponentParameter(19, "Src", ImagePath);
                card.AddComponentParameter(20, "Fluid", true);
                card.CloseComponent();

                card.OpenComponent<MudSpacer>(22);
                card.CloseComponent();
            }

            card.OpenComponent<MudStack>(23);
            // Row is the inverse of IsMobile: wide layouts place the columns and image side by
            // side, while mobile stacks them vertically.
            card.AddComponentParameter(24, "Row", !LayoutViewModel.IsMobile);
            card.AddComponentParameter(25, "Justify", (Justify?)Justify.Center);
            card.AddComponentParameter(26, "Class", "pl-8 pt-4 pr-8 pb-4");
            card.AddComponentParameter(27, "ChildContent", (RenderFragment)(content =>
            {
                // Wide layouts give each text column col-6 so two columns share the row; on mobile
                // each column sizes to its own content.
                var columnClass = !LayoutViewModel.IsMobile ? "col-6" : "col-auto";

                // Worked through the flags: IndexPage true shows both columns; AboutPage true
                // shows only the available column; both false shows only the coming column. If
                // both are true, the AboutPage check below suppresses the coming column.
                if (IndexPage || AboutPage)
                {
                    content.OpenComponent<MudStack>(28);
                    content.AddComponentParameter(29, "Class", columnClass);
                    content.AddComponentParameter(30, "ChildContent", (RenderFragment)(column =>
                    {
                        // With PageTitle false the localized heading is dropped, but the caller's
                        // fragment still renders.
                        if (PageTitle)
                        {
                            column.OpenComponent<MudText>(31);
                            column.AddComponentParameter(32, "Typo", Typo.h5);
                            column.AddComponentParameter(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, Strings.AvailableNow)));
                            column.CloseComponent();
                        }

                        column.AddContent(35, PlaceholderAvailableContent);

                        column.OpenComponent<MudSpacer>(37);
                        column.CloseComponent();
                    }));
                    content.CloseComponent();
                }

                if (!AboutPage)
                {
                    content.OpenComponent<MudStack>(38);
                    content.AddComponentParameter(39, "Class", columnClass);
                    content.AddComponentParameter(40, "ChildContent", (RenderFragment)(column =>
                    {
                        if (PageTitle)
                        {
                            column.OpenComponent<MudText>(41);
                            column.AddComponentParameter(42, "Typo", Typo.h5);
                            column.AddComponentParameter(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, Strings.ComingSoon)));
                            column.CloseComponent();
                        }

                        column.AddContent(45, PlaceholderComingContent);

                        column.OpenComponent<MudSpacer>(47);
                        column.CloseComponent();
                    }));
                    content.CloseComponent();
                }

                // Wide layouts put the image last, at half width with Contain so it scales without
                // cropping. Because this block and the mobile one test opposite values of
                // IsMobile, only one image renders per pass.
                if (!LayoutViewModel.IsMobile)
                {
                    content.OpenComponent<MudImage>(48);
                    content.AddComponentParameter(49, "style", "width: 50%;");
                    content.AddComponentParameter(50, "ObjectFit", ObjectFit.Contain);
                    content.AddComponentParameter(51, "Src", ImagePath);
                    content.CloseComponent();
                }
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new[] { "placeholder" });

        //This is required so the UI will update with breakpoint changes
        base.StartProcessingBreakpointChanges();
    }

    /// <summary>
    /// The class lists IDisposable itself, so interface calls to Dispose reach this method, which
    /// only forwards to the base disposal.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }
}
