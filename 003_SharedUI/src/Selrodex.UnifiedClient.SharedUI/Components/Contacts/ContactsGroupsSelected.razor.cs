/*
 * Shows the contact groups currently applied as a filter as closable chips inside a small
 * scrolling container, and drops a group from that filter when its chip is closed. On
 * initialization the component registers tracking and binds to the injected contacts view model.
 * Rendering reads FilteredGroups, while closing a chip reassigns FilteredGroupIds.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using MudBlazor;
using System.Linq;

namespace Selrodex.UnifiedClient.SharedUI.Components.Contacts;

public class ContactsGroupsSelected : NowComponent, IDisposable
{
    [Inject]
    IContactsViewModel contactsViewModel { get; set; } = null!;

    MudSelect<string> _groupsSelector = new MudSelect<string>();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // With no filtered groups, only the empty outer div is rendered.
        if (contactsViewModel.FilteredGroups.Count > 0)
        {
            __builder.OpenComponent<MudContainer>(1);
            __builder.AddComponentParameter(2, "Class", "px-3");
            // The 80px height cap makes a long list of chips scroll vertically instead of growing
            // the component.
            __builder.AddComponentParameter(3, "Style", "overflow-y: scroll; overflow-x:hidden; max-height:80px");
            // Each chip in the loop reuses sequence numbers 5–16, and no key is set, so Blazor
            // matches chips across renders by position.
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 =>
            {
                foreach (var group in contactsViewModel.FilteredGroups)
                {
                    __builder2.OpenComponent<MudChip<string>>(5);
                    __builder2.AddComponentParameter(6, "Class", "mx-0 mx-1 text-truncate");
                    __builder2.AddComponentParameter(7, "Variant", (Variant?)Variant.Filled);
                    __builder2.AddComponentParameter(8, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, HandleChipClosed));
                    __builder2.AddComponentParameter(9, "CloseIcon", @"<path d=""M0 0h24v24H0z"" fill=""none""/><path d=""M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z""/>");
                    // The chip carries the group's ExternalId as its value, which HandleChipClosed
                    // reads back to know which id to remove.
                    __builder2.AddComponentParameter(10, "Value", group.ExternalId);
                    __builder2.AddAttribute(11, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<MudText>(12);
                        __builder3.AddComponentParameter(13, "Typo", Typo.body2);
                        __builder3.AddComponentParameter(14, "Class", "pa-2 text-truncate");
                        __builder3.AddAttribute(15, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.AddContent(16, group.Name);
                        }));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                }
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        InitializeTracking(root: "contacts", "groupsSelected");
        SetBindingContext(contactsViewModel);
    }

    public new void Dispose() => base.Dispose();

    /// <summary>
    /// Remove item from selected when chip is closed
    /// </summary>
    public void HandleChipClosed(MudChip<string> chip)
    {
        var groupId = chip.Value;
        // A chip without a value leaves the filter unchanged.
        if (groupId != null)
        {
            // Assigns a new sequence without the closed id rather than changing the old one, and
            // removes every copy of that id; for example, ids a, b, c with chip b closed give a,
            // c.
            contactsViewModel.FilteredGroupIds = contactsViewModel.FilteredGroupIds.Where(id => id != groupId);
        }
    }
}
