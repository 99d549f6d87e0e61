/*
 * Renders a group's settings summary inside a stack that breaks long words. If the group has
 * group-level changes, it shows seven `GroupChanges` sections, each pairing one change list from
 * `Group.GroupSettings` with a localized label. Otherwise it shows a spacer and a subtitle saying
 * organization settings apply. In both cases it then adds a contacts section, shown only to users
 * who satisfy the "GroupContacts" authorization policy. All content comes from the single `Group`
 * parameter.
 */
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.Resources;

using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;


namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration.Settings.Components.Group;

public class GroupChangesTreeItem : NowComponent
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) {
        builder.OpenComponent<MudStack>(0);
        // Word breaking lets long descriptors, values or joined group names wrap inside the tree
        // item instead of overflowing it.
        builder.AddComponentParameter(1, "Style", "word-break: break-word");
        builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
            // This flag alone picks the branch. The individual lists are passed without checking
            // them, since `GroupChanges` renders nothing for an empty list.
            if (Group.GroupSettings.HasGroupChanges)
            {
                // The order of these seven sections is the display order. The labels come from the
                // `Strings` resources, so they follow the UI culture.
                builder.OpenComponent<GroupChanges>(3);
                builder.AddComponentParameter(4, "Changes", Group.GroupSettings.HomepageChanges);
                builder.AddComponentParameter(5, "Prefix", Strings.HomepageLayout);
                builder.CloseComponent();
builder.AddMarkupContent(6, "\r\n        ");
                builder.OpenComponent<GroupChanges>(7);
                builder.AddComponentParameter(8, "Changes", Group.GroupSettings.PermissionsChanges);
                builder.AddComponentParameter(9, "Prefix", Strings.Permissions);
                builder.CloseComponent();
builder.AddMarkupContent(10, "\r\n        ");
                builder.OpenComponent<GroupChanges>(11);
                builder.AddComponentParameter(12, "Changes", Group.GroupSettings.IdaChanges);
                builder.AddComponentParameter(13, "Prefix", Strings.IdaKnowledgeSources);
                builder.CloseComponent();
builder.AddMarkupContent(14, "\r\n        ");
                builder.OpenComponent<GroupChanges>(15);
                builder.AddComponentParameter(16, "Changes", Group.GroupSettings.CollectionsChanges);
                builder.AddComponentParameter(17, "Prefix", Strings.Collections);
                builder.CloseComponent();
builder.AddMarkupContent(18, "\r\n        ");
                builder.OpenComponent<GroupChanges>(19);
                builder.AddComponentParameter(20, "Changes", Group.GroupSettings.ReportsChanges);
                builder.AddComponentParameter(21, "Prefix", Strings.Reports);
                builder.CloseComponent();
builder.AddMarkupContent(22, "\r\n        ");
                builder.OpenComponent<GroupChanges>(23);
                builder.AddComponentParameter(24, "Changes", Group.GroupSettings.CallChanges);
                builder.AddComponentParameter(25, "Prefix", Strings.Calls);
                builder.CloseComponent();
builder.AddMarkupContent(26, "\r\n        ");
                builder.OpenComponent<GroupChanges>(27);
                builder.AddComponentParameter(28, "Changes", Group.GroupSettings.CustomMessagesChanges);
                builder.AddComponentParameter(29, "Prefix", Strings.CustomMessages);
                builder.CloseComponent();
            }
            else
            {
                // The fallback branch uses its own sequence numbers, 30 to 35, distinct from the
                // changes branch, so the renderer's diff can tell the two branches apart when
                // `HasGroupChanges` flips.
                builder.OpenComponent<MudSpacer>(30);
                builder.CloseComponent();
builder.AddMarkupContent(31, "\r\n        ");
                builder.OpenComponent<MudText>(32);
                builder.AddComponentParameter(33, "Typo", Typo.subtitle1);
                builder.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
builder.AddContent(35, Strings.UsingOrganizationSettings);
}
                ));
                builder.CloseComponent();
            }
            // This sits outside the if/else, so it renders under either branch. Only an
            // `Authorized` fragment is supplied, so users failing the "GroupContacts" policy see
            // nothing here.
            builder.OpenComponent<AuthorizeView>(36);
            builder.AddComponentParameter(37, "Policy", "GroupContacts");
            // The `AuthenticationState` argument, named GroupContacts, is not read in the
            // fragment. Access is decided solely by the policy.
            builder.AddAttribute(38, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((AuthenticationState GroupContacts) => (builder) => {
                builder.OpenComponent<global::MudBlazor.MudStack>(39);
                builder.AddComponentParameter(40, "Spacing", (int)(1));
                builder.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
                    builder.OpenComponent<global::MudBlazor.MudText>(42);
                    builder.AddComponentParameter(43, "Typo", global::MudBlazor.Typo.body1);
                    builder.AddComponentParameter(44, "Style", "font-weight: 500");
                    builder.AddAttribute(45, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
builder.AddContent(46, Strings.ContactsList);
}
                    ));
                    builder.CloseComponent();
builder.AddMarkupContent(47, "\r\n                ");
                    builder.OpenComponent<global::MudBlazor.MudText>(48);
                    builder.AddComponentParameter(49, "Typo", global::MudBlazor.Typo.body1);
                    builder.AddAttribute(50, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
// Names are comma-joined, so ["Sales", "Support"] becomes "Sales, Support". An empty sequence
// shows the localized "None" text instead.
if (Group.VisibleGroupNames.Any())
{
builder.AddContent(51, string.Join(", ", Group.VisibleGroupNames));
}
else
{
builder.AddContent(52, Strings.None);
}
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
        ));
        builder.CloseComponent();
    }
    
    protected override void OnInitialized()
    {
        // Registers tracking with the same "group" key as `GroupChanges` but a different
        // identifier, "changesTreeItem".
        InitializeTracking("group", new[] { "changesTreeItem" });
    }

    /// <summary>
    /// Defaults to a new `GroupDM`, so the render code reads that instance's `GroupSettings` and
    /// `VisibleGroupNames` when the parameter is unset.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired] 
    public GroupDM Group { get; set; } = new();
}
