/*
 * Shows a not-authorized message with one action button, chosen by the injected view model. Guests
 * get a logout button bound to the view model's LogoutCommand, and everyone else gets a button
 * that navigates to the root path. Both labels are rendered through UppercaseText, and element ids
 * come from the base component's BuildId.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Threading.Tasks;
using System.Windows.Input;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.Shared
{
    public class Unauthorized : NowComponent
    {
        /// <summary>
        /// Shared by both buttons so they look the same whichever branch renders.
        /// </summary>
        private const string ButtonStyle = "background-color: #1976d2; color: white";

        [Inject] private NavigationManager navManager { get; set; } = null!;
        [Inject] private IUnauthorizedViewModel viewModel { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(2, "Class", "py-4");
            builder.AddComponentParameter(3, "ChildContent", new RenderFragment(content =>
            {
                content.OpenComponent<MudText>(4);
                content.AddComponentParameter(5, "id", BuildId("notAuthorizedText"));
                content.AddComponentParameter(6, "Typo", Typo.body1);
                content.AddComponentParameter(7, "ChildContent", new RenderFragment(text => text.AddContent(8, Strings.YouAreNotAuthorized)));
                content.CloseComponent();

                // IsGuest is read during every render, and only one of the two buttons exists at a
                // time. They carry distinct sequence numbers, so the diff treats them as different
                // nodes.
                if (viewModel.IsGuest)
                {
                    content.OpenComponent<MudButton>(9);
                    content.AddComponentParameter(10, "id", BuildId("logoutBtn"));
                    content.AddComponentParameter(11, "Class", "py-2");
                    content.AddComponentParameter(12, "Style", ButtonStyle);
                    content.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunLogoutCommand));
                    // The command is cast to ICommand and queried with a null parameter. The
                    // Disabled value is only refreshed when this component renders again.
                    content.AddComponentParameter(14, "Disabled", !((ICommand)viewModel.LogoutCommand).CanExecute(null));
                    content.AddComponentParameter(15, "ChildContent", UppercaseText(Strings.Logout));
                    content.CloseComponent();
                }
                else
                {
                    content.OpenComponent<MudButton>(16);
                    content.AddComponentParameter(17, "id", BuildId("returnHomeBtn"));
                    content.AddComponentParameter(18, "Class", "py-2");
                    content.AddComponentParameter(19, "Style", ButtonStyle);
                    content.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReturnHome));
                    content.AddComponentParameter(21, "ChildContent", UppercaseText(Strings.ReturnHome));
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Static and capturing only the label. Its sequence numbers restart at 0 because the
        /// fragment is rendered by the button as its own child content.
        /// </summary>
        private static RenderFragment UppercaseText(string label) => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Style", "text-transform:uppercase");
            builder.AddComponentParameter(2, "ChildContent", new RenderFragment(text => text.AddContent(3, label)));
            builder.CloseComponent();
        };

        protected override void OnInitialized()
        {
            InitializeTracking("shared", new[]
            {
            "unauthorized",
        });
        }

        /// <summary>
        /// Awaits the view model's asynchronous logout. Because the EventCallback targets this
        /// component, Blazor re-renders it after the task completes.
        /// </summary>
        protected async Task RunLogoutCommand()
        {
            await viewModel.LogoutCommand.ExecuteAsync(null);
        }

        protected void ReturnHome()
        {
            // forceLoad false keeps this a client-side navigation, and replace false adds a
            // history entry.
            navManager.NavigateTo("/", false, false);
        }
    }
}
