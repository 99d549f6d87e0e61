/*
 * Shows a panel for picking contacts to add to a chat. While the add-contacts drawer is open it
 * hosts a ContactsSelector limited to contacts not yet in the thread, and it passes the current
 * selection to an AddContactsToChatActionBar beneath it. After each render, the panel's top offset
 * is read through JS interop so that its height fills the rest of the viewport. It subscribes to
 * the drawer's open-changed event after the first render, resets the selector when the drawer
 * closes, and unsubscribes on disposal.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.SharedUI.Components.Contacts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Chat;

public class AddContactsToChat : NowComponent, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private IDrawerManager drawerManager { get; set; }
    [Inject] private IAddParticipantToChatViewModel addParticipantToChatViewModel { get; set; }

    private List<ContactDM> _selectedContacts = new List<ContactDM>();
    private int _containerTop = 0;
    /// <summary>
    /// Height is the viewport height minus the measured top offset; for example, a top of 64 gives
    /// calc(&lt;viewport height&gt; - 64px).
    /// </summary>
    private string _containerHeight => $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";
    
    private ContactsSelector _contactsSelector;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "id", "add-contacts-to-chat-container");
        builder.AddComponentParameter(2, "Class", "d-flex flex-column");
        builder.AddComponentParameter(3, "Height", _containerHeight);
        builder.AddComponentParameter(4, "Outlined", false);
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            paperBuilder.OpenElement(7, "div");
            paperBuilder.AddAttribute(8, "class", "flex-grow-1");
            paperBuilder.AddAttribute(9, "style", "min-height: 0;");
            // Because the selector sits inside this condition, closing the drawer drops it from
            // the tree and reopening builds a new instance, which the reference capture below then
            // stores.
            if (drawerManager.AddContactsToChatDrawerOpen)
            {
                paperBuilder.OpenComponent<ContactsSelector>(10);
                paperBuilder.AddComponentParameter(11, "OnSelectedContactsChanged",
                    EventCallback.Factory.Create<List<ContactDM>>(this, new Action<List<ContactDM>>(ContactsSelectorOnSelectedContactsChanged)));
                paperBuilder.AddComponentParameter(12, "ContactsFilter", new Func<ContactDM, bool>(AddContactsToChatContactsFilter));
                paperBuilder.AddAttribute(13, "ItemTemplate", (RenderFragment<ContactDM>)(contact => itemBuilder =>
                {
                    itemBuilder.OpenComponent<ContactListItem>(14);
                    itemBuilder.AddComponentParameter(15, "Contact", contact);
                    itemBuilder.CloseComponent();
                }));
                paperBuilder.AddComponentReferenceCapture(16, value => _contactsSelector = (ContactsSelector)value);
                paperBuilder.CloseComponent();
            }
            paperBuilder.CloseElement();
            paperBuilder.OpenElement(18, "div");
            paperBuilder.AddAttribute(19, "class", "px-4");
            paperBuilder.OpenComponent<AddContactsToChatActionBar>(20);
            paperBuilder.AddComponentParameter(21, "Contacts", _selectedContacts);
            paperBuilder.CloseComponent();
            paperBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Initialize tracking with chat prefix for chat-related components
        InitializeTracking("chat", "addContacts");
        
        // Set the viewmodel as the binding context
        SetBindingContext(addParticipantToChatViewModel);
        
        StartProcessingViewportSizeChanges();
    }

    public void Dispose()
    {
        // Removing a delegate that was never added has no effect, so this does not throw if
        // disposal comes before the first render.
        drawerManager.OnAddContactsToChatDrawerOpenChanged -= HandleAddContactsToChatDrawerOpenChanged;
        base.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render, not only the first; the new offset is stored but only
        // shows up in _containerHeight on the next render.
        int t = await JS.InvokeAsync<int>("GetTopOfElementById", "add-contacts-to-chat-container");
        _containerTop = t;

        if (firstRender)
        {
            // Subscribing here rather than in OnInitialized means drawer events raised before the
            // first render are not seen.
            drawerManager.OnAddContactsToChatDrawerOpenChanged += HandleAddContactsToChatDrawerOpenChanged;
        }
    }

    private async void HandleAddContactsToChatDrawerOpenChanged(object sender, DrawerEventArgs drawerEventArgs)
    {
        // On close, the still-referenced selector is reset before the re-render below removes it;
        // a failed reset is only written to the console, so the refresh still happens.
        if (!drawerEventArgs.isOpen && _contactsSelector != null)
        {
            try
            {
                await _contactsSelector.Reset();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        InvokeStateHasChanged();
    }

    private void ContactsSelectorOnSelectedContactsChanged(List<ContactDM> selectedContacts)
    {
        // Keeps the list the selector sends as it is; the action bar receives it as Contacts on
        // the next render.
        _selectedContacts = selectedContacts;
    }
    private bool AddContactsToChatContactsFilter(ContactDM contact)
    {
        // Only contacts whose AcsId is non-blank and not already among the thread's participant
        // IDs are offered; for example, a contact with AcsId x is hidden if
        // ChatThreadParticipantIds holds x.
        return (!string.IsNullOrWhiteSpace(contact.AcsId)
                    && !addParticipantToChatViewModel.ChatThreadParticipantIds.Any(participantId => participantId == contact.AcsId));
    }
}
