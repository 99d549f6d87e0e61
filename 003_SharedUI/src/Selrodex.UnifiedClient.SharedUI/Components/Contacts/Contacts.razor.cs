/*
 * Renders the contacts panel: a borderless container whose height fills the viewport below the
 * container's measured top edge. It shows a contact selector while the contacts drawer is open,
 * and an action bar once any contacts are selected. Selections flow up from the selector through a
 * callback into _selectedContacts, which the next render hands to the action bar. After every
 * render the container's top offset is re-measured through JS interop. On the first render the
 * component subscribes to drawer open/close changes, and Dispose removes that subscription.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.AspNetCore.Authorization;
using Selrodex.UnifiedClient.SharedUI.Components.Call;
using System.Linq;
using Selrodex.UnifiedClient.Utility;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using System;
using System.Threading.Tasks;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Contacts
{
    public class Contacts : NowComponent, IDisposable
    {
        /// <summary>
        /// Pixel distance from the page top to the container, refreshed after each render; it
        /// starts at 0, so the first render subtracts nothing.
        /// </summary>
        private int _containerTop = 0;
        public Contacts()
        {
        }

        [Parameter]
        public bool IsAddingCallParticipant { get; set; }

        /// <summary>
        /// If ViewportHeightStr were "100vh" and _containerTop were 64, this yields "calc(100vh -
        /// 64px)".
        /// </summary>
        private string _containerHeight =>
            $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)";


        [Inject] private IJSRuntime JS { get; set; }
        [Inject] IDrawerManager drawerManager { get; set; }


        [Inject] private IContactsViewModel contactsViewModel { get; set; }

        // SelectedContacts
        private List<ContactDM> _selectedContacts = new();

        /// <summary>
        /// Captured at sequence 17 and stays null until the selector has rendered at least once,
        /// hence the null check before Reset.
        /// </summary>
        private ContactsSelector? _contactsSelector;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "id", "contacts-container");
            builder.AddComponentParameter(2, "Class", "d-flex flex-column");
            builder.AddComponentParameter(3, "Height", _containerHeight);
            builder.AddComponentParameter(4, "Outlined", false);
            builder.AddComponentParameter(5, "Elevation", 0);
            // Casting the method group to RenderFragment lets the container's inner markup be
            // built in a separate method.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildContainerContent);
            builder.CloseComponent();
        }

        private void BuildContainerContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex-grow-1");
            builder.AddAttribute(9, "style", "min-height: 0;");
            // The selector exists in the tree only while the drawer is open, so closing the drawer
            // removes it on the next render.
            if (drawerManager.ContactsDrawerOpen)
            {
                builder.OpenComponent<ContactsSelector>(10);
                builder.AddComponentParameter(11, "OnSelectedContactsChanged",
                    EventCallback.Factory.Create<List<ContactDM>>(this, ContactsSelectorOnSelectedContactsChanged));
                builder.AddAttribute(12, "ItemTemplate", (RenderFragment<ContactDM>)(contact => itemBuilder =>
                {
                    itemBuilder.OpenComponent<ContactListItem>(13);
                    itemBuilder.AddComponentParameter(14, "Contact", contact);
                    itemBuilder.AddComponentParameter(15, "ShowFavouriteButton", true);
                    itemBuilder.AddComponentParameter(16, "OnFavouriteClickCallback",
                        EventCallback.Factory.Create<ContactDM>(this, ContactOnFavouriteCallback));
                    itemBuilder.CloseComponent();
                }));
                builder.AddComponentReferenceCapture(17, value => _contactsSelector = (ContactsSelector)value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // The action bar appears only for a non-empty selection; when adding a call
            // participant its chat action is hidden.
            if (_selectedContacts.Any())
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "px-4");
                builder.OpenComponent<ContactsActionBar>(20);
                builder.AddComponentParameter(21, "Contacts", _selectedContacts);
                builder.AddComponentParameter(22, "HideChatAction", IsAddingCallParticipant);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("contacts");
            SetBindingContext(contactsViewModel);
      
            base.StartProcessingViewportSizeChanges();
        }

        public void Dispose()
        {
            // Mirrors the subscription made on the first render so the drawer manager no longer
            // calls into this disposed component.
            drawerManager.OnContactsDrawerOpenChanged -= HandleContactsDrawerOpenChanged;
            base.Dispose();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after every render, not just the first; the new offset is used by the height
            // only when something triggers a later render.
            _containerTop = await JS.InvokeAsync<int>("GetTopOfElementById", new []{ "contacts-container" });

            if (firstRender)
            {
                // Subscribing only on the first render keeps the handler from being attached once
                // per render.
                drawerManager.OnContactsDrawerOpenChanged += HandleContactsDrawerOpenChanged;
            }
        }

        private async void HandleContactsDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
        {
            if (!drawerEventArgs.isOpen)
            {
                // drawer is closing, lets reset contact selector
                if (_contactsSelector != null)
                {
                    // The handler is async void, so any exception from Reset is caught and written
                    // to the console here instead of escaping.
                    try
                    {
                        await _contactsSelector.Reset();
                    }
                    catch (Exception e) { Console.WriteLine(e.Message); }
                }
            }
            // Re-renders on both opening and closing so the selector is added to or removed from
            // the tree.
            InvokeStateHasChanged();
        }

        private async Task ContactOnFavouriteCallback(ContactDM contact)
        {
            await contactsViewModel.ToggleFavouriteCommand.ExecuteAsync(contact);
        }

        private void ContactsSelectorOnSelectedContactsChanged(List<ContactDM> selectedContacts)
        {
            // The list reference is replaced rather than copied; because the EventCallback was
            // created with this component as receiver, Blazor re-renders it afterwards and the
            // action bar updates.
            _selectedContacts = selectedContacts;
        }


    }
}
