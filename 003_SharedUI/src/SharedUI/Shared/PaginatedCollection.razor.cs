/*
 * Wraps Collection to show Items and adds a MudPagination control below it when there is more than
 * one page. It does not slice Items itself: the parent supplies the items for the selected page
 * and the total page count. The parent learns of page changes through SelectedPageChanged, which
 * lets SelectedPage be bound both ways.
 */
using System.Collections.Generic;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class PaginatedCollection<TItem> : NowComponent
{
    [Parameter, EditorRequired] public IEnumerable<TItem> Items { get; set; } = null!;
    [Parameter, EditorRequired] public RenderFragment<TItem> ItemTemplate { get; set; } = null!;
    [Parameter] public RenderFragment? EmptyResults { get; set; } = null;
    [Parameter] public int Spacing { get; set; } = 3;
    [Parameter] public int SelectedPage { get; set; }
    [Parameter] public EventCallback<int> SelectedPageChanged { get; set; }
    [Parameter] public int TotalPages { get; set; }
    private int currentPage;
    private int lastSelectedPage;
    /// <summary>
    /// Setting the property also raises SelectedPageChanged with the new page. Writing the field
    /// directly changes the page without notifying the parent.
    /// </summary>
    public int CurrentPage { get => currentPage; set { currentPage = value; SelectedPageChanged.InvokeAsync(value); } }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Collection<TItem>>(0);
        builder.AddAttribute(1, "Items", Items);
        builder.AddAttribute(2, "ItemTemplate", ItemTemplate);
        builder.AddAttribute(3, "EmptyResults", EmptyResults);
        builder.AddAttribute(5, "Spacing", Spacing);
        builder.CloseComponent();

        // With zero or one page, only the collection is drawn and no pager appears.
        if (TotalPages > 1)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex flex-column align-center");
            builder.OpenComponent<MudPagination>(8);
            builder.AddAttribute(9, "ShowFirstButton", true);
            builder.AddAttribute(10, "ShowLastButton", true);
            builder.AddAttribute(11, "Count", TotalPages);
            builder.AddAttribute(12, "Class", "mt-4");
            builder.AddAttribute(13, "Selected", CurrentPage);
            builder.AddAttribute(14, "SelectedChanged", EventCallback.Factory.Create<int>(this, (int page) => CurrentPage = page));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("shared", new[] { "paginatedCollection" });
        // Setting the property here reports the initial page back to the parent once.
        CurrentPage = SelectedPage;
        lastSelectedPage = SelectedPage;
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Only a SelectedPage that differs from the last value seen from the parent updates the
        // page. A parent re-render with an unchanged value therefore keeps a page picked in the
        // pager. The field is written instead of the property, so this change is not echoed back
        // through SelectedPageChanged.
        if (SelectedPage != lastSelectedPage)
        {
            lastSelectedPage = SelectedPage;
            currentPage = SelectedPage;
        }
    }
}
