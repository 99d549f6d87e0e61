/*
 * Renders one application as an outlined card, with an icon, name and category line in the header,
 * the description in the body and a row of actions at the bottom. On initialization it records
 * tracking for the application's Id and turns a bare image file name into a path under the shared
 * UI library's images folder. The header image then reads that adjusted Details.Image. Each entry
 * of Details.Actions becomes an AppAction showing its text and link, and a NoLinks message is
 * supplied as the collection's EmptyResults content.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using static Selrodex.UnifiedClient.ViewModels.Models.Apps.AppIntegrationDM;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.IO;

namespace Selrodex.UnifiedClient.SharedUI.Components.Apps;

public class AppDetails : NowComponent
{
    /// <summary>
    /// Runs once per component instance, so the image path is adjusted only for the Details object
    /// present at initialization and not for one supplied by a later parameter update.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("apps", "appDetails", Details.Id);
        // A value with no directory part counts as a bare file name. Example: "crm.png" has an
        // empty directory name and becomes
        // "_content/Selrodex.UnifiedClient.SharedUI/images/crm.png", while "icons/crm.png" keeps
        // its value. The prefixed value has a directory part, so running this again on the same
        // Details object does not add the prefix twice.
        if (string.IsNullOrEmpty(Path.GetDirectoryName(Details.Image)))
        {
            // Razor class library static assets are served under _content/ followed by the
            // assembly name, so the image resolves to this library's images folder.
            Details.Image = "_content/Selrodex.UnifiedClient.SharedUI/images/" + Details.Image;
        }
    }

    /// <summary>
    /// Assigned by the parent. The default instance lets OnInitialized and the render tree read
    /// Details when no value is passed.
    /// </summary>
    [Parameter]
    public ApplicationDetailsDM Details { get; set; } = new();

    /// <summary>
    /// Shown as given, under the application name. It does not come from Details, so the parent
    /// decides the label.
    /// </summary>
    [Parameter]
    public string AppCategory { get; set; } = string.Empty;

    /// <summary>
    /// Each element's id comes from BuildId with its own suffix. The integer arguments are sequence
    /// numbers that Blazor's diff uses to match frames between renders, so they must stay fixed for
    /// each position.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudCard>(0);
        __builder.AddComponentParameter(1, "id", (object)BuildId(""));
        __builder.AddComponentParameter(2, "Outlined", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(3, "Class", (object)"ml-3 rounded-lg");
        __builder.AddComponentParameter(4, "Style", (object)"height:100%");
        __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<MudCardHeader>(6);
            __builder2.AddAttribute(7, "CardHeaderAvatar", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<MudImage>(8);
                __builder3.AddComponentParameter(9, "id", (object)BuildId("appImage"));
                // Reads Details.Image after OnInitialized has rewritten any bare file name.
                __builder3.AddComponentParameter(10, "Src", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Details.Image));
                __builder3.AddComponentParameter(11, "Width", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<int>>((System.Nullable<int>)40));
                __builder3.AddComponentParameter(12, "Height", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<int>>((System.Nullable<int>)40));
                // The application name serves as the image's alternative text and also as the bold
                // title beside it.
                __builder3.AddComponentParameter(13, "Alt", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<String>(Details.Name));
                // Contain scales the image to fit the 40 by 40 box without cropping, so its aspect
                // ratio is kept.
                __builder3.AddComponentParameter(14, "ObjectFit", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.ObjectFit>(MudBlazor.ObjectFit.Contain));
                __builder3.CloseComponent();
            }));
            __builder2.AddAttribute(15, "CardHeaderContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<MudText>(16);
                __builder3.AddComponentParameter(17, "id", (object)BuildId("appName"));
                __builder3.AddComponentParameter(18, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body1));
                __builder3.AddComponentParameter(19, "Style", (object)"font-weight:bold");
                __builder3.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(21, Details.Name);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(22, "\r\n            ");
                __builder3.OpenComponent<MudText>(23);
                __builder3.AddComponentParameter(24, "id", (object)BuildId("appCategory"));
                __builder3.AddComponentParameter(25, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
                __builder3.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(27, AppCategory);
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(28, "\r\n    ");
            __builder2.OpenComponent<MudCardContent>(29);
            __builder2.AddAttribute(30, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<MudText>(31);
                __builder3.AddComponentParameter(32, "id", (object)BuildId("description"));
                __builder3.AddComponentParameter(33, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.body2));
                __builder3.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.AddContent(35, Details.Description);
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(36, "\r\n    ");
            __builder2.OpenComponent<MudCardActions>(37);
            __builder2.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<Collection<ApplicationActionDM>>(39);
                // Details.Actions is passed to the Collection component as its Items, laid out in
                // a row.
                __builder3.AddComponentParameter(40, "Items", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<ApplicationActionDM>>(Details.Actions));
                __builder3.AddComponentParameter(41, "Row", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                // Content for the collection's EmptyResults slot: a centered h5 heading with the
                // NoLinks text.
                __builder3.AddAttribute(42, "EmptyResults", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.OpenComponent<MudText>(43);
                    __builder4.AddComponentParameter(44, "Class", (object)"mt-10");
                    __builder4.AddComponentParameter(45, "Align", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Align>(MudBlazor.Align.Center));
                    __builder4.AddComponentParameter(46, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h5));
                    __builder4.AddAttribute(47, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) => {
                        __builder5.AddContent(48, Strings.NoLinks);
                    }));
                    __builder4.CloseComponent();
                }));
                // Renders each action as an AppAction, passing on only its Text and Link.
                __builder3.AddAttribute(49, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ApplicationActionDM>)((ApplicationActionDM action) => (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
                    __builder4.OpenComponent<AppAction>(50);
                    __builder4.AddComponentParameter(51, "ActionText", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(action.Text));
                    __builder4.AddComponentParameter(52, "ActionLink", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(action.Link));
                    __builder4.CloseComponent();
                })));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
