/*
 * Renders a vertical stack of home-screen cards, one for each favorite contact, and each card
 * shows the contact's list item with a call button and a chat button. BuildRenderTree loops over
 * Contacts and hands each contact to BuildContactRow. For each contact, BuildContactRow asks the
 * injected index view model whether its call and chat commands can run for that contact's AcsId,
 * and the answers set the buttons' disabled state. A call click goes through the drawer manager
 * and not the view model, while a chat click runs the view model's chat command directly.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Contacts;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;
public class HomeScreenFavoriteContactsCard : NowComponent
{
    /// <summary>
    /// SVG path markup given as the Icon string of the call and chat buttons.
    /// </summary>
    private const string CallIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10.5V7c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4z\"/>";
    private const string ChatIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H4c-1.1 0-1.99.9-1.99 2L2 22l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zM6 9h12v2H6V9zm8 5H6v-2h8v2zm4-6H6V6h12v2z\"/>";

    /// <summary>
    /// The default is an empty list, which renders an empty stack.
    /// </summary>
    [Parameter, EditorRequired]
    public List<ContactDM> Contacts { get; set; } = new List<ContactDM>();

    /// <summary>
    /// Passed on to every card and used to work out TextWidth. For example, a CardWidth of 400
    /// gives 400 - 40 - 96 - 18 = 246, and any width under 154 gives a negative TextWidth.
    /// </summary>
    [Parameter, EditorRequired]
    public int CardWidth { get; set; }

    /// <summary>
    /// Based on the CardWidth less 40 pixels for card padding, section padding of 96
    /// pixels, and an 18 pixel spacing to the right of the text
    /// </summary>
    private int TextWidth => CardWidth - 40 - 96 - 18;

    [Inject]
    private IDrawerManager drawerManager { set; get; }

    [Inject]
    private IIndexViewModel indexViewModel { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so that Blazor's diff can match each frame to its source
    /// position between renders, so they must not be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
        {
            // The foreach variable is new on each pass, so every CardContent lambda and button
            // callback built from it refers to its own card's contact and not the last one. No key
            // is set, so cards are matched by position when the list changes.
            foreach (var contact in Contacts)
            {
                listBuilder.OpenComponent<HomeScreenCard>(3);
                listBuilder.AddComponentParameter(4, "IsMobile", true);
                listBuilder.AddComponentParameter(5, "CardWidth", CardWidth);
                listBuilder.AddComponentParameter(6, "CardContentClass", "pl-2 pr-0 py-1");
                listBuilder.AddAttribute(7, "CardContent", (RenderFragment)(cardBuilder => BuildContactRow(cardBuilder, contact)));
                listBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the contact list item on the left, then a spacer that pushes the call and chat
    /// tooltips to the right end of the row; TextWidth limits the list item's text.
    /// </summary>
    private void BuildContactRow(RenderTreeBuilder builder, ContactDM contact)
    {
        builder.OpenComponent<MudStack>(8);
        builder.AddComponentParameter(9, "Row", true);
        builder.AddComponentParameter(10, "Spacing", 0);
        builder.AddComponentParameter(11, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(rowBuilder =>
        {
            rowBuilder.OpenComponent<ContactListItem>(13);
            rowBuilder.AddComponentParameter(14, "Contact", contact);
            rowBuilder.AddComponentParameter(15, "ForHomeScreen", true);
            rowBuilder.AddComponentParameter(16, "TextWidth", TextWidth);
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<MudSpacer>(18);
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<MudTooltip>(20);
            rowBuilder.AddComponentParameter(21, "Text", Strings.Call);
            rowBuilder.AddComponentParameter(22, "Placement", Placement.Top);
            rowBuilder.AddComponentParameter(23, "Arrow", true);
            rowBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudIconButton>(25);
                tooltipBuilder.AddComponentParameter(26, "id", BuildId("callButton"));
                tooltipBuilder.AddComponentParameter(27, "Icon", CallIcon);
                // Evaluated while rendering, so the disabled state only changes when this
                // component re-renders.
                tooltipBuilder.AddComponentParameter(28, "Disabled", !CanStartCall(contact));
                tooltipBuilder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnCallClicked(contact)));
                tooltipBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<MudTooltip>(31);
            rowBuilder.AddComponentParameter(32, "Text", Strings.Chat);
            rowBuilder.AddComponentParameter(33, "Placement", Placement.Top);
            rowBuilder.AddComponentParameter(34, "Arrow", true);
            rowBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudIconButton>(36);
                tooltipBuilder.AddComponentParameter(37, "id", BuildId("chatButton"));
                tooltipBuilder.AddComponentParameter(38, "Icon", ChatIcon);
                tooltipBuilder.AddComponentParameter(39, "Disabled", !CanStartChat(contact));
                tooltipBuilder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChatClicked(contact)));
                tooltipBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// SetBindingContext receives the same view model that the command checks and the chat click
    /// below use.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("home",
                            "favorite");

        SetBindingContext(indexViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Only asks whether the start-call command could run for this contact's AcsId with false as
    /// the second value; nothing is executed here.
    /// </summary>
    private bool CanStartCall(ContactDM contact)
    {
        return indexViewModel.StartCallCommand.CanExecute(new ViewModels.Models.Call.StartCallParameters(contact.AcsId, false));
    }

    /// <summary>
    /// Same query for the start-chat command, with an empty string as the second value.
    /// </summary>
    private bool CanStartChat(ContactDM contact)
    {
        return indexViewModel.StartChatCommand.CanExecute(new ViewModels.Models.Chat.StartChatParameters(contact.AcsId, string.Empty));
    }

    /// <summary>
    /// The single contact is wrapped in a list because the drawer call takes a collection of
    /// selected contacts. Open drawers are closed and awaited first, and only then is the knowledge
    /// action drawer opened with the Call item type.
    /// </summary>
    private async Task OnCallClicked(ContactDM contact)
    {
        var contacts = new List<ContactDM>() { contact };
        await drawerManager.CloseOpenDrawersAsync();
        await drawerManager.OpenKnowledgeActionDrawerWithSelectedContactsAsync(KnowledgeItemTypeDM.Call, contacts, true);
    }

    /// <summary>
    /// Runs the chat command with the same parameters that CanStartChat checks. The button can only
    /// be clicked when that check passed at the last render.
    /// </summary>
    private void OnChatClicked(ContactDM contact)
    {
        indexViewModel.StartChatCommand.Execute(new ViewModels.Models.Chat.StartChatParameters(contact.AcsId, string.Empty));
    }
}
