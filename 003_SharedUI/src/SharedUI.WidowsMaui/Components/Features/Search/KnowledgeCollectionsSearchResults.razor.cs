/*
 * Renders a paged list of knowledge collection search results as clickable cards, built by hand in
 * the render tree, followed by a page navigation component. BuildRenderTree writes the title and
 * then walks the result entries while holding a lock on the results object. Each card is wrapped
 * in an anchor whose click first raises the selection callback and then navigates to that entry's
 * address. RenderCard nests the avatar, header and content builders as render fragments. Page
 * changes from the navigation component reach the parent through SelectedPageChanged.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;

namespace Selrodex.UnifiedClient.SharedUI.Components.Search;

public class KnowledgeCollectionsSearchResults : NowComponent
{
    /// <summary>
    /// SVG path markup handed to MudIcon as its Icon value, shown only for results whose thumbnail
    /// address is null or empty.
    /// </summary>
    private const string DefaultCollectionIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6z\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm0 10l-2.5-1.5L15 12V4h5v8z\"/>";

    /// <summary>
    /// HandleClickEvent uses this to move to the chosen collection's address.
    /// </summary>
    [Inject]
    private NavigationManager navMan { get; set; } = null!;

    /// <summary>
    /// Whether busy or not
    /// </summary>
    [Parameter]
    public bool IsBusy { get; set; }

    /// <summary>
    /// Title to display on search results
    /// </summary>
    [Parameter]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Results to be displayed on this page
    /// </summary>
    [Parameter]
    public SearchResultsDM<KnowledgeCollectionSearchResultDM> Results { get; set; } = new SearchResultsDM<KnowledgeCollectionSearchResultDM>();

    /// <summary>
    /// Currently selected page, used for displaying in nav bar
    /// </summary>
    [Parameter]
    public int SelectedPage { get; set; }

    /// <summary>
    /// Callback for when user selects a different page
    /// </summary>
    [Parameter]
    public EventCallback<int> SelectedPageChanged { get; set; }

    /// <summary>
    /// Callback for when user selects a collection
    /// </summary>
    [Parameter]
    public EventCallback OnCollectionSelected { get; set; }

    /// <summary>
    /// Total pages to be displayed in nav bar
    /// </summary>
    [Parameter]
    public int TotalPages { get; set; }

    /// <summary>
    /// Initializes the component
    /// </summary>
    protected override void OnInitialized()
    {
        // Runs once, before the first render, and passes these two names to the tracking setup
        // inherited from the base component.
        InitializeTracking("search", "knowledgeCollectionsResults");
    }

    /// <summary>
    /// Renders the title, one card per result and the page navigation
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        // The title is wrapped in a fragment because MudText takes its text as child content.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, Title)));
        builder.CloseComponent();

        // Code that also locks this same Results instance cannot change it while the entries are
        // enumerated for rendering.
        lock (Results)
        {
            foreach (var item in Results.Entries)
            {
                // Sequence numbers 2 to 6 repeat on every iteration. With no key set, the diff
                // matches cards by their position in the list, not by entry.
                builder.OpenElement(2, "a");
                builder.AddAttribute(3, "style", "cursor:pointer;");
                // Each iteration gets a fresh foreach variable, so each anchor's handler captures
                // its own entry and navigates to that entry's Url.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleClickEvent(item.Url)));
                builder.OpenComponent<MudCard>(5);
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(card => RenderCard(card, item)));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.OpenComponent<SearchResultPageNavigation>(7);
        builder.AddAttribute(8, "IsBusy", IsBusy);
        builder.AddAttribute(9, "SelectedPage", SelectedPage);
        // The parent's callback is wrapped and passed through. This component never changes
        // SelectedPage itself, so the page shown changes only when the parent supplies a new
        // value.
        builder.AddAttribute(10, "SelectedPageChanged", EventCallback.Factory.Create<int>(this, SelectedPageChanged));
        builder.AddAttribute(11, "TotalPages", TotalPages);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the header and content of a single result card
    /// </summary>
    private void RenderCard(RenderTreeBuilder builder, KnowledgeCollectionSearchResultDM item)
    {
        builder.OpenComponent<MudCardHeader>(0);
        builder.AddAttribute(1, "CardHeaderAvatar", (RenderFragment)(avatar => RenderAvatar(avatar, item)));
        builder.AddAttribute(2, "CardHeaderContent", (RenderFragment)(header => RenderHeaderContent(header, item)));
        builder.CloseComponent();

        builder.OpenComponent<MudCardContent>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => RenderCardContent(content, item)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the thumbnail of a result, or a default icon when it has none
    /// </summary>
    private void RenderAvatar(RenderTreeBuilder builder, KnowledgeCollectionSearchResultDM item)
    {
        builder.OpenComponent<MudItem>(0);
        // Sets the grid column width of the avatar cell to 1.
        builder.AddAttribute(1, "xs", 1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
        {
            // A null or empty ThumbnailUrl selects the default icon. For example, "" renders the
            // icon and any non-empty address renders a square avatar image.
            if (!string.IsNullOrEmpty(item.ThumbnailUrl))
            {
                cell.OpenComponent<MudAvatar>(0);
                cell.AddAttribute(1, "Square", true);
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(image =>
                {
                    image.OpenComponent<MudImage>(0);
                    image.AddAttribute(1, "Src", item.ThumbnailUrl);
                    image.CloseComponent();
                }));
                cell.CloseComponent();
                // Returning here keeps the icon from also rendering. The icon branch uses sequence
                // numbers 3 to 7, so its numbers never clash with the avatar branch's 0 to 2
                // inside this fragment.
                return;
            }

            cell.OpenComponent<MudIcon>(3);
            cell.AddAttribute(4, "id", BuildId("icon"));
            cell.AddAttribute(5, "Icon", DefaultCollectionIcon);
            cell.AddAttribute(6, "Class", "mr-2");
            cell.AddAttribute(7, "Size", Size.Medium);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the name, author and start time of a result
    /// </summary>
    private void RenderHeaderContent(RenderTreeBuilder builder, KnowledgeCollectionSearchResultDM item)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "eclipsed-text");
        builder.OpenComponent<MudText>(2);
        builder.AddAttribute(3, "id", BuildId("name"));
        builder.AddAttribute(4, "Typo", Typo.subtitle1);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, item.Name)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudText>(6);
        builder.AddAttribute(7, "id", BuildId("author"));
        builder.AddAttribute(8, "Typo", Typo.body2);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(text =>
        {
            text.AddContent(0, item.Author);
            text.AddContent(1, " | ");
            // ToLocalTime leaves a Local value unchanged and treats an Unspecified value as UTC
            // before shifting it. The DateTime is then written with its default string form.
            text.AddContent(2, item.StartTime.ToLocalTime());
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the description and tags of a result
    /// </summary>
    private void RenderCardContent(RenderTreeBuilder builder, KnowledgeCollectionSearchResultDM item)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wrapped-text");
        builder.OpenComponent<MudText>(2);
        builder.AddAttribute(3, "id", BuildId("description"));
        builder.AddAttribute(4, "Typo", Typo.body1);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, item.Description)));
        builder.CloseComponent();
        builder.CloseElement();

        // item.Tags is passed as Items and the ItemTemplate below, producing one outlined chip per
        // tag.
        builder.OpenComponent<Collection<string>>(6);
        builder.AddAttribute(7, "Items", item.Tags);
        builder.AddAttribute(8, "Spacing", 0);
        builder.AddAttribute(9, "Row", true);
        builder.AddAttribute(10, "Class", "flex-wrap");
        // A curried template: given a tag, it returns the fragment that builds that tag's chip.
        builder.AddAttribute(11, "ItemTemplate", (RenderFragment<string>)(tag => chip =>
        {
            chip.OpenComponent<MudChip<string>>(0);
            chip.AddAttribute(1, "Variant", (Variant?)Variant.Outlined);
            chip.AddAttribute(2, "Text", tag);
            chip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Acknowledges the HandleClickEvent event
    /// </summary>
    /// <param name="url">Address of the selected collection</param>
    private async Task HandleClickEvent(string url)
    {
        // The selection callback is awaited before navigation, so the parent's handler finishes
        // first. If it throws, navigation is skipped. With no handler bound, InvokeAsync completes
        // at once.
        await OnCollectionSelected.InvokeAsync();
        // The Url is passed unchanged. NavigationManager resolves a relative address against the
        // app's base URI.
        navMan.NavigateTo(url);
    }
}
