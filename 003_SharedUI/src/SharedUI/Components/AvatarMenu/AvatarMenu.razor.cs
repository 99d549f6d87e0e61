/*
 * Renders the user avatar menu in one of two layouts chosen by Mini: a compact avatar-only
 * activator, or a full-width row showing the avatar, the view model's Name and a trailing icon.
 * Both layouts open the same AvatarMenuContent as the menu body, and both are preceded by a style
 * block that removes bottom list padding. OnInitialized hands the injected view model to the base
 * class's binding context before the first render reads Name. UpdateMini lets another component
 * switch layouts at runtime.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.SharedUI.Shared;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.AvatarMenu
{
    public class AvatarMenu : NowComponent, IDisposable
    {
        /// <summary>
        /// Emitted as raw markup at the top of every render in both layouts. A style element is not
        /// scoped, so this rule applies to every .mud-list-padding element in the document while
        /// this component is in the DOM.
        /// </summary>
        private const string ListPaddingStyle = "<style>\r\n    .mud-list-padding {\r\n        padding-bottom: 0px !important;\r\n    }\r\n</style>";
        /// <summary>
        /// SVG path markup given to MudIcon as the Icon value of the full layout's trailing icon.
        /// </summary>
        private const string ExpandLessIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z\"/>";

        /// <summary>
        /// Defaults to true, so the compact layout renders unless a parent supplies false or
        /// UpdateMini changes it.
        /// </summary>
        [Parameter] public bool Mini { get; set; } = true;
        [Inject] private IAvatarMenuViewModel viewModel { get; set; } = null!;

        /// <summary>
        /// Sizes the full layout's activator row to the navigation drawer width, while the compact
        /// layout uses Styles.NavBarWidthStr instead.
        /// </summary>
        private string StackStyle => "width: " + Styles.NavDrawerWidthStr + ";";

        /// <summary>
        /// The two branches use disjoint sequence-number ranges, 1–13 and 14–40. When Mini flips,
        /// Blazor's diffing therefore replaces one MudMenu with the other instead of patching
        /// parameters across unrelated positions.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, ListPaddingStyle);

            if (Mini)
            {
                BuildMiniMenu(builder);
            }
            else
            {
                BuildFullMenu(builder);
            }
        }

        private void BuildMiniMenu(RenderTreeBuilder builder)
        {
            // Bottom-left anchor and transform with FullWidth false make the popup align to the
            // avatar's corner at its own width, rather than stretching to the activator.
            builder.OpenComponent<MudMenu>(1);
            builder.AddComponentParameter(2, "id", BuildId("menu"));
            builder.AddComponentParameter(3, "AnchorOrigin", Origin.BottomLeft);
            builder.AddComponentParameter(4, "TransformOrigin", Origin.BottomLeft);
            builder.AddComponentParameter(5, "FullWidth", false);
            builder.AddComponentParameter(6, "ActivatorContent", (RenderFragment)(activator =>
            {
                activator.OpenElement(7, "div");
                activator.AddAttribute(8, "class", "d-flex flex-column align-center my-2");
                activator.AddAttribute(9, "style", "width: " + Styles.NavBarWidthStr + ";");
                activator.OpenComponent<ProfileAvatar>(10);
                activator.AddComponentParameter(11, "Id", "initialsMini");
                activator.CloseComponent();
                activator.CloseElement();
            }));
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AvatarMenuContent>(13);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildFullMenu(RenderTreeBuilder builder)
        {
            // A bottom-centre origin with FullWidth true makes the popup match the drawer-wide
            // activator row. The pb-0 class removes bottom padding alongside the global style rule
            // above.
            builder.OpenComponent<MudMenu>(14);
            builder.AddComponentParameter(15, "id", BuildId("menu"));
            builder.AddComponentParameter(16, "AnchorOrigin", Origin.BottomCenter);
            builder.AddComponentParameter(17, "TransformOrigin", Origin.BottomCenter);
            builder.AddComponentParameter(18, "FullWidth", true);
            builder.AddComponentParameter(19, "Class", "pb-0");
            builder.AddComponentParameter(20, "ActivatorContent", (RenderFragment)(activator =>
            {
                activator.OpenComponent<MudStack>(21);
                activator.AddComponentParameter(22, "Row", true);
                activator.AddComponentParameter(23, "Class", "pa-2");
                activator.AddComponentParameter(24, "Style", StackStyle);
                activator.AddComponentParameter(25, "AlignItems", (AlignItems?)AlignItems.Center);
                activator.AddComponentParameter(26, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<ProfileAvatar>(27);
                    stack.AddComponentParameter(28, "Id", "initials");
                    stack.CloseComponent();
                    stack.AddMarkupContent(29, "\r\n                ");
                    stack.OpenComponent<MudText>(30);
                    stack.AddComponentParameter(31, "Class", "text-truncate flex-grow-1");
                    stack.AddComponentParameter(32, "Typo", Typo.body2);
                    // Reads viewModel.Name at render time. text-truncate together with flex-grow-1
                    // lets the name fill the space between avatar and icon and cuts off long names
                    // instead of widening the row.
                    stack.AddComponentParameter(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, viewModel.Name)));
                    stack.CloseComponent();
                    stack.AddMarkupContent(35, "\r\n                ");
                    stack.OpenComponent<MudIcon>(36);
                    stack.AddComponentParameter(37, "id", BuildId("expandLess"));
                    stack.AddComponentParameter(38, "Icon", ExpandLessIcon);
                    stack.CloseComponent();
                }));
                activator.CloseComponent();
            }));
            builder.AddComponentParameter(39, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AvatarMenuContent>(40);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// viewModel is injected before this runs, so it is non-null when bound here, and binding
        /// happens before BuildRenderTree first reads viewModel.Name.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("avatarMenu", "menu");
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Re-listing IDisposable on this class maps the interface's Dispose to this method, which
        /// only forwards to the base class's Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Sets the parameter directly and requests a render. A later parameter update from the
        /// parent that supplies Mini overwrites this value.
        /// </summary>
        public void UpdateMini(bool mini)
        {
            Mini = mini;
            StateHasChanged();
        }
    }
}
