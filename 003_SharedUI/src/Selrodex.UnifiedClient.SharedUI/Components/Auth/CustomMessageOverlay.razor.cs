/*
 * Shows a full-screen dark overlay with the view model's login message until that message is
 * accepted. The overlay has an Accept button and a Logout button, which run the view model's async
 * commands. Rendering is all-or-nothing: when the message is empty or already accepted,
 * BuildRenderTree emits nothing. The view model is passed to SetBindingContext at initialization,
 * and Dispose forwards to the base class. The message body is rendered through
 * CustomMessageMarkdown, so its heading sizes and link handling apply here.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using Resources = Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.SharedUI.Components.Auth
{
    public class CustomMessageOverlay : NowComponent, IDisposable
    {
        [Inject]
        private ICustomMessageViewModel viewModel { get; set; } = default!;

        /// <summary>
        /// True only when a non-empty message has not yet been accepted. An accepted message, or a
        /// null or empty message, hides the overlay.
        /// </summary>
        private bool showOverlay
        {
            get => !viewModel.LoginMessageAccepted && !string.IsNullOrEmpty(viewModel.LoginMessage);
        }

        protected override void OnInitialized()
        {
            InitializeTracking("auth", new[] { "customMessageOverlay" });
            SetBindingContext(viewModel);
        }

        /// <summary>
        /// Because the class re-declares IDisposable, the interface maps to this method, which
        /// forwards to the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        async Task HandleAcceptClicked()
        {
            // The null-forgiving operator assumes AcceptCommand is set; if it is null, clicking
            // throws a NullReferenceException.
            await viewModel.AcceptCommand!.ExecuteAsync(default);
        }

        async Task HandleLogoutClicked()
        {
            await viewModel.LogoutCommand!.ExecuteAsync(default);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before any frame is opened leaves the component with no output at all.
            if (!showOverlay)
            {
                return;
            }

            builder.OpenComponent<MudOverlay>(0);
            builder.AddComponentParameter(1, "id", BuildId(""));
            // int.MaxValue stacks the overlay above any other content that has a z-index.
            builder.AddComponentParameter(2, "ZIndex", int.MaxValue);
            // Visible is fixed at true because the early return above has already decided
            // visibility.
            builder.AddComponentParameter(3, "Visible", true);
            builder.AddComponentParameter(4, "DarkBackground", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenComponent<MudPaper>(6);
                overlay.AddComponentParameter(7, "Class", "pa-4 ma-2");
                overlay.AddComponentParameter(8, "MaxWidth", "750px;");
                overlay.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<CustomMessageMarkdown>(10);
                    paper.AddComponentParameter(11, "Value", viewModel.LoginMessage);
                    paper.CloseComponent();
                    paper.AddMarkupContent(12, "\r\n            ");
                    paper.OpenComponent<MudStack>(13);
                    paper.AddComponentParameter(14, "Row", true);
                    paper.AddComponentParameter(15, "Justify", (Justify?)Justify.FlexEnd);
                    paper.AddComponentParameter(16, "Class", "mt-4");
                    paper.AddAttribute(17, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudButton>(18);
                        stack.AddComponentParameter(19, "id", BuildId("acceptButton"));
                        stack.AddComponentParameter(20, "Style", "background-color:var(--mud-palette-info-darken);");
                        stack.AddComponentParameter(21, "Variant", Variant.Filled);
                        stack.AddComponentParameter(22, "Color", Color.Info);
                        stack.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAcceptClicked));
                        stack.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, Resources.Strings.Accept)));
                        stack.CloseComponent();
                        stack.AddMarkupContent(26, "\r\n                ");
                        stack.OpenComponent<MudButton>(27);
                        stack.AddComponentParameter(28, "id", BuildId("cancelButton"));
                        stack.AddComponentParameter(29, "Style", "background-color:var(--mud-palette-error-darken)");
                        stack.AddComponentParameter(30, "Variant", Variant.Filled);
                        stack.AddComponentParameter(31, "Color", Color.Error);
                        stack.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogoutClicked));
                        stack.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, Resources.Strings.Logout)));
                        stack.CloseComponent();
                    }));
                    paper.CloseComponent();
                }));
                overlay.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
