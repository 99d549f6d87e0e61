/*
 * Renders a list of setting changes, one entry per change, with a bold heading line and a value
 * line beneath it. `Prefix` is shared by every entry. When `Changes` is empty the component emits
 * no markup at all. On initialization it calls `InitializeTracking` with fixed identifiers, so
 * every instance passes the same values.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Shared;


namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Group;

public class GroupChanges : NowComponent
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) {
        // Because an empty list renders nothing, a parent can place several of these side by side
        // and only the non-empty ones take up space.
        if (Changes.Count > 0)
        {
            builder.OpenComponent<Shared.Collection<Selrodex.UnifiedClient.ViewModels.SettingChange>>(0);
            builder.AddComponentParameter(1, "Items", Changes);
            builder.AddComponentParameter(2, "Spacing", 3);
            // The Collection invokes this template once for each item in `Items`. The inner
            // `builder` parameter shadows the outer one, so every call below writes into the
            // item's own fragment rather than the component's root.
            builder.AddAttribute(3, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<Selrodex.UnifiedClient.ViewModels.SettingChange>)((Selrodex.UnifiedClient.ViewModels.SettingChange groupChanges) => (builder) => {
                builder.OpenComponent<global::MudBlazor.MudStack>(4);
                builder.AddComponentParameter(5, "Spacing", (int)(1));
                builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
                    builder.OpenComponent<global::MudBlazor.MudText>(7);
                    builder.AddComponentParameter(8, "Typo", global::MudBlazor.Typo.body1);
                    builder.AddComponentParameter(9, "Style", "font-weight: 500");
                    builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
// The heading is Prefix, a colon and the descriptor. For example, Prefix "Permissions" with
// Descriptor "Admin" gives "Permissions: Admin". An unset Prefix still yields a leading ": ".
builder.AddContent(11, Prefix + ": " + groupChanges.Descriptor);
}
                    ));
                    builder.CloseComponent();
builder.AddMarkupContent(12, "\r\n                ");
                    builder.OpenComponent<global::MudBlazor.MudText>(13);
                    builder.AddComponentParameter(14, "Typo", global::MudBlazor.Typo.body1);
                    builder.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
// The second line shows the change's display value with normal weight, under its heading.
builder.AddContent(16, groupChanges.DisplayValue);
}
                    ));
                    builder.CloseComponent();
                }
                ));
                builder.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }
    }
    
    protected override void OnInitialized()
    {
        InitializeTracking("group", new[] { "changes" });
    }

    /// <summary>
    /// The default empty list means nothing is rendered when the parameter is left unset.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public List<SettingChange> Changes { get; set; } = new();

    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public string Prefix { get; set; } = string.Empty;
}
