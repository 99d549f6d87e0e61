/*
 * Lays out one home-screen section as a flat MudPaper. Its header row holds the title, then either
 * collection chips or a view-all button, then any extra title content. Below the header comes
 * either a loading indicator or the section body. Parents supply the body, chips and header extras
 * as render fragments and react through OnTitleClicked and OnViewAllClicked. On every render the
 * current parameter values decide whether the title is a link and which header control appears.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Resources;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public class HomeScreenSection : NowComponent
{
    [Parameter]
    public EventCallback OnViewAllClicked { get; set; }

    [Parameter]
    public EventCallback OnTitleClicked { get; set; }
    [Parameter]
    public bool IsBusy { get; set; } = false;

    [Parameter]
    public RenderFragment? CollectionChips { get; set; }

    [Parameter]
    public RenderFragment? HomeScreenContent { get; set; }

    [Parameter]
    public RenderFragment? TitleContent { get; set; }

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string ViewAllIcon { get; set; } = string.Empty;

    [Parameter]
    public bool ShowBackground { get; set; } = true;

    protected override void OnInitialized()
    {
        InitializeTracking("home", "section");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddAttribute(1, "Elevation", 0);
        // With ShowBackground true the classes become "bg-white rounded-3 p-3". With false they
        // become "bg-white rounded-3 py-2 px-0", and the next line adds an inline transparent
        // background marked !important that overrides the white.
        builder.AddAttribute(2, "Class", "bg-white rounded-3 " + (ShowBackground ? "p-3" : "py-2 px-0"));
        builder.AddAttribute(3, "Style", ShowBackground ? string.Empty : "background: transparent !important;");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderSectionContent);
        builder.CloseComponent();
    }

    private void RenderSectionContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(5);
        builder.AddAttribute(6, "Row", true);
        builder.AddAttribute(7, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddAttribute(8, "AlignItems", (AlignItems?)AlignItems.Baseline);
        builder.AddAttribute(9, "Spacing", 1);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();

        // While IsBusy, the loader takes the place of HomeScreenContent. The early return keeps
        // the body from rendering under the spinner, while the header built above still shows.
        if (IsBusy)
        {
            builder.OpenComponent<IndeterminateLoader>(33);
            builder.CloseComponent();
            return;
        }

        builder.AddContent(34, HomeScreenContent);
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // The title becomes a clickable MudLink only when a parent has bound OnTitleClicked. The
        // inline style keeps the link looking like plain primary-colour heading text without an
        // underline.
        if (OnTitleClicked.HasDelegate)
        {
            builder.OpenComponent<MudLink>(11);
            builder.AddAttribute(12, "Class", "mb-4");
            builder.AddAttribute(13, "Typo", Typo.h6);
            builder.AddAttribute(14, "Style", "color: var(--mud-palette-text-primary) !important; text-decoration:none !important;");
            builder.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTitleClicked.InvokeAsync()));
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, Title)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudText>(18);
            builder.AddAttribute(19, "Class", "mb-4");
            builder.AddAttribute(20, "Typo", Typo.h6);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, Title)));
            builder.CloseComponent();
        }

        // CollectionChips takes precedence. When both chips and ViewAllIcon are given, only the
        // chips render, and the View button appears only when no chips are passed and ViewAllIcon
        // is non-empty.
        if (CollectionChips != null)
        {
            builder.AddContent(23, CollectionChips);
        }
        else if (!string.IsNullOrEmpty(ViewAllIcon))
        {
            builder.OpenComponent<MudButton>(24);
            builder.AddAttribute(25, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
            builder.AddAttribute(26, "StartIcon", ViewAllIcon);
            builder.AddAttribute(27, "Variant", Variant.Outlined);
            builder.AddAttribute(28, "Color", Color.Info);
            builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewAllClicked.InvokeAsync()));
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, Strings.View)));
            builder.CloseComponent();
        }

        // TitleContent is always appended after the chips or button; a null fragment adds nothing.
        builder.AddContent(32, TitleContent);
    }
}
