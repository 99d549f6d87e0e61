/*
 * Renders a contact as an outlined MudBlazor chip that holds an avatar, the contact's name and,
 * unless ShowCloseButton is false, a small close button. The name is DisplayName when that is
 * non-empty and ContactDm.Name otherwise. Clicking the close button hands the chip's contact to
 * the parent's OnClose callback. BuildRenderTree builds the markup by hand and supplies the chip's
 * inner content as a nested render fragment.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Contacts;

public class ContactChip : NowComponent
{
    /// <summary>
    /// A null or empty DisplayName falls back to the contact's own Name, so a parent that passes no
    /// DisplayName shows ContactDm.Name.
    /// </summary>
    private string ContactName => string.IsNullOrEmpty(DisplayName) ? ContactDm.Name : DisplayName;

    [Parameter, EditorRequired]
    public ContactDM ContactDm { get; set; } = new ContactDM();

    [Parameter]
    public bool ShowCloseButton { get; set; } = true;

    [Parameter]
    public string Style { get; set; } = string.Empty;

    [Parameter]
    public Func<ContactDM, bool, Task>? OnClose { get; set; }

    [Parameter]
    public string DisplayName { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        InitializeTracking("contacts", "chip");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddAttribute(1, "Variant", (Variant?)Variant.Outlined);
        builder.AddAttribute(2, "Class", "mx-0 my-1");
        builder.AddAttribute(3, "Style", Style);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderChipContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers here must stay constant per call site, because Blazor diffs by them; when
    /// ShowCloseButton flips between renders, only the button frames are added or dropped.
    /// </summary>
    private void RenderChipContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NOWAvatar>(5);
        builder.AddAttribute(6, "Contact", ContactDm);
        builder.AddAttribute(7, "Size", Size.Small);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(9);
        builder.AddAttribute(10, "Typo", Typo.body2);
        builder.AddAttribute(11, "Class", "pa-2 text-truncate");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, ContactName)));
        builder.CloseComponent();

        if (ShowCloseButton)
        {
            builder.OpenComponent<MudIconButton>(14);
            builder.AddAttribute(15, "Icon", Icons.Material.Filled.Close);
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseBtnClickedAsync));
            builder.AddAttribute(17, "Size", Size.Small);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// A chip with no OnClose set ignores the click. Otherwise the parent receives this chip's
    /// ContactDm, and the second argument is always false.
    /// </summary>
    private async Task OnCloseBtnClickedAsync()
    {
        if (OnClose != null)
            await OnClose(ContactDm, false);
    }
}
