/*
 * Builds the outlined search bar used by the contact selector. Selected contacts appear as
 * removable chips above a text field, and a group selector opens from the field's adornment. The
 * component keeps no selection of its own: chip closes and text changes are forwarded to callbacks
 * supplied by its parent. The current term and the group count are read from the injected contacts
 * view model. The group selector instance is obtained by reference capture during rendering and
 * then serves as the target of the adornment click.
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
    public class ContactsSearch : NowComponent, IDisposable
    {
        //Parameters
        [Parameter] public List<ContactDM> SearchBarContactChips { get; set; }
        [Parameter] public EventCallback<ContactDM> SearchBarContactChipOnClose { get; set; }
        [Parameter] public EventCallback<string> HandleSearchTextChanged { get; set; }
        [Parameter] public EventCallback<string> HandleSearchTextDebounceIntervalElapsed { get; set; }

        //Injected
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IContactsViewModel contactsViewModel { get; set; }

        /// <summary>
        /// Evaluated on each render: with zero contact groups the field has no adornment, so there
        /// is nothing to click to open the group selector. One or more groups shows the adornment
        /// at the end.
        /// </summary>
        private Adornment _adornmentType => contactsViewModel.ContactGroups.Count > 0 ? Adornment.End : Adornment.None;
        /// <summary>
        /// Holds a new instance until rendering replaces it through the reference capture below.
        /// The adornment click calls OpenGroupsSelectorAsync on whatever instance this field holds
        /// when the text field's parameters are built.
        /// </summary>
        private ContactsGroupSelector _groupsSelector = new ContactsGroupSelector();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudField>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "InnerPadding", false);
            builder.AddComponentParameter(3, "Class", "ma-0 pa-2 px-4 flex-initial");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder =>
            {
                // A null or empty chip list emits no container, so the field then holds only the
                // text box and the group selector.
                if (SearchBarContactChips != null && SearchBarContactChips.Any())
                {
                    childBuilder.OpenElement(5, "div");
                    childBuilder.AddAttribute(6, "class", "search-bar-chips-container");
                    foreach (ContactDM chipContact in SearchBarContactChips)
                    {
                        childBuilder.OpenComponent<ContactChip>(7);
                        childBuilder.AddComponentParameter(8, "ContactDm", chipContact);
                        childBuilder.AddComponentParameter(9, "OnClose", new Func<ContactDM, bool, Task>(ContactChipOnClose));
                        // Keying by the contact object lets Blazor match each chip to its contact
                        // across renders. Removing one chip then discards that chip's component
                        // instead of shifting the others' state.
                        childBuilder.SetKey(chipContact);
                        childBuilder.CloseComponent();
                    }
                    childBuilder.CloseElement();
                }

                childBuilder.OpenComponent<MudTextField<string>>(10);
                childBuilder.AddComponentParameter(11, "id", BuildId("contactSearchTerm"));
                // The value is read from the view model rather than held locally, so the box shows
                // whatever SearchTerm the view model currently has.
                childBuilder.AddComponentParameter(12, "Value", contactsViewModel.SearchTerm);
                childBuilder.AddComponentParameter(13, "TextChanged", HandleSearchTextChanged);
                childBuilder.AddComponentParameter(14, "Clearable", true);
                // MudBlazor reads this as milliseconds: OnDebounceIntervalElapsed fires once
                // typing has paused for 500 ms.
                childBuilder.AddComponentParameter(15, "DebounceInterval", 500d);
                childBuilder.AddComponentParameter(16, "OnDebounceIntervalElapsed", HandleSearchTextDebounceIntervalElapsed);
                childBuilder.AddComponentParameter(17, "Underline", false);
                childBuilder.AddComponentParameter(18, "Margin", Margin.Dense);
                childBuilder.AddComponentParameter(19, "Placeholder", Strings.Search);
                childBuilder.AddComponentParameter(20, "Style", "margin-top:0px");
                childBuilder.AddComponentParameter(21, "Variant", Variant.Text);
                childBuilder.AddComponentParameter(22, "Adornment", _adornmentType);
                childBuilder.AddComponentParameter(23, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>");
                childBuilder.AddComponentParameter(24, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(_groupsSelector.OpenGroupsSelectorAsync)));
                childBuilder.CloseComponent();

                childBuilder.OpenComponent<ContactsGroupSelector>(26);
                childBuilder.AddComponentReferenceCapture(27, value => _groupsSelector = (ContactsGroupSelector)value);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("contacts", "search");
            // Notes: Only ViewModel bindings (IntersectionObserver, for example), not MudBlazor bindings like TextChanged or ValueChanged
            SetBindingContext(contactsViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        async Task ContactChipOnClose(ContactDM contact, bool a)
        {
            await SearchBarContactChipOnClose.InvokeAsync(contact);
        }



    }
}
