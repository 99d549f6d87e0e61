/*
 * Renders the home-screen section that lists the user's authored collections in a horizontal
 * scrolling row, with left and right scroll buttons in the section title. The collections and the
 * busy flag come from the injected index view model. OnInitialized registers callbacks so that
 * changes to IsBusy, AuthoredCollections or ActiveCallCollectionId cause a re-render, and Dispose
 * removes them. The HorizontalScrollArea reports its limits through HandleHorizontalScrollChanged,
 * which stores them in the two disable flags the title buttons read. The buttons scroll through a
 * captured reference to the scroll area, and each collection card is given the matching author
 * from Authors.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;
/// <summary>
/// IDisposable is listed again so that disposal through the interface maps to the new Dispose
/// below, which removes the view model callbacks, rather than to the base method it hides.
/// </summary>
public class HomeScreenOpenCollections : NowComponent, IDisposable
{
    private const string ScrollLeftIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
    private const string ScrollRightIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";

    /// <summary>
    /// Set by the reference capture in BuildHomeScreenContent once the scroll area has rendered,
    /// and null before that.
    /// </summary>
    private HorizontalScrollArea openCollectionsScrollArea;
    /// <summary>
    /// Both flags start false, so both scroll buttons stay enabled until the scroll area first
    /// reports its limits.
    /// </summary>
    private bool disableScrollLeft = false;
    private bool disableScrollRight = false;

    [Parameter, EditorRequired]
    public int ContainerWidth { get; set; }

    [Parameter, EditorRequired]
    public int CardWidth { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private NavigationManager navMan { get; set; }

    [Inject]
    private IIndexViewModel indexViewModel { get; set; }

    /// <summary>
    /// Searched by UserId for each collection's AuthorId; with the empty default, every card gets a
    /// null AuthorContact.
    /// </summary>
    [Parameter, EditorRequired]
    public List<ContactDM> Authors { get; set; } = new List<ContactDM>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HomeScreenSection>(0);
        builder.AddComponentParameter(1, "IsBusy", indexViewModel.IsBusy);
        builder.AddComponentParameter(2, "Title", Strings.MyCollections);
        // The title click and the View All link at sequence 27 both go to the collections page.
        builder.AddComponentParameter(3, "OnTitleClicked", EventCallback.Factory.Create(this, () => navMan.NavigateTo("/collections")));
        builder.AddComponentParameter(4, "ShowBackground", false);
        builder.AddAttribute(5, "TitleContent", (RenderFragment)BuildTitleContent);
        // Sequence 19 follows the numbers 6 to 18 used inside BuildTitleContent, so every literal
        // in this component stays distinct.
        builder.AddAttribute(19, "HomeScreenContent", (RenderFragment)BuildHomeScreenContent);
        builder.CloseComponent();
    }

    private void BuildTitleContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(6);
        builder.AddComponentParameter(7, "Row", true);
        builder.AddComponentParameter(8, "Spacing", 0);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudIconButton>(10);
            stackBuilder.AddComponentParameter(11, "Disabled", disableScrollLeft);
            stackBuilder.AddComponentParameter(12, "Icon", ScrollLeftIcon);
            // False scrolls left and true scrolls right. The lambda reads
            // openCollectionsScrollArea at click time, so it uses whatever reference the capture
            // has stored by then.
            stackBuilder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await openCollectionsScrollArea.ScrollAsync(false)));
            stackBuilder.CloseComponent();

            stackBuilder.OpenComponent<MudIconButton>(15);
            stackBuilder.AddComponentParameter(16, "Disabled", disableScrollRight);
            stackBuilder.AddComponentParameter(17, "Icon", ScrollRightIcon);
            stackBuilder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await openCollectionsScrollArea.ScrollAsync(true)));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildHomeScreenContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(20);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<HorizontalScrollArea>(22);
            stackBuilder.AddComponentParameter(23, "Id", BuildId("openCollectionsScrollArea"));
            stackBuilder.AddComponentParameter(24, "ContainerWidth", ContainerWidth);
            // The scroll area calls this with its current limits. ShowViewAll is true only when at
            // least one authored collection exists, so a count of 0 hides the link.
            stackBuilder.AddComponentParameter(25, "OnScrollChanged", (Action<ScrollLimits>)HandleHorizontalScrollChanged);
            stackBuilder.AddComponentParameter(26, "ShowViewAll", indexViewModel.AuthoredCollections.Count > 0);
            stackBuilder.AddComponentParameter(27, "OnViewAllClicked", EventCallback.Factory.Create(this, () => navMan.NavigateTo("/collections")));
            stackBuilder.AddAttribute(28, "ScrollAreaContent", (RenderFragment)BuildCollectionList);
            // Stores the rendered HorizontalScrollArea instance so the title buttons can call
            // ScrollAsync on it.
            stackBuilder.AddComponentReferenceCapture(46, value => openCollectionsScrollArea = (HorizontalScrollArea)value);
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildCollectionList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Collection<KnowledgeCollectionDM>>(29);
        // Read from the view model on each render, so a re-render after an AuthoredCollections
        // change shows the new list.
        builder.AddComponentParameter(30, "Items", (IEnumerable<KnowledgeCollectionDM>)indexViewModel.AuthoredCollections);
        builder.AddComponentParameter(31, "Row", true);
        builder.AddAttribute(32, "EmptyResults", (RenderFragment)(emptyBuilder =>
        {
            emptyBuilder.OpenComponent<MudText>(33);
            emptyBuilder.AddComponentParameter(34, "Class", "py-5");
            emptyBuilder.AddComponentParameter(35, "Align", Align.Center);
            emptyBuilder.AddComponentParameter(36, "Typo", Typo.body1);
            emptyBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(38, Strings.NoCollections);
            }));
            emptyBuilder.CloseComponent();
        }));
        builder.AddAttribute(39, "ItemTemplate", (RenderFragment<KnowledgeCollectionDM>)(knowledgeCollection => itemBuilder =>
        {
            itemBuilder.OpenComponent<KnowledgeCollection.OpenCollectionCard>(40);
            itemBuilder.AddComponentParameter(41, "CollectionDM", knowledgeCollection);
            itemBuilder.AddComponentParameter(42, "IsMobile", true);
            itemBuilder.AddComponentParameter(43, "CardWidth", CardWidth);
            // List.Find returns the first author whose UserId matches. When none matches, the card
            // receives a null AuthorContact.
            itemBuilder.AddComponentParameter(44, "AuthorContact", Authors.Find(a => a.UserId == knowledgeCollection.AuthorId));
            // Only the card whose Id equals ActiveCallCollectionId gets true; when no Id matches,
            // every card gets false.
            itemBuilder.AddComponentParameter(45, "IsActiveCall", indexViewModel.ActiveCallCollectionId == knowledgeCollection.Id);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("home",
                           "openCollections");

        // Each registration pairs a property name with InvokeStateHasChanged, so a view model
        // change re-renders this component even though no Blazor event happened here.
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.IsBusy), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.AuthoredCollections), InvokeStateHasChanged);
        indexViewModel.RegisterPropertyChangedCallback(nameof(indexViewModel.ActiveCallCollectionId), InvokeStateHasChanged);
    }

    public new void Dispose()
    {
        // Removes the same three name and method pairs that OnInitialized registered, so the view
        // model stops calling into this component; base.Dispose runs last.
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.IsBusy), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.AuthoredCollections), InvokeStateHasChanged);
        indexViewModel.RemovePropertyChangedCallback(nameof(indexViewModel.ActiveCallCollectionId), InvokeStateHasChanged);

        base.Dispose();
    }

    /// <summary>
    /// The limits are copied as they come, so a true Left disables the left button and a true Right
    /// disables the right one. A re-render is requested because this call comes from the child's
    /// callback and not from a Blazor event on this component.
    /// </summary>
    private void HandleHorizontalScrollChanged(ScrollLimits scrollLimits)
    {
        disableScrollLeft = scrollLimits.Left;
        disableScrollRight = scrollLimits.Right;

        InvokeStateHasChanged();
    }
}
