/*
 * Renders a home-screen card for one knowledge collection by filling three render fragments of a
 * HomeScreenCard: an avatar area, a title area and an actions row. The avatar area picks a layout
 * from the number of SharePoint items: three or more thumbnails, two, or one. Each thumbnail's top
 * corners are rounded so that together they follow the card's outer edge. Choosing an action
 * either navigates to the capture page for video or closes open drawers and opens an action drawer
 * for the collection. Tracking is set up once, during initialization.
 */
using AsyncAwaitBestPractices;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;

public class OpenCollectionCard : NowComponent
{
    /// <summary>
    /// SVG path markup, given to MudIcon as its Icon when IsActiveCall is true.
    /// </summary>
    private const string VideocamIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10.5V7c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4z\"/>";

    [Parameter]
    [EditorRequired]
    public KnowledgeCollectionDM CollectionDM { get; set; } = new();

    [Parameter]
    public ContactDM AuthorContact { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public int CardWidth { get; set; } = 295;

    /// <summary>
    /// Indicates if the device should be treated as a phone (as opposed to tablet or desktop).
    /// </summary>
    [Parameter]
    public bool IsMobile { get; set; }

    /// <summary>
    /// Indicates if the collection represented by this card has an active recording in progress.
    /// When true, an icon is displayed to communicate visually to the user.
    /// </summary>
    [Parameter]
    public bool IsActiveCall { get; set; }

    [Inject]
    private IDrawerManager drawerManager { get; set; }
    [Inject]
    private NavigationManager navMan { get; set; }

    /// <summary>
    /// Fixed height given to every thumbnail, whichever layout is used.
    /// </summary>
    private int avatarHeight = 100;
    /// <summary>
    /// Appended to every thumbnail's style, after its border-radius rule.
    /// </summary>
    private string collageImageWidth = "width: 100%;";
    /// <summary>
    /// The slot a thumbnail fills in the collage, which decides which of its top corners are
    /// rounded.
    /// </summary>
    private enum CollagePosition
    {
        Left,
        Middle,
        Right
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HomeScreenCard>(0);
        // For example, a collection with Id "abc" links to "/collections/abc".
        builder.AddComponentParameter(1, "HrefLink", "/collections/" + CollectionDM.Id);
        builder.AddComponentParameter(2, "IsMobile", IsMobile);
        builder.AddComponentParameter(3, "CardWidth", CardWidth);
        builder.AddAttribute(4, "AvatarContent", (RenderFragment)RenderAvatarContent);
        builder.AddAttribute(5, "CardContent", (RenderFragment)RenderCardContent);
        builder.AddAttribute(6, "ActionsContent", (RenderFragment)RenderActionsContent);
        builder.CloseComponent();
    }

    private void RenderAvatarContent(RenderTreeBuilder builder)
    {
        // With three or more items, the first three take xs 4 each, filling a 12-column MudGrid
        // row; any further items are not shown.
        if (CollectionDM.SharePointItems.Count >= 3)
        {
            // Each branch uses its own region, so each branch numbers its content separately
            // during diffing.
            builder.OpenRegion(0);
            RenderCollage(builder, 4, CollagePosition.Left, CollagePosition.Middle, CollagePosition.Right);
            builder.CloseRegion();
            return;
        }

        // With exactly two items, each takes xs 6, half the row.
        if (CollectionDM.SharePointItems.Count >= 2)
        {
            builder.OpenRegion(1);
            RenderCollage(builder, 6, CollagePosition.Left, CollagePosition.Right);
            builder.CloseRegion();
            return;
        }

        // With no items the thumbnail gets an empty item id; with one item it gets that item's id,
        // and both top corners are rounded.
        var firstItemId = CollectionDM.SharePointItems.Any() ? CollectionDM.SharePointItems.First().Id : string.Empty;
        builder.OpenRegion(2);
        RenderThumbnail(builder, firstItemId, CardBorderStyle());
        builder.CloseRegion();
    }

    /// <summary>
    /// Reads the first positions.Length items, so the caller must ensure at least that many exist;
    /// item i is paired with positions[i].
    /// </summary>
    private void RenderCollage(RenderTreeBuilder builder, int columnWidth, params CollagePosition[] positions)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 0);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            for (var index = 0; index < positions.Length; index++)
            {
                // Copied into per-iteration locals so each item's fragment captures its own id and
                // position, not the shared loop counter.
                var itemId = CollectionDM.SharePointItems[index].Id;
                var position = positions[index];
                grid.OpenComponent<MudItem>(3);
                grid.AddComponentParameter(4, "xs", columnWidth);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(item => RenderThumbnail(item, itemId, CardBorderStyle(position))));
                grid.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderThumbnail(RenderTreeBuilder builder, string itemId, string borderStyle)
    {
        builder.OpenComponent<KnowledgeCollectionThumbnail>(0);
        builder.AddComponentParameter(1, "CollectionId", CollectionDM.Id);
        builder.AddComponentParameter(2, "ItemId", itemId);
        builder.AddComponentParameter(3, "Height", avatarHeight);
        // Combines the corner rule from CardBorderStyle with the width rule.
        builder.AddComponentParameter(4, "Style", borderStyle + "; " + collageImageWidth);
        builder.AddComponentParameter(5, "ForOpenCollectionCard", true);
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Stretch);
        builder.AddComponentParameter(3, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<HomeScreenCardTitle>(5);
            stack.AddComponentParameter(6, "Title", CollectionDM.Name);
            stack.AddComponentParameter(7, "SubTitle", CollectionDM.LastUpdatedText);
            stack.AddComponentParameter(8, "FixedHeight", true);
            stack.CloseComponent();

            // The icon is added only during an active call; otherwise sequence numbers 9–12 are
            // skipped.
            if (IsActiveCall)
            {
                stack.OpenComponent<MudIcon>(9);
                stack.AddComponentParameter(10, "Icon", VideocamIcon);
                stack.AddComponentParameter(11, "Color", Color.Info);
                stack.AddComponentParameter(12, "Size", Size.Large);
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderActionsContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(3, "Class", "w-100");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<KnowledgeActionSelectorButtons>(5);
            stack.AddComponentParameter(6, "Compact", true);
            stack.AddComponentParameter(7, "HideLabel", true);
            stack.AddComponentParameter(8, "KnowledgeCollectionId", CollectionDM.Id);
            // Bound to this component, so it re-renders after the handler completes.
            stack.AddComponentParameter(9, "OnSelected", EventCallback.Factory.Create<KnowledgeItemTypeDM>(this, OnKnowledgeActionSelected));
            stack.CloseComponent();

            stack.OpenComponent<MudSpacer>(10);
            stack.CloseComponent();

            stack.OpenComponent<NOWAvatar>(11);
            stack.AddComponentParameter(12, "Contact", AuthorContact);
            // Counts everyone the collection is shared with.
            stack.AddComponentParameter(13, "AdditionalUsersCount", CollectionDM.SharedWith.Count());
            stack.AddComponentParameter(14, "Placeholder", CollectionDM.Author);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "openCard");
    }

    private string CardBorderStyle()
    {
        // Rounds both top corners and leaves the bottom square, for a thumbnail that fills the
        // whole avatar width.
        return $"border-radius: {KnowledgeCollectionStyles.CardBorderRadius} {KnowledgeCollectionStyles.CardBorderRadius} 0px 0px;";
    }

    private string CardBorderStyle(CollagePosition collagePosition)
    {
        // CSS order is top-left, top-right, bottom-right, bottom-left: Left gives "radius 0px 0px
        // 0px", Right gives "0px radius 0px 0px", and Middle rounds nothing.
        var leftCorners = collagePosition == CollagePosition.Left ? KnowledgeCollectionStyles.CardBorderRadius : "0px";
        var rightCorners = collagePosition == CollagePosition.Right ? KnowledgeCollectionStyles.CardBorderRadius : "0px";
        return $"border-radius: {leftCorners} {rightCorners} 0px 0px;";
    }

    private async Task OnKnowledgeActionSelected(KnowledgeItemTypeDM knowledgeItemType)
    {
        // Video leaves the page for the capture route, e.g. "/capture/abc"; no drawer is opened.
        if (knowledgeItemType == KnowledgeItemTypeDM.Video)
        {
            navMan.NavigateTo($"/capture/{CollectionDM.Id}");
        }
        else
        {
            // Waits for open drawers to close before opening the new one, passing null for its
            // second argument and the collection Id last.
            await drawerManager.CloseOpenDrawersAsync();
            await drawerManager.OpenKnowledgeActionDrawerAsync(knowledgeItemType, null, CollectionDM.Id);
        }
    }
    
}
