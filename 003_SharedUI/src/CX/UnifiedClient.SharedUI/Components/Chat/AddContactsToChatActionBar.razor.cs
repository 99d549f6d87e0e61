/*
 * Renders a centred row with a checkbox for including chat history and an Add button, and adds the
 * Contacts passed in as participants to a chat through the injected add-participant view model.
 * The button's Disabled state comes from the command's CanExecute, called with the same parameters
 * that Execute later gets: each contact's AcsId plus the checkbox value. After the first render
 * the component subscribes to the view model's CommandCompletedEvent. The handler closes the
 * add-contacts drawer and, for an add-participants action, either opens the chat drawer or
 * navigates to /chat. Dispose removes that subscription before the base class is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class AddContactsToChatActionBar : NowComponent, IDisposable
{
    [Inject]
    NavigationManager _navigationManager { get; set; } = null!;

    [Inject]
    IAddParticipantToChatViewModel _addParticipantToChatViewModel { get; set; } = null!;

    [Inject]
    IDrawerManager _drawerManager { get; set; } = null!;

    /// <summary>
    /// Defaults to an empty list, so the Select calls below do not get null unless a caller passes
    /// null explicitly; with no contacts the command receives an empty id list and CanExecute alone
    /// decides whether Add is enabled.
    /// </summary>
    [Parameter]
    public List<ContactDM> Contacts { get; set; } = new List<ContactDM>();

    /// <summary>
    /// Starts true, so history is included unless the user unticks the box; only the checkbox's
    /// ValueChanged callback changes it.
    /// </summary>
    bool _includeChatHistory = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", BuildId(""));
        builder.AddAttribute(2, "class", "d-flex justify-center gap-2 pb-4 pt-2 align-center");
        builder.OpenComponent<MudStack>(3);
        builder.AddComponentParameter(4, "Justify", (Justify?)Justify.Center);
        builder.AddComponentParameter(5, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(6, "Row", true);
        builder.AddComponentParameter(7, "Spacing", 4);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudCheckBox<bool>>(9);
            stackBuilder.AddComponentParameter(10, "Dense", true);
            stackBuilder.AddComponentParameter(11, "Label", Strings.IncludeChatHistory);
            stackBuilder.AddComponentParameter(12, "Style", "width: 124px");
            stackBuilder.AddComponentParameter(13, "Value", _includeChatHistory);
            // The callback is created with this as receiver, so after the field is set Blazor
            // re-renders this component and the button's Disabled value is computed again from the
            // new checkbox state.
            stackBuilder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _includeChatHistory = value));
            stackBuilder.CloseComponent();
            stackBuilder.AddMarkupContent(15, "\r\n        ");
            stackBuilder.OpenComponent<MudButton>(16);
            stackBuilder.AddComponentParameter(17, "Class", "pa-3");
            stackBuilder.AddComponentParameter(18, "Color", Color.Primary);
            stackBuilder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddParticipantToChat));
            // Evaluated on every render, so the enabled state follows the current Contacts and
            // checkbox value rather than the values from the first render.
            stackBuilder.AddComponentParameter(20, "Disabled", !CanAddParticipantToChat());
            stackBuilder.AddComponentParameter(21, "Size", Size.Small);
            stackBuilder.AddComponentParameter(22, "Style", "width: 164px; height: 30px");
            stackBuilder.AddComponentParameter(23, "Variant", Variant.Filled);
            stackBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenComponent<MudText>(25);
                buttonBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(27, Strings.Add);
                }));
                buttonBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("contacts", "addContactsActionBar");

        SetBindingContext(_addParticipantToChatViewModel);

        base.StartProcessingBreakpointChanges();
    }

    public void Dispose()
    {
        // Removing the handler before base disposal stops the view model from calling into a
        // disposed component; if OnAfterRender never ran, removing a handler that was never added
        // does nothing.
        _addParticipantToChatViewModel.CommandCompletedEvent -= HandleCommandCompletedEvent;

        base.Dispose();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // Subscribing only on the first render attaches the handler once; later renders would
            // otherwise add it again and the drawer logic would run once per extra subscription.
            _addParticipantToChatViewModel.CommandCompletedEvent += HandleCommandCompletedEvent;
        }
    }

    public void HandleCommandCompletedEvent(object? sender, ContactActionEventArgs e)
    {
        // The drawer is closed for every completed command, whatever its action; only
        // AddParticipantsToChat goes on to show the chat.
        _drawerManager.CloseAddContactsToChatDrawer();

        if (e.Action == ContactSelectorAction.AddParticipantsToChat)
        {
            if (LayoutViewModel.IsMobile)
            {
                // On mobile the resulting thread opens in the chat drawer, identified by
                // e.ChatThreadId, instead of through page navigation.
                _drawerManager.OpenChatDrawer(e.ChatThreadId);
            }
            else
            {
                //Only navigate if we are not already on that page 
                if (!_navigationManager.IsOnBasePage("/chat"))
                {
                    _navigationManager.NavigateTo("/chat");
                }
            }

        }
    }

    private bool CanAddParticipantToChat()
    {
        // Built the same way as in AddParticipantToChat, so CanExecute judges exactly the
        // parameters that Execute would receive.
        var acsIds = Contacts.Select(contact => contact.AcsId).ToList();
        return _addParticipantToChatViewModel.AddParticipantToChatCommand.CanExecute(new AddParticipantToChatParameters(acsIds, _includeChatHistory));
    }

    private void AddParticipantToChat()
    {
        var acsIds = Contacts.Select(contact => contact.AcsId).ToList();
        _addParticipantToChatViewModel.AddParticipantToChatCommand.Execute(new AddParticipantToChatParameters(acsIds, _includeChatHistory));
    }
}
