/*
 * Shows either a compact search icon or the full SearchInput, depending on Collapsed. In the
 * collapsed form, a click goes to the search page and raises OnOpen. In the expanded form,
 * ForHomeScreen and OnOpen are passed straight through to SearchInput, which handles them.
 * OnInitialized gives the base class its tracking root and component names.
 */
using Selrodex.UnifiedClient.SharedUI;
using Selrodex.UnifiedClient.SharedUI.Base;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Search;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AskIda;

public class AskIdaInput : NowComponent
{
    [Inject] NavigationManager navigationManager { get; set; } = default!;
    [Parameter] public EventCallback OnOpen { get; set; }
    [Parameter] public bool ForHomeScreen { get; set; }
    [Parameter] public bool Collapsed { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each branch has its own range of sequence numbers (0–8 and 9–11), so the renderer can
        // tell the two layouts apart when Collapsed changes.
        if (Collapsed)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "searchIcon");
            builder.AddAttribute(2, "b-pyz9hav2oz");
            builder.OpenComponent<MudIconButton>(3);
            builder.AddComponentParameter(4, "Size", Size.Medium);
            builder.AddComponentParameter(5, "Icon", Icons.Material.Filled.Search);
            builder.AddComponentParameter(6, "Style", "color:white");
            builder.AddComponentParameter(7, "Class", "px-2 py-1");
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToSearch));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<SearchInput>(9);
            builder.AddComponentParameter(10, "ForHomeScreen", ForHomeScreen);
            builder.AddComponentParameter(11, "OnOpen", OnOpen);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Navigation starts first, then OnOpen is raised. The returned task is not awaited, so the
    /// method returns without waiting for the parent's handler.
    /// </summary>
    private void GoToSearch()
    {
        navigationManager.NavigateTo("/ida/search/");
        OnOpen.InvokeAsync();
    }

    protected override void OnInitialized()
    {
        // Sets Root to the prefixed "askIda" and Components to ["input"] for later BuildId calls.
        InitializeTracking("askIda", "input");
    }
}
