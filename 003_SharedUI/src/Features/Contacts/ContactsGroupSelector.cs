/*
 * Renders a hidden multi-select bound to contactsViewModel.FilteredGroupIds, with one item per
 * entry in ContactGroups, keyed by the group's ExternalId and labelled with its Name. A selection
 * change writes the new ids back to the view model and then awaits UpdateFilteredGroupsAsync.
 * Because the select is invisible, other code opens it through OpenGroupsSelectorAsync, which uses
 * the component reference captured during rendering.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Contacts
{
    public class ContactsGroupSelector : NowComponent, IDisposable
    {
        /// <summary>
        /// Starts as a plain instance so the field is never null. The reference capture replaces it
        /// with the rendered select, and OpenGroupsSelectorAsync acts on whichever instance the
        /// field holds.
        /// </summary>
        private MudSelect<string> _groupsSelector = new();

        [Inject]
        private IContactsViewModel contactsViewModel { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudSelect<string>>(0);
            __builder.AddComponentParameter(1, "MultiSelection", (object)(true));
            __builder.AddComponentParameter(2, "FullWidth", (object)(true));
            // visibility: hidden plus position: absolute keeps the select invisible and out of the
            // layout flow, so only its menu appears when opened from code.
            __builder.AddComponentParameter(3, "Style", (object)"visibility: hidden; position: absolute; margin-top: 2px!important");
            __builder.AddComponentParameter(4, "SelectedValues", (object)(contactsViewModel.FilteredGroupIds));
            __builder.AddComponentParameter(5, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>((object)this, async (IEnumerable<string> __value) =>
            {
                // The ids are stored before UpdateFilteredGroupsAsync is awaited, so the update
                // reads the new selection.
                contactsViewModel.FilteredGroupIds = __value;
                await contactsViewModel.UpdateFilteredGroupsAsync();
            }
            ));
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) => {
                                    foreach (ContactGroupDM group in contactsViewModel.ContactGroups)
                                    {
                                        __builder2.OpenComponent<MudSelectItem<string>>(7);
                                        // The item value is the group's ExternalId, so
                                        // FilteredGroupIds holds ExternalIds, while the user sees
                                        // group.Name.
                                        __builder2.AddComponentParameter(8, "Value", (object)group.ExternalId);
                                        __builder2.AddComponentParameter(9, "ChildContent", (RenderFragment)((__builder3) => {
                                            __builder3.AddContent(10, group.Name);
                                        }
                                        ));
                                        __builder2.CloseComponent();
                                    }
                                }
                                ));
            __builder.AddComponentReferenceCapture(11, (__value) => {
                _groupsSelector = (MudBlazor.MudSelect<string>)__value;
            }
            );
            __builder.CloseComponent();
        }
        /// <summary>
        /// Called when the component is initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("contacts", new[] { "groupSelector" });

            SetBindingContext(contactsViewModel);
        }

        /// <summary>
        /// Disposes the component and releases any resources used.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Opens the groups selector menu.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task OpenGroupsSelectorAsync()
        {
            // OpenMenu is called on the captured select, which shows its item list even though the
            // select itself stays hidden.
            await _groupsSelector.OpenMenu();
        }
    }
}
