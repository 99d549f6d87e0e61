/*
 * Shows a fixed warning popover to tenant super administrators when the view model reports that
 * consent is required. The popover is rendered inside an AuthorizeView for the
 * "TENANTSUPERADMINISTRATOR" role, so no other user gets any of its markup. It is open while
 * viewModel.ConsentRequired is true and the local closed flag is still false. Its button sets
 * closed and navigates to the Microsoft settings category. OnInitialized hands the view model to
 * the base component's SetBindingContext.
 */
#nullable enable
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AppConfiguration
{
    public class ConsentRequiredPrompt : NowComponent, IDisposable
    {
        [Inject]
        private NavigationManager navManager { get; set; } = null!;

        [Inject]
        private IOrgAppConfigurationViewModel viewModel { get; set; } = null!;

        /// <summary>
        /// This flag is set only by NavigateToSettings and is never reset, so it hides the popover
        /// for the rest of this instance's life even if ConsentRequired stays true.
        /// </summary>
        private bool closed;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The inline style sits the popover 8px below the app bar and centres it horizontally
            // with translateX(-50%). Its z-index is two above the app bar's, and its width is
            // 550px capped at 90% of the container.
            __builder.AddMarkupContent(0, "<style>\r\n    .admin-consent-popup {\r\n        top: calc(var(--mud-appbar-height) + 8px) !important;\r\n        left: 50% !important;\r\n        -webkit-transform: translateX(-50%);\r\n        transform: translateX(-50%);\r\n        z-index: calc(var(--mud-zindex-appbar) + 2) !important;\r\n        width: 550px;\r\n        max-width: 90%;\r\n    }\r\n</style>\r\n\r\n");
            __builder.OpenComponent<AuthorizeView>(1);
            __builder.AddComponentParameter(2, "Roles", "TENANTSUPERADMINISTRATOR");
            __builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => __builder2 =>
            {
                __builder2.OpenComponent<MudPopover>(4);
                // Both conditions must hold. For example, with ConsentRequired true and closed
                // false the popover is open. After the button is clicked, closed is true, so it is
                // closed whatever the view model says.
                __builder2.AddComponentParameter(5, "Open", viewModel.ConsentRequired && !closed);
                // A fixed popover is positioned against the viewport rather than an anchor
                // element, which is what the top and left rules in the style block rely on.
                __builder2.AddComponentParameter(6, "Fixed", true);
                __builder2.AddComponentParameter(7, "Class", "admin-consent-popup px-4 py-4");
                __builder2.AddAttribute(8, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudStack>(9);
                    __builder3.AddAttribute(10, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudStack>(11);
                        __builder4.AddComponentParameter(12, "Row", true);
                        __builder4.AddComponentParameter(13, "Justify", (Justify?)Justify.FlexStart);
                        __builder4.AddComponentParameter(14, "AlignItems", (AlignItems?)AlignItems.Center);
                        __builder4.AddAttribute(15, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<MudIcon>(16);
                            __builder5.AddComponentParameter(17, "Icon", Icons.Material.Filled.Warning);
                            __builder5.AddComponentParameter(18, "Size", Size.Medium);
                            __builder5.AddComponentParameter(19, "Color", Color.Error);
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(20, "\r\n                    ");
                            __builder5.OpenComponent<MudText>(21);
                            __builder5.AddComponentParameter(22, "Typo", Typo.h6);
                            __builder5.AddAttribute(23, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.AddContent(24, Resources.Strings.ConsentRequired);
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(25, "\r\n                ");
                        __builder4.OpenComponent<MudText>(26);
                        __builder4.AddComponentParameter(27, "Typo", Typo.body2);
                        __builder4.AddAttribute(28, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            // The partial message is a format string, and the application name is
                            // substituted into its placeholder.
                            __builder5.AddContent(29, string.Format(Resources.Strings.ConsentRequiredMessagePartial,Resources.Strings.AppName));
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(30, "\r\n                ");
                        __builder4.OpenComponent<MudStack>(31);
                        __builder4.AddComponentParameter(32, "Row", true);
                        __builder4.AddComponentParameter(33, "Justify", (Justify?)Justify.FlexEnd);
                        __builder4.AddAttribute(34, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<MudButton>(35);
                            __builder5.AddComponentParameter(36, "Variant", Variant.Filled);
                            __builder5.AddComponentParameter(37, "Color", Color.Info);
                            // Because the callback is created with this component as receiver,
                            // Blazor re-renders the component after NavigateToSettings runs. That
                            // re-render lets the cleared Open condition take effect.
                            __builder5.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSettings));
                            __builder5.AddAttribute(39, "ChildContent", (RenderFragment)(__builder6 =>
                            {
                                __builder6.AddContent(40, Resources.Strings.MicrosoftPermissions);
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("appconfiguration", [ "msprompt" ]);
            SetBindingContext(viewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        private void NavigateToSettings()
        {
            closed = true;
            // The category enum name is lower-cased, so Microsoft yields "/settings/microsoft".
            // Passing false for forceLoad keeps this a client-side navigation, with no full page
            // reload.
            navManager.NavigateTo("/settings/" + SettingsCategoriesDM.Microsoft.ToString().ToLowerInvariant(), false);
        }
    }
}
