/*
 * Lets the user pick contacts by clicking them in a ContactsList or by closing their chips in the
 * ContactsSearch bar, and keeps the picks in a dictionary keyed by ExternalId. Both click paths go
 * through ToggleContactSelected, which adds or removes the contact and then reports the full
 * selection to OnSelectedContactsChanged as a new list. Each render passes a fresh snapshot of the
 * selection to the search bar as chips and marks selected rows with an extra CSS class. Text typed
 * in the search bar is written to the view model's SearchTerm, and the search command runs once
 * the debounce interval elapses.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Contacts
{
    /// <summary>
    /// Select contacts from all contacts or contacts within a group.
    /// </summary>
    public class ContactsSelector : NowComponent
    {
        //Parameters
        [Parameter] public Func<ContactDM, bool> ContactsFilter { get; set; }
        [Parameter, EditorRequired] public RenderFragment<ContactDM> ItemTemplate { get; set; }
        [Parameter] public List<ContactDM> InitialSelectedContacts { get; set; }
        [Parameter] public EventCallback<List<ContactDM>> OnSelectedContactsChanged { get; set; }

        //Injected
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IContactsViewModel _contactsViewModel { get; set; }

        //Vars
        readonly Dictionary<string, ContactDM> _selectedContacts = new Dictionary<string, ContactDM>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "d-flex flex-column");
            builder.AddComponentParameter(2, "Height", "100%");
            builder.AddComponentParameter(3, "Outlined", false);
            builder.AddComponentParameter(4, "Elevation", 0);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<ContactsSearch>(6);
                childBuilder.AddComponentParameter(7, "SearchBarContactChips", GetSelectedContacts());
                childBuilder.AddComponentParameter(8, "SearchBarContactChipOnClose", EventCallback.Factory.Create<ContactDM>(this, new Func<ContactDM, Task>(OnSearchBarContactChipClosed)));
                childBuilder.AddComponentParameter(9, "HandleSearchTextChanged", EventCallback.Factory.Create<string>(this, new Action<string>(HandleSearchTextChanged)));
                childBuilder.AddComponentParameter(10, "HandleSearchTextDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, new Action<string>(HandleSearchTextDebounceIntervalElapsed)));
                childBuilder.CloseComponent();

                childBuilder.OpenComponent<ContactsGroupsSelected>(12);
                childBuilder.CloseComponent();

                childBuilder.OpenComponent<ContactsList>(14);
                childBuilder.AddComponentParameter(15, "ContactsFilter", ContactsFilter);
                childBuilder.AddAttribute(16, "ItemTemplate", (RenderFragment<ContactDM>)(contact => itemBuilder =>
                {
                    itemBuilder.OpenElement(17, "div");
                    // Each row's click handler captures its own contact, so clicking a row toggles
                    // exactly that contact.
                    itemBuilder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OnContactClicked(contact))));
                    itemBuilder.AddAttribute(19, "class", GetContactContainerClass(contact));
                    itemBuilder.AddContent(20, ItemTemplate(contact));
                    itemBuilder.CloseElement();
                }));
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("contacts", "selector");
            // Loading here does not invoke OnSelectedContactsChanged, because the parent already
            // holds this set. Reset with a list is the path that both loads and notifies.
            if (InitialSelectedContacts != null && InitialSelectedContacts.Any())
            {
                LoadInitialSelectedContacts(InitialSelectedContacts);
            }
        }

        /// <summary>
        /// Reset the selector and remove any previously selected contacts
        /// </summary>
        public async Task Reset()
        {
            _selectedContacts.Clear();
            await InvokeOnSelectedContactsChanged();
            InvokeStateHasChanged();
        }

        /// <summary>
        /// Reset the selector and remove any previously selected contacts, and set new selected contacts
        /// </summary>
        public async Task Reset(List<ContactDM> initialSelectedContacts)
        {
            // Clearing first means the given list replaces the old selection rather than merging
            // with it. The callback then receives only the new set.
            _selectedContacts.Clear();
            LoadInitialSelectedContacts(initialSelectedContacts);
            await InvokeOnSelectedContactsChanged();
            InvokeStateHasChanged();
        }

        private List<ContactDM> GetSelectedContacts()
        {
            return _selectedContacts.Values.ToList();
        }

        async Task OnContactClicked(ContactDM contact)
        {
            await ToggleContactSelected(contact);
        }

        async Task OnSearchBarContactChipClosed(ContactDM contact)
        {
            await ToggleContactSelected(contact);
        }

        async Task InvokeOnSelectedContactsChanged()
        {
            await OnSelectedContactsChanged.InvokeAsync(_selectedContacts.Values.ToList());
        }

        async Task ToggleContactSelected(ContactDM contact)
        {
            try
            {
                // Remove returns false when the key is absent, so one call deselects a selected
                // contact and otherwise selects it. Toggling the same contact twice leaves the
                // selection unchanged.
                if (!_selectedContacts.Remove(contact.ExternalId))
                {
                    _selectedContacts.Add(contact.ExternalId, contact);
                }

                await InvokeOnSelectedContactsChanged();

            }
            catch (ArgumentException e)
            {
                // A null ExternalId makes Remove throw ArgumentNullException, which derives from
                // ArgumentException and lands here. The selection is then unchanged and the parent
                // is not notified.
                Console.WriteLine(e.Message);
            }
        }

        void LoadInitialSelectedContacts(List<ContactDM> contacts)
        {
            try
            {
                foreach (ContactDM contact in contacts)
                {
                    // TryAdd keeps the first contact for a repeated ExternalId. A null ExternalId
                    // throws and ends the loop: contacts before it stay selected, and those after
                    // it are skipped.
                    _selectedContacts.TryAdd(contact.ExternalId, contact);
                }
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        string GetContactContainerClass(ContactDM contact)
        {
            var isSelected = false;
            try
            {
                isSelected = _selectedContacts.ContainsKey(contact.ExternalId);
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine(e.Message);
            }
            // Yields "contact-container contact-container-selected" for a selected contact and
            // "contact-container " with a trailing space otherwise. A null ExternalId is logged
            // and treated as unselected.
            return $"contact-container {(isSelected ? "contact-container-selected" : "")}";
        }

        void HandleSearchTextChanged(string text)
        {
            _contactsViewModel.SearchTerm = text;
        }

        void HandleSearchTextDebounceIntervalElapsed(string debouncedText)
        {
            // The debounced text is not passed on; the command relies on the SearchTerm already
            // set by HandleSearchTextChanged.
            _contactsViewModel.SearchCommand.Execute(null);
        }
    }
}
