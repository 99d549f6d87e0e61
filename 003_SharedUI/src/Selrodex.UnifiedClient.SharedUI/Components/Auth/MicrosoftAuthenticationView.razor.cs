/*
 * Renders a sign-in or sign-out button for a Microsoft account. The injected view model, cast to
 * IAuthenticationViewModel, is handed to AuthenticationView together with two fragments. The
 * Authorized fragment runs StartRevocationCommand and the NotAuthorized fragment runs
 * StartAuthorizationCommand. While the matching command is running, its button is disabled and
 * shows a small indeterminate spinner instead of the label.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Selrodex.UnifiedClient.ViewModels;
using Resources = Selrodex.UnifiedClient.Resources;
using static MudBlazor.Colors;
using System.Drawing;

namespace Selrodex.UnifiedClient.SharedUI.Components.Auth
{
    public class MicrosoftAuthenticationView : NowComponent
    {
        [Inject]
        private IMicrosoftAuthenticationViewModel vm { get; set; } = default!;

        protected override void OnInitialized()
        {
            InitializeTracking("auth", new[] { "microsoftView" });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The explicit cast throws an InvalidCastException if the injected implementation does
            // not also implement IAuthenticationViewModel.
            var authViewModel = (IAuthenticationViewModel)vm;

            builder.OpenComponent<AuthenticationView>(0);
            builder.AddComponentParameter(1, "AuthenticationViewModel", authViewModel);
            builder.AddAttribute(2, "Authorized", (RenderFragment)(content =>
            {
                content.OpenComponent<MudButton>(3);
                // Awaiting the command inside an EventCallback makes Blazor re-render after it
                // completes. IsRunning is then read again, and the spinner gives way to the label.
                content.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    await authViewModel.StartRevocationCommand.ExecuteAsync(null);
                }));
                // Disabling the button while the command runs stops a second click from starting
                // it again while the first run is in progress.
                content.AddComponentParameter(5, "Disabled", authViewModel.StartRevocationCommand.IsRunning);
                content.AddAttribute(6, "ChildContent", (RenderFragment)(button =>
                {
                    if (authViewModel.StartRevocationCommand.IsRunning)
                    {
                        button.OpenComponent<MudProgressCircular>(7);
                        // ms-n1 is a negative start-margin utility class that nudges the spinner
                        // toward the start edge.
                        button.AddComponentParameter(8, "Class", "ms-n1");
                        button.AddComponentParameter(9, "Size", MudBlazor.Size.Small);
                        button.AddComponentParameter(10, "Indeterminate", true);
                        button.CloseComponent();
                        // Returning here skips the label, so the button shows either the spinner
                        // or the text, never both.
                        return;
                    }

                    button.OpenComponent<MudText>(11);
                    button.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, Resources.Strings.SignOutMicrosoft)));
                    button.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(14, "NotAuthorized", (RenderFragment)(content =>
            {
                content.OpenComponent<MudButton>(15);
                content.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    // Follows the same pattern as the sign-out button, but runs the authorization
                    // command.
                    await authViewModel.StartAuthorizationCommand.ExecuteAsync(null);
                }));
                content.AddComponentParameter(17, "Disabled", authViewModel.StartAuthorizationCommand.IsRunning);
                content.AddAttribute(18, "ChildContent", (RenderFragment)(button =>
                {
                    // The spinner replaces the sign-in text while authorization is in progress.
                    if (authViewModel.StartAuthorizationCommand.IsRunning)
                    {
                        button.OpenComponent<MudProgressCircular>(19);
                        button.AddComponentParameter(20, "Class", "ms-n1");
                        button.AddComponentParameter(21, "Size", MudBlazor.Size.Small);
                        button.AddComponentParameter(22, "Indeterminate", true);
                        button.CloseComponent();
                        return;
                    }

                    button.OpenComponent<MudText>(23);
                    button.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, Resources.Strings.SignInMicrosoft)));
                    button.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
