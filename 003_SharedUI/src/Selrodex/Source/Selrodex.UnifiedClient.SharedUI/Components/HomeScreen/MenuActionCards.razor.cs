/*
 * Shows a closable panel of up to three action cards, for a new meeting, camera capture and chat.
 * Each card is included only when the injected view model's matching flag is set. Clicking a card
 * raises OnSelected with that card's knowledge item type, and the close icon raises OnClose; the
 * parent decides what either means. The view model is passed to SetBindingContext in
 * OnInitialized, which runs before the first render reads its flags.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public class MenuActionCards : NowComponent, IDisposable
{
    [Inject]
    private IHomeScreenActionCardsViewModel viewModel { get; set; } = default!;

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback<KnowledgeItemTypeDM> OnSelected { get; set; }

    protected override void OnInitialized()
    {
        InitializeTracking("menu", "actionCards");
        SetBindingContext(viewModel);
    }

    /// <summary>
    /// Blazor calls Dispose on IDisposable components when they leave the tree; this method only
    /// forwards to NowComponent's Dispose.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any frame is opened leaves the component empty, so neither the heading
        // nor the close button shows when the view model reports no cards.
        if (!viewModel.HasAnyCards)
            return;

        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Class", "mb-8");
        builder.AddAttribute(2, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderCardsContent);
        builder.CloseComponent();
    }

    private void RenderCardsContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(4);
        builder.AddAttribute(5, "Row", true);
        builder.AddAttribute(6, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddAttribute(7, "Spacing", 2);
        builder.AddAttribute(8, "Class", "w-100");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();

        // The card row wraps and centres, so on narrow screens the fixed-width cards move onto
        // extra lines instead of overflowing.
        builder.OpenComponent<MudStack>(20);
        builder.AddAttribute(21, "Row", true);
        builder.AddAttribute(22, "Spacing", 2);
        builder.AddAttribute(23, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddAttribute(24, "Justify", (Justify?)Justify.Center);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)RenderActionCards);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(10);
        builder.AddAttribute(11, "Icon", Icons.Material.Filled.Close);
        builder.AddAttribute(12, "Color", Color.Dark);
        builder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(15);
        builder.AddAttribute(16, "Typo", Typo.h6);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, Strings.ChooseANewAction)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Card order is fixed as meeting, camera, chat. A hidden card simply skips its region, and
    /// each call keeps its own outer sequence number (26, 32, 38).
    /// </summary>
    private void RenderActionCards(RenderTreeBuilder builder)
    {
        if (viewModel.ShowNewMeetingActionCard)
        {
            RenderActionCard(builder, 26, "newMeeting", Strings.NewMeeting,
                "_content/Selrodex.UnifiedClient.SharedUI/images/Meeting.svg", KnowledgeItemTypeDM.Meeting);
        }

        if (viewModel.ShowCaptureImagesAndVideoActionCard)
        {
            RenderActionCard(builder, 32, "openCamera", Strings.OpenCamera,
                "_content/Selrodex.UnifiedClient.SharedUI/images/Camera.svg", KnowledgeItemTypeDM.Image);
        }

        if (viewModel.ShowStartChatActionCard)
        {
            RenderActionCard(builder, 38, "openChat", Strings.OpenChat,
                "_content/Selrodex.UnifiedClient.SharedUI/images/Chat.svg", KnowledgeItemTypeDM.Chat);
        }
    }

    private void RenderActionCard(RenderTreeBuilder builder, int sequence, string id, string text, string icon, KnowledgeItemTypeDM itemType)
    {
        // OpenRegion gives each card its own sequence scope, so the inner numbers 0 to 5 can
        // repeat across the three calls without clashing. The distinct outer number lets Blazor
        // match each card between renders even when another card is hidden.
        builder.OpenRegion(sequence);
        builder.OpenComponent<ActionCard>(0);
        builder.AddAttribute(1, "Id", BuildId(id));
        builder.AddAttribute(2, "Text", text);
        builder.AddAttribute(3, "Icon", icon);
        builder.AddAttribute(4, "Width", 165);
        // The lambda captures itemType, so each card reports its own type; for example, the camera
        // card raises OnSelected with KnowledgeItemTypeDM.Image.
        builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create(this, () => OnSelected.InvokeAsync(itemType)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
