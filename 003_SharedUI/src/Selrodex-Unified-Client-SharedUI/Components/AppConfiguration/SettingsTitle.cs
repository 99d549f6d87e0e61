/*
 * Renders the heading row of a settings section as a horizontal MudStack: an icon, a bold title,
 * and optional trailing content. CustomIcon, when supplied, takes precedence over the Icon string,
 * which then goes unused. AdditionalContent is pushed to the far end of the row by a spacer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration
{
    public class SettingsTitle : NowComponent
    {
        [Parameter]
        public RenderFragment CustomIcon { get; set; } = null!;

        [Parameter]
        public string Icon { get; set; } = string.Empty;

        [Parameter]
        [EditorRequired]
        public string Title { get; set; } = string.Empty;

        [Parameter]
        public RenderFragment? AdditionalContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudBlazor.MudStack>(0);
            __builder.AddComponentParameter(1, "Row", true);
            __builder.AddComponentParameter(2, "Class", "mb-6");
            __builder.AddComponentParameter(3, "AlignItems", (MudBlazor.AlignItems?)MudBlazor.AlignItems.Center);
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) => {
                // A supplied CustomIcon fragment is rendered as is. Otherwise a large MudIcon is
                // drawn from the Icon string, which is empty by default when not set.
                if (CustomIcon != null)
                {
                    __builder2.AddContent(5, CustomIcon);
                }
                else
                {
                    __builder2.OpenComponent<MudBlazor.MudIcon>(6);
                    __builder2.AddComponentParameter(7, "Icon", Icon);
                    __builder2.AddComponentParameter(8, "Size", MudBlazor.Size.Large);
                    __builder2.CloseComponent();
                }
                __builder2.OpenComponent<MudBlazor.MudText>(9);
                __builder2.AddComponentParameter(10, "Typo", MudBlazor.Typo.subtitle1);
                __builder2.AddComponentParameter(11, "Class", "mt-1");
                __builder2.AddComponentParameter(12, "Style", "font-weight:bold;");
                // The title goes into the MudText as plain content. The subtitle1 typography plus
                // the inline bold style and mt-1 margin class set how it looks next to the icon.
                __builder2.AddAttribute(13, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddContent(14, Title);
                }
                ));
                __builder2.CloseComponent();
                // The spacer is added only together with AdditionalContent. Without extra content,
                // nothing follows the title and it stays next to the icon.
                if (AdditionalContent != null)
                {
                    // MudSpacer takes up the remaining row width, so the content added after it
                    // lines up at the right end of the row.
                    __builder2.OpenComponent<MudBlazor.MudSpacer>(15);
                    __builder2.CloseComponent();
                    __builder2.AddContent(16, AdditionalContent);
                }
            }
            ));
            __builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("appConfiguration", [ "settingsTitle" ]);
        }
    }
}
